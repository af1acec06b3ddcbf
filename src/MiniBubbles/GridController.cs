/*
 * Runs a tap-to-pop grid of colored bubbles stored row-major in flat arrays, with row 0 at the
 * top. Start sizes the cells and spawns a background button and a bubble per cell. Tapping either
 * one flood-fills the same-colored cluster, scales it away, empties its cells at once and destroys
 * the objects later. EndMove then drops the remaining bubbles down each column, spawns new ones
 * that fall in from above, and raises game over when no cluster of two remains. The try-again
 * event refills the whole grid column by column.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Collections;

namespace MiniBubbles {
	public class GridController : MonoBehaviour {

		#region Public Variables

		/// <summary>
		/// Set by the first instance to wake; any later instance destroys its own object.
		/// </summary>
		public static GridController Instance { get; set; }

		public int Rows {
			get { return rows; }
		}

		public int Columns {
			get { return columns; }
		}

		public float CellWidthInPixels {
			get { return cellWidthInPixels; }
			private set { cellWidthInPixels = value; }
		}

		public float CellHeightInPixels {
			get { return cellHeightInPixels; }
			private set { cellHeightInPixels = value; }
		}

		public float CellWidthInMeters {
			get { return cellWidthInMeters; }
			private set { cellWidthInMeters = value; }
		}

		public float CellHeightInMeters {
			get { return cellHeightInMeters; }
			private set { cellHeightInMeters = value; }
		}

		#endregion





		#region Inspector Variables

		[SerializeField]
		private int rows = 5;

		[SerializeField]
		private int columns = 5;

		[TooltipAttribute("In pixels")]
		[SerializeField]
		private float bubblesPadding = 10;

		[SerializeField]
		private RectTransform bubblesHolder;

		[SerializeField]
		private GameObject bubblePrefab;

		[SerializeField]
		private GameObject bubbleBackgroundPrefab;

		#endregion





		#region Private Variables

		private Bubble[] grid;

		private BubbleBackground[] bubbleBackgrounds;

		private bool[] visitedMap;

		private float cellWidthInPixels;

		private float cellHeightInPixels;

		private float cellWidthInMeters;

		private float cellHeightInMeters;

		private RectTransform backgroundTransform;

		#endregion





		#region Unity Methods

		protected virtual void Awake() { 
			if (Instance != null) {
				Destroy(gameObject);
				return;
			}

			Instance = this;

			// All three arrays are flat and row-major: cell (row, column) is at row * Columns +
			// column, so with 5 columns (2, 3) is index 13.
			grid = new Bubble[Rows * Columns];
			bubbleBackgrounds = new BubbleBackground[Rows * Columns];
			visitedMap = new bool[Rows * Columns]; // all elements are false by default

			// A centered pivot puts the holder's local origin in its middle, which the half-size
			// offsets in GetCellLocalPosition assume.
			bubblesHolder.SetPivot(0.5f, 0.5f);
		}

		protected virtual void Start() {
			// Must run before the measurements below, because it sets the pixel cell size that
			// GetCellLocalPosition uses.
			InstantiateInitialBubbles();

			var startVector = bubblesHolder.TransformPoint(GetCellLocalPosition(row: 0, column: 0));
			var endWidthVector = bubblesHolder.TransformPoint(GetCellLocalPosition(row: 0, column: 1));
			// World distance between two adjacent cell centers, taken through the holder's
			// transform so it includes any canvas scaling.
			CellWidthInMeters = Vector3.Distance(startVector, endWidthVector);

			startVector = bubblesHolder.TransformPoint(GetCellLocalPosition(row: 0, column: 0));
			var endHeightVector = bubblesHolder.TransformPoint(GetCellLocalPosition(row: 1, column: 0));
			CellHeightInMeters = Vector3.Distance(startVector, endHeightVector);

			// Raised last, once the bubbles and the cell sizes exist.
			EventsController.TriggerOnGridControllerStarted();
		}

		protected virtual void OnEnable() {
			// Try again resets the grid only while this component is enabled.
			EventsController.OnTryAgainButtonClicked += ResetGridWithDelay;
		}

		protected virtual void OnDisable() {
			EventsController.OnTryAgainButtonClicked -= ResetGridWithDelay;
		}

		#endregion





		#region Public Methods

		/// <summary>
		/// Breadth-first flood fill over the left, right, up and down neighbors of the same color.
		/// An empty cell gives an empty list and a lone bubble a list of one. Cells are marked when
		/// queued, so each bubble is added once.
		/// </summary>
		public List<Bubble> GetCluster(int row, int column) {
			List<Bubble> cluster = new List<Bubble>();
			Queue<Bubble> queue = new Queue<Bubble>();

			var firstBubble = GetBubble(row, column);
			if (firstBubble == null) {
				return cluster;
			}

			queue.Enqueue(firstBubble);
			SetCellVisited(row, column, true);

			while (queue.Count != 0) {
				var current = queue.Dequeue();
				
				cluster.Add(current);

				var neighbors = GetNeighbors(current.Row, current.Column);

				foreach (var n in neighbors) {
					if (!IsCellVisited(n.Row, n.Column) && n.Color == current.Color) {
						queue.Enqueue(n);
						SetCellVisited(n.Row, n.Column, true);
					}
				}
			}

			// Clears the shared visited map so the next call starts clean; IsThereAnyCluster calls
			// this method for every cell in turn.
			SetCellsVisited(false);

			return cluster;
		}

		/// <summary>
		/// Checks left, right, up and down in that order. Neighbors outside the grid are skipped,
		/// and empty cells appear as null entries only when takeNulls is set.
		/// </summary>
		public List<Bubble> GetNeighbors(int row, int column, bool takeNulls = false) {
			if (!IsCellInRange(row, column)) {
				throw new System.IndexOutOfRangeException("Invalid row and/or column");
			}

			List<Bubble> neighbors = new List<Bubble>();

			if (IsCellInRange(row, column - 1)) {
				var left = GetBubble(row, column - 1);
				if (left != null) {
					neighbors.Add(left);
				} else if (takeNulls) {
					neighbors.Add(left);
				}
			}

			if (IsCellInRange(row, column + 1)) {
				var right = GetBubble(row, column + 1);
				if (right != null) {
					neighbors.Add(right);
				} else if (takeNulls) {
					neighbors.Add(right);
				}
			}

			if (IsCellInRange(row - 1, column)) {
				var up = GetBubble(row - 1, column);
				if (up != null) {
					neighbors.Add(up);
				} else if (takeNulls) {
					neighbors.Add(up);
				}
			}

			if (IsCellInRange(row + 1, column)) {
				var down = GetBubble(row + 1, column);
				if (down != null) {
					neighbors.Add(down);
				} else if (takeNulls) {
					neighbors.Add(down);
				}
			}

			return neighbors;
		}

		public bool IsCellInRange(int row, int column) {
			bool isRowInRange = row >= 0 && row < Rows;
			bool isColumnInRange = column >= 0 && column < Columns;
			return isRowInRange && isColumnInRange;
		}

		/// <summary>
		/// No range check: a column past the edge lands in the next row's slot, e.g. with 5 columns
		/// (0, 5) is index 5, the same as (1, 0).
		/// </summary>
		public void SetBubble(int row, int column, Bubble bubble) {
			grid[row * Columns + column] = bubble;
		}

		public Bubble GetBubble(int row, int column) {
			return grid[row * Columns + column];
		}

		#endregion





		#region Private Methods

		private void SetCellVisited(int row, int column, bool visited) {
			visitedMap[row * Columns + column] = visited;
		}

		private void SetCellsVisited(bool visited) {
			var maxRange = Rows * Columns;

			for (int i = 0; i < maxRange; i++) {
				visitedMap[i] = visited;
			}
		}

		private bool IsCellVisited(int row, int column) { 
			return visitedMap[row * Columns + column];
		}

		private Vector3 GetCellLocalPosition(int row, int column) {
			// Places a cell center relative to the holder's centered pivot. The holder was widened
			// by the padding after the cell width was taken, so column 0 sits at -W0/2 +
			// cellWidth/2. For example, original width 500, 5 columns and padding 10 give
			// cellWidth 100 and holder width 510, so x = 5 - 255 + 50 = -200 for column 0 and 200
			// for column 4. Rows go downward, and negative rows lie above the grid.
			var xPaddingCompensation =
				bubblesPadding * 0.5f - bubblesHolder.GetWidth() * 0.5f +
				CellWidthInPixels * 0.5f;

			var yPaddingCompensation =
				bubblesHolder.GetHeight() * 0.5f - bubblesPadding * 0.5f -
				CellHeightInPixels * 0.5f;
				
			var position = new Vector3(
				column * CellWidthInPixels + xPaddingCompensation,
				-row * CellHeightInPixels + yPaddingCompensation,
				0);

			return position;
		}

		private void InstantiateInitialBubbles() {
			// Cell size comes from the unpadded holder; the holder then grows by the padding,
			// leaving half a padding on each outer side.
			CellWidthInPixels = bubblesHolder.GetWidth() / Columns;
			CellHeightInPixels = bubblesHolder.GetHeight() / Rows;

			bubblesHolder.SetWidth(bubblesHolder.GetWidth() + bubblesPadding);
			bubblesHolder.SetHeight(bubblesHolder.GetHeight() + bubblesPadding);

			// Parented before any bubble, so as an earlier sibling the background container draws
			// beneath them.
			backgroundTransform = new GameObject("Background").AddComponent<RectTransform>();
			backgroundTransform.SetParent(bubblesHolder);
			backgroundTransform.localPosition = Vector3.zero;
			backgroundTransform.localScale = Vector3.one;
			backgroundTransform.SetWidth(bubblesHolder.GetWidth());
			backgroundTransform.SetHeight(bubblesHolder.GetHeight());

			for (int r = 0; r < Rows; r++) {
				for (int c = 0; c < Columns; c++) {
					InstantiateBubbleBackground(r, c);

					InstantiateBubble(r, c);
				}
			}

			// Random colors may form no cluster, so one bubble is recolored to match a neighbor.
			EnsureThereIsAtLeastOneCluster();
		}

		private BubbleBackground InstantiateBubbleBackground(int row, int column) {
			var bubbleBackgroundObj = Instantiate(bubbleBackgroundPrefab);
			var bubbleBackground = bubbleBackgroundObj.GetComponent<BubbleBackground>();

			RectTransform myTransform = (RectTransform) bubbleBackground.transform;

			myTransform.SetParent(backgroundTransform);

			myTransform.localPosition = GetCellLocalPosition(row, column);
			myTransform.localScale = Vector3.one;

			myTransform.SetWidth(CellWidthInPixels - bubblesPadding);
			myTransform.SetHeight(CellHeightInPixels - bubblesPadding);

			myTransform.SetMinAnchor(0.5f, 0.5f);
			myTransform.SetMaxAnchor(0.5f, 0.5f);
			myTransform.SetPivot(0.5f, 0.5f);

			// The bubble is looked up at click time, so this background always acts on whichever
			// bubble currently sits in its cell.
			bubbleBackground.AddOnClickListenter(() => OnBubbleTouched(GetBubble(row, column)));

			bubbleBackgrounds[row * Columns + column] = bubbleBackground;

			return bubbleBackground;
		}

		private Bubble InstantiateBubble(int row, int column) {
			// Instantiate and get a reference to the script
			var bubble = Instantiate(bubblePrefab).GetComponent<Bubble>();

			// Random color
			var randomColor = EnumExtensions.GetEnumRandomValue<BubbleColor>();
			bubble.Init(row, column, randomColor);

			// Set the grid bubblesHolder as the parent
			bubble.RectTransform.SetParent(bubblesHolder);

			// Set the position of the instantiated object
			bubble.RectTransform.localPosition = GetCellLocalPosition(row, column);

			// Set the local scale in case the grid changed it
			bubble.RectTransform.localScale = Vector3.one;

			// Set fix size
			bubble.RectTransform.SetWidth(CellWidthInPixels - bubblesPadding);
			bubble.RectTransform.SetHeight(CellHeightInPixels - bubblesPadding);

			// Pivot and anchors in the center
			bubble.RectTransform.SetMinAnchor(0.5f, 0.5f);
			bubble.RectTransform.SetMaxAnchor(0.5f, 0.5f);
			bubble.RectTransform.SetPivot(0.5f, 0.5f);

			// Passes the bubble itself; SwapBubbles keeps its Row and Column current as it moves.
			bubble.AddOnClickListenter(() => OnBubbleTouched(bubble));

			SetBubble(row, column, bubble);

			return bubble;
		}

		private void DestroyCluster(IEnumerable<Bubble> cluster, float delay = 0, bool givePoints = true) {
			StartCoroutine(DestroyClusterRoutine(cluster, delay, givePoints));
		}

		/// <summary>
		/// Only non-null bubbles are destroyed and counted, which lets the whole grid, gaps
		/// included, be passed in. The count goes to the points event unless givePoints is false.
		/// </summary>
		private IEnumerator DestroyClusterRoutine(IEnumerable<Bubble> cluster, float delay = 0, bool givePoints = true) {
			int clusterSize = 0;

			foreach (var bubble in cluster) {
				if (bubble != null) {
					DestroyBubble(bubble, delay);
					clusterSize++;
				}
			}

			if (givePoints) {
				EventsController.TriggerOnClusterDestroyed(clusterSize);

				yield return new WaitForSeconds(delay);
			}
		}

		private void DestroyBubble(Bubble bubble, float delay = 0) {
			StartCoroutine(DestroyBubbleRoutine(bubble, delay));
		}

		private IEnumerator DestroyBubbleRoutine(Bubble bubble, float delay = 0) {
			// The cell is emptied before any wait, because StartCoroutine runs this up to its
			// first yield at once, so grid passes later in the same frame already see the hole.
			SetBubble(bubble.Row, bubble.Column, null);

			// Delays under 0.01 s destroy the object without waiting.
			if (delay < 0.01f) {
				Destroy(bubble.gameObject);
			} else {
				yield return new WaitForSeconds(delay);
			}

			if (bubble == null) {
				yield break;
			}

			Destroy(bubble.gameObject);
		}

		private void EndMove() {
			StartCoroutine(EndMoveRoutine());
		}

		private void OnBubbleTouched(Bubble bubble) {
			StartCoroutine(OnBubbleTouchedRoutine(bubble));
		}

		/// <summary>
		/// Only clusters of two or more react. The wait and the destroy delay add up to 1.5 s: an
		/// animation of 1 s gives a 0.2 s wait and a 1.3 s delay. If a fifth of the animation
		/// exceeds 1.5 s, the delay goes negative and the destroy is immediate.
		/// </summary>
		private IEnumerator OnBubbleTouchedRoutine(Bubble bubble) {
			var cluster = GetCluster(bubble.Row, bubble.Column);

			if (cluster.Count > 1) {
				var animationLength = AnimationController.Instance.ScaleClusterRT(cluster, Vector2.zero);
				EventsController.TriggerOnScaleAnimationStarted();

				yield return new WaitForSeconds(animationLength / 5);
				EventsController.TriggerOnScaleAnimationFinished();

				// DestroyCluster empties the cells synchronously, so the gravity pass started by
				// EndMove already sees the holes.
				DestroyCluster(cluster, delay: 1.5f - (animationLength / 5f));
				EndMove();
			}
		}

		private IEnumerator EndMoveRoutine() {
			// Arguments run left to right, so gravity settles each column before the refill counts
			// the empty cells left at the top. The wait covers whichever animation is longer.
			var animationLength = Mathf.Max(
				RearrangeBubblesVerticallyGravityLike(),
				AddBubblesFromTop());

			EventsController.TriggerOnRearrangeAnimationStarted();

			yield return new WaitForSeconds(animationLength);
			EventsController.TriggerOnRearrangeAnimationFinished();

			// Checked only once the animations have finished, on the settled grid.
			if (!IsThereAnyCluster()) {
				// Game Over
				EventsController.TriggerOnGameOver(BubblesMiniGame.Instance.Score);
			}
		}

		private float RearrangeBubblesVerticallyGravityLike() {
			var maxAnimationLength = 0f;

			for (int c = 0; c < Columns; c++) {
				var animationLength = RearrangeBubblesVerticallyGravityLike(c);
				maxAnimationLength = Mathf.Max(maxAnimationLength, animationLength);
			}

			return maxAnimationLength;
		}

		/// <summary>
		/// Walks from the bottom row up, and each empty cell pulls down the nearest bubble above
		/// it. A column [A, -, B, -, -] from top to bottom becomes [-, -, -, A, B]: row 4 takes B,
		/// then row 3 takes A. Returns the longest move.
		/// </summary>
		private float RearrangeBubblesVerticallyGravityLike(int column) {
			var lastAnimationLength = 0f;

			for (int r = Rows - 1; r >= 0; r--) {
				if (GetBubble(r, column) == null) {
					for (int i = r - 1; i >= 0; i--) {
						if (GetBubble(i, column) != null) {

							var animationLength = SwapBubbles(r, column, i, column);
							lastAnimationLength = Mathf.Max(lastAnimationLength, animationLength);

							break;
						}
					}
				}
			}

			return lastAnimationLength;
		}

		private float AddBubblesFromTop(bool animate = true) {
			var maxAnimationLength = 0f;

			for (int c = 0; c < Columns; c++) {
				var animationLength = AddBubblesFromTop(column: c, animate: animate);
				maxAnimationLength = Mathf.Max(maxAnimationLength, animationLength);
			}

			return maxAnimationLength;
		}

		private float AddBubblesFromTop(int column, bool animate = true) {
			// After gravity the empty cells sit at the top, so the first empty cell found scanning
			// upward gives their count: with rows 0 and 1 empty, it is found at row 1 and the
			// count is 2.
			int firstEmptyAtTheTop = 0;
			for (int r = Rows - 1; r >= 0; r--) {
				if (GetBubble(r, column) == null) {
					firstEmptyAtTheTop = r + 1;
					break;
				}
			}

			if (firstEmptyAtTheTop == 0) {
				return 0;
			}

			var lastAnimationLength = 0f;
			for (int r = Rows - 1; r >= 0; r--) {
				if (GetBubble(r, column) == null) {
					var bubble = InstantiateBubble(r, column);

					// Set the position of the generated bubble 
					// to be in the line it is gonna swap with
					bubble.RectTransform.localPosition = GetCellLocalPosition(r - firstEmptyAtTheTop, column);

					// Swapping a cell with itself leaves the grid as it is and only moves the new
					// bubble from its start above the grid into its own cell, so the column falls
					// in as a block.
					var animationLength = SwapBubbles(
						firstBubbleRow: r, firstBubbleColumn: column,
						secondBubbleRow: r, secondBubbleColumn: column,
						animate: animate);

					lastAnimationLength = Mathf.Max(lastAnimationLength, animationLength);
				}
			}

			return lastAnimationLength;
		}

		private IEnumerator AddBubblesFromTopRoutine(bool animate = true, float delayBetweenBubbles = 0) {
			for (int col = 0; col < Columns; col++) {
				yield return StartCoroutine(AddBubblesFromTopRoutine(col, animate, delayBetweenBubbles));
			}
		}

		/// <summary>
		/// Coroutine form used by the reset. New bubbles start non-interactable until the reset
		/// enables them. The pause follows every row, filled or not, so 5 rows at 0.05 s take about
		/// 0.25 s per column, and the columns run one after another.
		/// </summary>
		private IEnumerator AddBubblesFromTopRoutine(int column, bool animate = true, float delayBetweenBubbles = 0) {
			WaitForSeconds bubbleAddDelay = new WaitForSeconds (delayBetweenBubbles);

			int emptyCellsCount = 0;
			for (int r = Rows - 1; r >= 0; r--) {
				if (GetBubble(r, column) == null) {
					emptyCellsCount = r + 1;
					break;
				}
			}

			if (emptyCellsCount == 0) {
				yield break;
			}

			for (int r = Rows - 1; r >= 0; r--) {
				if (GetBubble(r, column) == null) {
					var bubble = InstantiateBubble(r, column);

					bubble.ButtonComponent.interactable = false;

					// Set the position of the generated bubble 
					// to be in the line it is gonna swap with
					bubble.RectTransform.localPosition = GetCellLocalPosition(r - emptyCellsCount, column);

					SwapBubbles(
						firstBubbleRow: r, firstBubbleColumn: column,
						secondBubbleRow: r, secondBubbleColumn: column,
						animate: animate);
				}

				if (delayBetweenBubbles > 0) {
					yield return bubbleAddDelay;
				}
			}
		}

		// Returns animation length in seconds
		private float SwapBubbles(int firstBubbleRow, int firstBubbleColumn, int secondBubbleRow, int secondBubbleColumn, bool animate = true) {
			// Both cells may be the same; the refill uses that to animate a single bubble.
			if (!IsCellInRange(firstBubbleRow, firstBubbleColumn) || !IsCellInRange(secondBubbleRow, secondBubbleColumn)) {
				throw new System.IndexOutOfRangeException("A row or a column is out of the grid boundaries");
			}

			var firstGridPosBubble = GetBubble(firstBubbleRow, firstBubbleColumn);
			var secondGridPosBubble = GetBubble(secondBubbleRow, secondBubbleColumn);

			SetBubble(secondBubbleRow, secondBubbleColumn, firstGridPosBubble);
			SetBubble(firstBubbleRow, firstBubbleColumn, secondGridPosBubble);

			var animationLength = 0f;

			// Change other bubble's row and column references
			if (firstGridPosBubble != null) {
				// Each moved bubble gets its new Row and Column, so its click handler and later
				// cluster searches use the right cell. The result is the longer of the two moves,
				// or zero when both cells are empty.
				firstGridPosBubble.Row = secondBubbleRow;
				firstGridPosBubble.Column = secondBubbleColumn;

				var localPosition = GetCellLocalPosition(secondBubbleRow, secondBubbleColumn);
				var worldPosition = bubblesHolder.TransformPoint(localPosition);

				animationLength = Mathf.Max(
					animationLength,
					AnimationController.Instance.TranslateBubble(
						firstGridPosBubble,
						worldPosition,
						instant: !animate));
			}

			if (secondGridPosBubble != null) {
				secondGridPosBubble.Row = firstBubbleRow;
				secondGridPosBubble.Column = firstBubbleColumn;

				var localPosition = GetCellLocalPosition(firstBubbleRow, firstBubbleColumn);
				var worldPosition = bubblesHolder.TransformPoint(localPosition);

				animationLength = Mathf.Max(
					animationLength,
					AnimationController.Instance.TranslateBubble(
						secondGridPosBubble,
						worldPosition,
						instant: !animate));
			}

			return animationLength;
		}

		/// <summary>
		/// Scans every cell and stops at the first cluster of two or more; empty cells give empty
		/// clusters.
		/// </summary>
		private bool IsThereAnyCluster() {
			for (int row = 0; row < Rows; row++) {
				for (int column = 0; column < Columns; column++) {
					var cluster = GetCluster(row, column);
					if (cluster.Count > 1) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Immediate reset: every bubble is removed without points, the grid is refilled with
		/// animation and one cluster is then guaranteed.
		/// </summary>
		public void ResetGrid() {
			DestroyCluster(grid, givePoints: false);
			AddBubblesFromTop();

			EnsureThereIsAtLeastOneCluster();
		}

		public void ResetGridWithDelay() {
			StartCoroutine(ResetGridRoutine());
		}

		/// <summary>
		/// Needs at least two rows: the top-right bubble takes the color of the bubble below it so
		/// the new grid starts with a cluster.
		/// </summary>
		public IEnumerator ResetGridRoutine() {
			// Disable grid back backgrounds
			for (int i = 0; i < bubbleBackgrounds.Length; i++)
			{
				// Background buttons stay disabled while the new bubbles fall in.
				bubbleBackgrounds[i].ButtonComponent.interactable = false;
			}

			DestroyCluster(grid, givePoints: false);

			yield return StartCoroutine(AddBubblesFromTopRoutine(delayBetweenBubbles: 0.05f));

			var upperRightBubble = GetBubble(row: 0, column: Columns - 1);
			var bottomNeighbor = GetBubble(row: 1, column: Columns - 1);

			// Match the upper right bubble's color with its bottom neighbor so there is at least one cluster
			upperRightBubble.Color = bottomNeighbor.Color;

			// Enable grid back backgrounds
			for (int i = 0; i < bubbleBackgrounds.Length; i++)
			{
				bubbleBackgrounds[i].ButtonComponent.interactable = true;
				// The refill has filled every cell, so each grid entry can be enabled here.
				grid[i].ButtonComponent.interactable = true;
			}

			// Gamepad and keyboard force focus
			bubbleBackgrounds[0].ButtonComponent.Select();
		}

		// Changing a bubble color to match another's cluster
		// to ensure there is at least one cluster in the grid
		// otherwise the game would be unfair
		private void EnsureThereIsAtLeastOneCluster() {
			// Unity's integer Random.Range excludes the maximum, so both indices stay inside the
			// grid.
			var randomRow = Random.Range(0, Rows);
			var randomColumn = Random.Range(0, Columns);

			var bubble = GetBubble(randomRow, randomColumn);

			if (bubble != null) {
				// Copying a neighbor's color makes the two adjacent bubbles a cluster of at least
				// two.
				var randomNeighbor = GetNeighbors(randomRow, randomColumn).RandomElement();
				bubble.Color = randomNeighbor.Color;
			}
		}

		#endregion
	}
}

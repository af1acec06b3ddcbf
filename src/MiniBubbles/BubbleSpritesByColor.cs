/*
 * Maps each bubble color to a sprite chosen in the inspector on a reusable asset. OnEnable builds
 * the lookup from the five serialized fields and GetSprite reads it, so lookups need the asset to
 * be enabled first.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MiniBubbles {
	[CreateAssetMenu]
	public class BubbleSpritesByColor : ScriptableObject {

		#region Inspector Variables

		[SerializeField]
		private Sprite redSprite;

		[SerializeField]
		private Sprite greenSprite;

		[SerializeField]
		private Sprite blueSprite;

		[SerializeField]
		private Sprite yellowSprite;

		[SerializeField]
		private Sprite magentaSprite;

		#endregion





		#region Private Variables

		private Dictionary<BubbleColor, Sprite> spritesByColor; 

		#endregion





		#region Unity Methods

		protected virtual void OnEnable() {
			// Rebuilt from scratch on each enable, so the Add calls never meet an existing key.
			spritesByColor = new Dictionary<BubbleColor, Sprite>();

			spritesByColor.Add(BubbleColor.Red, redSprite);
			spritesByColor.Add(BubbleColor.Green, greenSprite);
			spritesByColor.Add(BubbleColor.Blue, blueSprite);
			spritesByColor.Add(BubbleColor.Yellow, yellowSprite);
			spritesByColor.Add(BubbleColor.Magenta, magentaSprite);
		}

		#endregion





		#region Public Methods

		/// <summary>
		/// A color outside the five added keys throws KeyNotFoundException.
		/// </summary>
		public Sprite GetSprite(BubbleColor color) {
			return spritesByColor[color];
		}

		#endregion
	}
}

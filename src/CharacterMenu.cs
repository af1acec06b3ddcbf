/*
 * Builds a selectable list of player skins, one text row per skin prefab, each time the menu is
 * enabled. Rows report clicks back through a delegate. The menu then marks only the clicked row as
 * selected, stores the index in the game controller and switches the player's skin.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class CharacterMenu:MonoBehaviour
{
	public delegate void SelectHandler(int i);

	public GameObject rowPrototype;
	public RectTransform listContainer;
	
	CharacterRow[] menuRows;
	int selectedIndex;

	/// <summary>
	/// Unity calls OnEnable before Start, so rows built there are kept. This only supplies an empty
	/// array when none were built.
	/// </summary>
	void Start() 
	{
		if (menuRows == null)
			menuRows = new CharacterRow[0];
	}
	
	void OnEnable()
	{
		PlayerController player = GameController.Instance.player;
		// Without a player no rows are built.
		if (player)
		{
			InitCharacterRows(player.skinPrefabs.ToArray(), GameController.Instance.PlayerIndex);
		}
	}
	
	public void ToggleCharacterMenu() 
	{
		Transform panel = listContainer.transform.parent;
		panel.gameObject.SetActive(!panel.gameObject.activeSelf);
	}

	public void InitCharacterRows(Transform[] prefabs, int selected) 
	{
		// destroy previous rows
		if (menuRows != null)
		foreach (var row in menuRows) 
		{
			Destroy(row.gameObject);
		}

		// With no prefabs the empty array stays and selectedIndex is left unchanged.
		menuRows = new CharacterRow[prefabs.Length];
		if (prefabs.Length == 0) {
			return;// no rows to show
		}

		selectedIndex = selected;
		for (int i = 0; i < prefabs.Length; i++) 
		{
			GameObject row = Instantiate (rowPrototype);
			// Passing false keeps the prototype's local layout instead of its world position.
			row.transform.SetParent (listContainer, false);
			row.GetComponent<Text> ().text = prefabs [i].name;

			var rowCode = row.GetComponent<CharacterRow> ();
			rowCode.index = i;
			rowCode.handler = DidSelectRowWithIndex;
			// For example, selected 2 with three prefabs highlights only the third row.
			rowCode.selected = (selected == i);
			menuRows [i] = rowCode;
		}
	}

	public void DidSelectRowWithIndex(int index) 
	{
		// do single selection. ie. unselect previously selected row
		selectedIndex = index;
		GameController.Instance.PlayerIndex = selectedIndex;
		foreach (var row in menuRows) 
		{
			row.selected = (row.index == selectedIndex);
		}

		// change skin for the player
		GameController.Instance.player.ActivateSkinPrefab(index);
	}

	public void CloseCharacterScreen()
	{
		UIController.SharedInstance().ToggleScreen(GameScreens.StoreTemp, false);
	}
}

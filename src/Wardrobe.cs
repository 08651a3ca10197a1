/*
 * Shows the creature suits from GameConfig in a scrolling list, with a preview creature inside the
 * wardrobe, once the player's level is high enough. Show builds one row per suit and then labels
 * each row's button from the player's state. Tapping a row previews its suit, and its button wears
 * an owned suit or buys one through NetworkManager; the reply relabels the buttons. Closing hides
 * the underlay, reskins the island's creature and brings the island view back.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The creature's wardrobe: suits to preview, buy for gems and wear.
/// </summary>
public class Wardrobe : MonoBehaviour {
	tk2dUIScrollableArea scrollableArea;
	Creature creature;
	/// <summary>
	/// Each suit's button label, by suit name: AddItem fills it and UpdateButtons rewrites it, and
	/// a later row with the same name replaces the earlier entry.
	/// </summary>
	Dictionary<CreatureSuitName, BasicTextLabel> buttonLabels = new Dictionary<CreatureSuitName, BasicTextLabel>();

	void Awake() {
		scrollableArea = GetComponentInChildren<tk2dUIScrollableArea>();
		// The wardrobe's own creature shows the suits; the island's is out of view.
		creature = GetComponentInChildren<Creature>();
		transform.Find("CloseButton").GetComponent<tk2dUIItem>().OnClick += CloseClicked;
	}

	public void Show() {
		// Below the wardrobe's level only a note is shown.
		bool open = UserState.CurrentPlayer.creatureLevel >= GameConfig.Instance.minWardrobeLevel;
		transform.Find("LockedLabel").gameObject.SetActive(!open);
		if (!open) {
			transform.Find("LockedLabel").GetComponent<BasicTextLabel>().UpdateText("The wardrobe opens at level " + GameConfig.Instance.minWardrobeLevel);
			return;
		}

		creature.ShowSuit(GameConfig.Instance.creatureSuits[UserState.CurrentPlayer.creatureSuitActive]);
		foreach (CreatureSuitConfig suit in GameConfig.Instance.creatureSuits.Values) {
			AddItem(suit);
		}
		scrollableArea.ContentLayoutContainer.Refresh();
		// This runs last because it reads buttonLabels, which AddItem has just filled.
		UpdateButtons();
	}

	void AddItem(CreatureSuitConfig suit) {
		tk2dUILayout item = (Instantiate(Resources.Load("Wardrobe/WardrobeItem")) as GameObject).GetComponent<tk2dUILayout>();
		item.name = "WardrobeItem_" + suit.suitName;
		item.transform.Find("NameText").GetComponent<BasicTextLabel>().UpdateText(suit.displayName);
		item.transform.Find("DescriptionText").GetComponent<tk2dTextMesh>().text = suit.description;
		// Tapping the row previews the suit; its button buys or wears it.
		item.GetComponent<tk2dUIItem>().OnClick += () => creature.ShowSuit(suit);
		Transform button = item.transform.Find("Button");
		// The lambda captures this row's suit and button, so each button acts only on its own
		// suit.
		button.GetComponent<tk2dUIItem>().OnClick += () => ButtonClicked(suit, button);
		buttonLabels[suit.suitName] = button.Find("Text").GetComponent<BasicTextLabel>();
		scrollableArea.ContentLayoutContainer.AddLayout(item, tk2dUILayoutItem.FixedSizeLayoutItem());
	}

	void UpdateButtons() {
		UserState player = UserState.CurrentPlayer;
		foreach (CreatureSuitConfig suit in GameConfig.Instance.creatureSuits.Values) {
			// The checks go in order, so a worn suit reads Wearing whatever its level. For
			// example, a 50-gem suit owned in part, with minimum level 5, seen at level 3, reads
			// Level 5.
			string text = suit.gemPrice + " gems";
			if (player.creatureSuitActive == suit.suitName) {
				text = "Wearing";
			} else if (player.HasWholeCreatureSuit(suit.suitName)) {
				text = "Wear";
			} else if (player.creatureLevel < suit.minCreatureLevel) {
				text = "Level " + suit.minCreatureLevel;
			}
			buttonLabels[suit.suitName].UpdateText(text);
		}
	}

	void ButtonClicked(CreatureSuitConfig suit, Transform button) {
		Utils.TweenButtonClicked(button);
		creature.ShowSuit(suit);
		UserState player = UserState.CurrentPlayer;
		// A wholly owned suit is worn unless it already is; then the tap only previews it.
		if (player.HasWholeCreatureSuit(suit.suitName)) {
			if (player.creatureSuitActive != suit.suitName) {
				Singleton<NetworkManager>.Instance.WearSuit(suit.suitName, OnSuitResponse);
			}
		} else if (player.creatureLevel >= suit.minCreatureLevel) {
			// The suit is not owned and its level is reached: with too few gems the gem pack store
			// opens, otherwise the server is asked to buy it. Below the level nothing more
			// happens.
			if (player.gemsBalance < suit.gemPrice) {
				GameManager.Instance.ShowIAPStore(ProductType.GemPack);
			} else {
				Singleton<NetworkManager>.Instance.BuySuit(suit.suitName, OnSuitResponse);
			}
		}
	}

	void OnSuitResponse(NetworkResponse response) {
		// The reply is not inspected; the buttons are relabelled from UserState either way.
		UpdateButtons();
	}

	void CloseClicked() {
		Utils.TweenButtonClicked(transform.Find("CloseButton"));
		UIManager.Instance.HidePopupUnderlay();
		// The island's creature puts on the suit now worn.
		GameManager.Instance.islandView.islandManager.creature.InitSkin();
		GameManager.Instance.islandView.Show(true, true, 0.7f);
		gameObject.SetActive(false);
		// Deactivated at once, destroyed five seconds later, as the other popups are.
		Destroy(gameObject, 5);
	}
}

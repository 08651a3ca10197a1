/*
 * Shows the player's visited islands as a swipeable carousel of fixed slots, padded with
 * placeholder islands so there are always at least six. Show builds the island list, places the
 * first four into slots and animates them and the title in. After that, each swipe calls
 * MoveForward or MoveBackward, which reshuffle the shared positionedIslands map and the
 * minIslandIndex/maxIslandIndex window; TweenToPositions then animates every occupied slot to its
 * position and scale. UpdateTitle reads whichever island sits in Center, so it must run after each
 * reshuffle. The Back button leads to Dismiss, which animates everything away, switches screen and
 * destroys this object.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class CollectionManager : MonoBehaviour {
	
	/// <summary>
	/// Target position of each slot, as fractions of the camera's screen extents so the layout
	/// follows screen size; for example MidRight sits 0.30 of the width right and 0.13 of the
	/// height up. The Out slots lie two widths sideways and one height down, well off screen. Built
	/// when the component is created, so the camera instance must already exist.
	/// </summary>
	private Dictionary<CollectionPosition, Vector3> positions = new Dictionary<CollectionPosition, Vector3>
	{
		{CollectionPosition.TooFar, new Vector3(  0.00f * tk2dCamera.Instance.ScreenExtents.width,                       0.21f * tk2dCamera.Instance.ScreenExtents.height) },
		{CollectionPosition.FarLeft, new Vector3(  -0.03f * tk2dCamera.Instance.ScreenExtents.width,                       0.21f * tk2dCamera.Instance.ScreenExtents.height) },
		{CollectionPosition.FarRight, new Vector3(  0.03f * tk2dCamera.Instance.ScreenExtents.width,                       0.21f * tk2dCamera.Instance.ScreenExtents.height) },
		{CollectionPosition.MidLeft, new Vector3(  -0.30f * tk2dCamera.Instance.ScreenExtents.width,                       0.13f * tk2dCamera.Instance.ScreenExtents.height) },
		{CollectionPosition.MidRight, new Vector3(  0.30f * tk2dCamera.Instance.ScreenExtents.width,                       0.13f * tk2dCamera.Instance.ScreenExtents.height) },
		{CollectionPosition.Center, new Vector3(  0.00f * tk2dCamera.Instance.ScreenExtents.width,                      -0.10f * tk2dCamera.Instance.ScreenExtents.height) },
		{CollectionPosition.OutLeft, new Vector3( -2.00f * tk2dCamera.Instance.ScreenExtents.width,                      -1.00f * tk2dCamera.Instance.ScreenExtents.height) },
		{CollectionPosition.OutRight, new Vector3(  2.00f * tk2dCamera.Instance.ScreenExtents.width,                      -1.00f * tk2dCamera.Instance.ScreenExtents.height) }
	};
	
	/// <summary>
	/// Scale per slot, paired with positions: nearer slots are larger, TooFar has zero scale so an
	/// island queued there is invisible, and the Out slots grow to three times size as they leave
	/// the screen.
	/// </summary>
	private Dictionary<CollectionPosition, Vector3> scales = new Dictionary<CollectionPosition, Vector3>
	{
		{CollectionPosition.TooFar, Vector3.zero},
		{CollectionPosition.FarLeft, 0.10f * Vector3.one},
		{CollectionPosition.FarRight, 0.10f * Vector3.one},
		{CollectionPosition.MidLeft, 0.25f * Vector3.one},
		{CollectionPosition.MidRight, 0.25f * Vector3.one},
		{CollectionPosition.Center, 0.9f * Vector3.one},
		{CollectionPosition.OutLeft, 3f * Vector3.one},
		{CollectionPosition.OutRight, 3f * Vector3.one}
	};

	/// <summary>
	/// The title rests at 0.44 of the screen height while shown and is parked at 0.60 to hide it;
	/// Show and Dismiss tween between the two.
	/// </summary>
	private static readonly Vector3 titleShowPosition = 0.44f * tk2dCamera.Instance.ScreenExtents.height * Vector3.up;
	private static readonly Vector3 titleHidePosition = 0.60f * tk2dCamera.Instance.ScreenExtents.height * Vector3.up;
	
	/// <summary>
	/// Depth offset for each sorting layer name used by island renderers in Show; every renderer's
	/// layer must be listed here or the lookup throws KeyNotFoundException. Steps of 5 leave room
	/// for sorting orders within a layer.
	/// </summary>
	private Dictionary<string, int> sortingOrderBaseZ = new Dictionary<string, int>
	{
		{ "Background", -1 },
		{ "Default",     0 },
		{ "PlanetBack1", 5 },
		{ "PlanetBack2", 10},
		{ "PlanetBack3", 15},
		{ "PlanetCenter1", 20},
		{ "PlanetCenter2", 25},
		{ "PlanetCenter3", 30},
		{ "PlanetFront1", 35},
		{ "PlanetFront2", 40},
		{ "PlanetFront3", 45},
		{ "Spaceship", 50 }
	};

	/// <summary>
	/// Carousel slots. Center holds the selected island; MidLeft or MidRight holds the next one, on
	/// alternating sides; FarLeft or FarRight the one after; TooFar the next queued one, hidden;
	/// OutLeft or OutRight the previous one, pushed off screen. Dismiss relies on this declaration
	/// order.
	/// </summary>
	private enum CollectionPosition
	{
		TooFar = 0,
		FarLeft,
		FarRight,
		MidLeft,
		MidRight,
		Center,
		OutLeft,
		OutRight,
	}
	
	/// <summary>
	/// Every island in display order: visited islands first, then placeholders. Show makes Count at
	/// least six, because each placeholder is added while the history holds fewer entries than its
	/// place.
	/// </summary>
	private List<GameObject> islands = new List<GameObject>();
	/// <summary>
	/// Which island occupies each slot; a missing key and a null value both mean empty, so readers
	/// use ContainsKey or TryGetValue.
	/// </summary>
	private Dictionary<CollectionPosition, GameObject> positionedIslands = new Dictionary<CollectionPosition, GameObject>();
	/// <summary>
	/// Index in islands of the island in the Out slot, or -1 when there is none; maxIslandIndex is
	/// the index of the island in TooFar. Both move by one on every step, so they stay four apart.
	/// </summary>
	private int minIslandIndex;
	private int maxIslandIndex;
	
	private GameObject title;
	
	void Awake()
	{
		// The recognizer added here raises the swipes handled by OnSwipe.
		gameObject.AddComponent<SwipeRecognizer>();
	}
	
	/// <summary>
	/// Builds and lays out the carousel; it appends to islands without clearing it, so it expects a
	/// fresh instance.
	/// </summary>
	public void Show()
	{
		UIManager.Instance.InitActionBar(HandleActionBarClick, false, 1.0f, ActionButtonType.Back);
		
		for (int i = 0; i < UserState.CurrentPlayer.islandHistory.Count; i++)
		{
			IslandState state = UserState.CurrentPlayer.islandHistory[i];
			bool isCurrent = state.name.Equals(UserState.CurrentPlayer.currIsland.name);

			GameObject island = IslandManager.CreateIsland(state, isCurrent, UserState.CurrentPlayer);
			island.transform.parent = transform;
			islands.Add(island);

			Renderer[] renderers = island.GetComponentsInChildren<Renderer>();
			foreach (Renderer r in renderers)
			{
				// Folds each renderer's layer and order into a z depth, pushing later islands 5
				// further negative per island. Example: second island (Count 2), layer
				// PlanetCenter1 (20), order 3 gives (-10 - 20 - 3) / 10 = -3.3. The numerator is
				// integer arithmetic; dividing by 10.0f makes the result a float.
				float baseZ = (-islands.Count * 5 - sortingOrderBaseZ[r.sortingLayerName] - r.sortingOrder) / 10.0f;
				// Every renderer then shares one layer and order, so their relative depth is
				// carried by the z just computed instead.
				r.sortingLayerName = "PlanetFront1";
				r.sortingOrder = 0;

				r.transform.position = new Vector3(r.transform.position.x, r.transform.position.y, baseZ);

			}
		} // for (int i = 0; i < UserState.CurrentPlayer.islandHistory.Count; i++)
		
		// Placeholders fill the list up to six; each is added only while the history is shorter
		// than its place. For example, with three visited islands the last three placeholders are
		// added. The names set here are what UpdateTitle matches when an island has no
		// IslandManager component.
		if (UserState.CurrentPlayer.islandHistory.Count < 1)
		{
			GameObject island = (GameObject)Instantiate(Resources.Load("Islands/DarkCandyLand"));
			island.transform.parent = transform;
			island.name = "Candy Land";
			islands.Add(island);
		}
		
		if (UserState.CurrentPlayer.islandHistory.Count < 2)
		{
			GameObject island = (GameObject)Instantiate(Resources.Load("Islands/DarkPirateCove"));
			island.transform.parent = transform;
			island.name = "Pirate's Cove";
			islands.Add(island);
		}
		
		if (UserState.CurrentPlayer.islandHistory.Count < 3)
		{
			GameObject island = (GameObject)Instantiate(Resources.Load("Islands/DarkSpookyVille"));
			island.transform.parent = transform;
			island.name = "Spooky Ville";
			islands.Add(island);
		}
		
		if (UserState.CurrentPlayer.islandHistory.Count < 4)
		{
			GameObject island = (GameObject)Instantiate(Resources.Load("Islands/DarkCastle"));
			island.transform.parent = transform;
			island.name = "Bouncy Castle";
			islands.Add(island);
		}
		
		if (UserState.CurrentPlayer.islandHistory.Count < 5)
		{
			GameObject island = (GameObject)Instantiate(Resources.Load("Islands/DarkLunar"));
			island.transform.parent = transform;
			island.name = "Lunar Landing";
			islands.Add(island);
		}
		
		if (UserState.CurrentPlayer.islandHistory.Count < 6)
		{
			GameObject island = (GameObject)Instantiate(Resources.Load("Islands/DarkCircus"));
			island.transform.parent = transform;
			island.name = "Circus Town";
			islands.Add(island);
		}
		
		// The first four islands fill Center, MidRight, FarLeft and TooFar; indices 0 to 3 always
		// exist because islands holds at least six.
		positionedIslands[CollectionPosition.Center] = islands[0];
		positionedIslands[CollectionPosition.Center].transform.position = positions[CollectionPosition.Center];
		positionedIslands[CollectionPosition.Center].transform.localScale = scales[CollectionPosition.Center];
		
		positionedIslands[CollectionPosition.MidRight] = islands[1];
		positionedIslands[CollectionPosition.MidRight].transform.position = positions[CollectionPosition.MidRight];
		positionedIslands[CollectionPosition.MidRight].transform.localScale = scales[CollectionPosition.MidRight];
		
		positionedIslands[CollectionPosition.FarLeft] = islands[2];
		positionedIslands[CollectionPosition.FarLeft].transform.position = positions[CollectionPosition.FarLeft];
		positionedIslands[CollectionPosition.FarLeft].transform.localScale = scales[CollectionPosition.FarLeft];
		
		positionedIslands[CollectionPosition.TooFar] = islands[3];
		positionedIslands[CollectionPosition.TooFar].transform.position = positions[CollectionPosition.TooFar];
		positionedIslands[CollectionPosition.TooFar].transform.localScale = scales[CollectionPosition.TooFar];
		
		// Entrance: each of those four islands starts one screen height below its slot and springs
		// up. They go in reverse order, so TooFar starts at 0.7 s and Center starts last at 1.0 s.
		float delay = 0.7f;
		for (int i = 3; i >= 0; --i ) 
		{
			GameObject island = islands[i];
			Vector3 targetPosition = island.transform.position;
			island.transform.position += tk2dCamera.Instance.ScreenExtents.height * Vector3.down;
			HOTween.To(island.transform, 0.7f, new TweenParms().Prop("position", targetPosition).Ease(EaseType.EaseOutBack).Delay(delay));
			delay += .1f;
		}
		
		// The remaining islands wait at the TooFar spot with zero scale until a forward move
		// brings them in.
		for (int i = 4; i < islands.Count; i++)
		{
			GameObject island = islands[i];
			island.transform.position = positions[CollectionPosition.TooFar];
			island.transform.localScale = scales[CollectionPosition.TooFar];
		}
		
		// No island is in an Out slot yet (-1), and islands[3] is in TooFar.
		minIslandIndex = -1;
		maxIslandIndex = 3;
		
		title = (GameObject)Instantiate(Resources.Load("UI/PlanetCollectionTitle"));
		title.transform.parent = transform;
		title.transform.position = titleHidePosition;
		
		// UpdateTitle needs both title and the Center island, so it runs after both are set.
		UpdateTitle();
		
		HOTween.To(title.transform, 0.5f, new TweenParms().Prop("position", titleShowPosition).Ease(EaseType.EaseOutSine).Delay(1.0f));
	}
	
	/// <summary>
	/// Sets the title text and icon from the Center island. Islands with an IslandManager use their
	/// GameConfig entry's display name and name. Others use the GameObject name, mapped to an icon
	/// suffix for three known names and left empty otherwise.
	/// </summary>
	private void UpdateTitle()
	{
		string iconName = string.Empty;
		if (positionedIslands[CollectionPosition.Center].GetComponent<IslandManager>() != null)
		{
			IslandConfig config = GameConfig.Instance.islands[positionedIslands[CollectionPosition.Center].GetComponent<IslandManager>().islandName];
			title.GetComponentInChildren<tk2dTextMesh>().text = config.displayName;
			iconName = config.name.ToString();
		}
		else
		{
			title.GetComponentInChildren<tk2dTextMesh>().text = positionedIslands[CollectionPosition.Center].gameObject.name;
			if(positionedIslands[CollectionPosition.Center].gameObject.name == "Candy Land")
			{
				iconName = "CandyLand";
			}
			else if(positionedIslands[CollectionPosition.Center].gameObject.name == "Pirate's Cove")
			{
				iconName = "PirateCove";
			}
			else if(positionedIslands[CollectionPosition.Center].gameObject.name == "Spooky Ville")
			{
				iconName = "SpookyVille";
			}
		}

		tk2dSprite icon = title.transform.Find("icon").GetComponent<tk2dSprite>();
		// Only a positive sprite id counts as an icon match; otherwise the generic island_icon is
		// used, which also covers an empty suffix.
		if (icon.GetSpriteIdByName("Icon" + iconName) > 0)
		{
			icon.SetSprite("Icon" + iconName);
		}
		else
		{
			icon.SetSprite("island_icon");	
		}
	}
	
	private void OnSwipe(SwipeGesture gesture)
	{
		// Swiping down advances through the list and swiping up goes back; other directions are
		// ignored.
		if (gesture.Direction == FingerGestures.SwipeDirection.Down || gesture.Direction == FingerGestures.SwipeDirection.LowerDiagonals)
		{
			MoveForward();
		}
		else if (gesture.Direction == FingerGestures.SwipeDirection.Up || gesture.Direction == FingerGestures.SwipeDirection.UpperDiagonals)
		{
			MoveBackward();
		}
	}
	
	/// <summary>
	/// Advances one island. The next island waits in whichever Mid slot is filled and moves to
	/// Center. The old Center goes off screen on the opposite side, the Far island on the other
	/// side steps to Mid, and TooFar comes forward to the freed Far slot, so new islands zigzag
	/// left and right.
	/// </summary>
	private void MoveForward()
	{
		GameObject island = null;
		
		bool islandMidLeft = positionedIslands.ContainsKey(CollectionPosition.MidLeft) && positionedIslands[CollectionPosition.MidLeft] != null;
		bool islandMidRight = positionedIslands.ContainsKey(CollectionPosition.MidRight) && positionedIslands[CollectionPosition.MidRight] != null;
		
		// Example from Show's layout (Center 0, MidRight 1, FarLeft 2, TooFar 3): the MidRight
		// branch gives OutLeft 0, Center 1, MidLeft 2, FarRight 3, and TooFar then becomes
		// islands[4].
		if (islandMidLeft || islandMidRight)
		{
			if (islandMidLeft)
			{
				// Clearing the opposite Out slot drops the island two steps back from the map; it
				// is no longer tweened and stays off screen where it last went.
				positionedIslands[CollectionPosition.OutLeft] = null;
				positionedIslands[CollectionPosition.OutRight] = positionedIslands[CollectionPosition.Center];
				positionedIslands[CollectionPosition.Center] = positionedIslands[CollectionPosition.MidLeft];
				positionedIslands[CollectionPosition.MidLeft] = null;
				
				positionedIslands.TryGetValue(CollectionPosition.FarRight, out island);
				
				positionedIslands[CollectionPosition.MidRight] = island;
				positionedIslands[CollectionPosition.FarRight] = null;
				
				positionedIslands.TryGetValue(CollectionPosition.TooFar, out island);
				positionedIslands[CollectionPosition.FarLeft] = island;
			}
			else if (islandMidRight)
			{
				positionedIslands[CollectionPosition.OutRight] = null;
				positionedIslands[CollectionPosition.OutLeft] = positionedIslands[CollectionPosition.Center];
				positionedIslands[CollectionPosition.Center] = positionedIslands[CollectionPosition.MidRight];
				positionedIslands[CollectionPosition.MidRight] = null;
				
				positionedIslands.TryGetValue(CollectionPosition.FarLeft, out island);
				
				positionedIslands[CollectionPosition.MidLeft] = island;
				positionedIslands[CollectionPosition.FarLeft] = null;
				
				positionedIslands.TryGetValue(CollectionPosition.TooFar, out island);
				positionedIslands[CollectionPosition.FarRight] = island;
			}
			
			// The window slides by one. Past the end of islands, TooFar is emptied, so after the
			// last island both Mid slots end up empty.
			maxIslandIndex++;
			minIslandIndex++;
			if (maxIslandIndex < islands.Count)
			{
				positionedIslands[CollectionPosition.TooFar] = islands[maxIslandIndex];
			}
			else
			{
				positionedIslands[CollectionPosition.TooFar] = null;
			}
			
			TweenToPositions(true);
		}
		else
		{
			// At the last island no Mid slot is filled, so the Center island only makes a short
			// relative bounce down 0.5 units and back. The IsTweening check keeps repeated swipes
			// from stacking bounces.
			if (!HOTween.IsTweening(positionedIslands[CollectionPosition.Center].transform))
			{
				HOTween.To(positionedIslands[CollectionPosition.Center].transform, 0.2f, new TweenParms().Prop("position", 0.5f * Vector3.down, true).Ease(EaseType.EaseOutCubic).Loops(2, LoopType.YoyoInverse));
			}
		}
	}
	
	/// <summary>
	/// Undoes one MoveForward. The previous island sits in whichever Out slot is filled and returns
	/// to Center. Every other island steps one slot back along its chain (Center to Mid, Mid to
	/// Far, Far to TooFar) on the side that matches.
	/// </summary>
	private void MoveBackward()
	{
		GameObject island = null;
		
		bool islandOutLeft = positionedIslands.ContainsKey(CollectionPosition.OutLeft) && positionedIslands[CollectionPosition.OutLeft] != null;
		bool islandOutRight = positionedIslands.ContainsKey(CollectionPosition.OutRight) && positionedIslands[CollectionPosition.OutRight] != null;
		
		if (islandOutLeft || islandOutRight)
		{
			if (islandOutLeft)
			{
				positionedIslands.TryGetValue(CollectionPosition.FarRight, out island);
				positionedIslands[CollectionPosition.TooFar] = island;
				positionedIslands[CollectionPosition.FarRight] = null;
				
				positionedIslands.TryGetValue(CollectionPosition.MidLeft, out island);
				positionedIslands[CollectionPosition.FarLeft] = island;
				positionedIslands[CollectionPosition.MidLeft] = null;
				

				positionedIslands[CollectionPosition.MidRight] = positionedIslands[CollectionPosition.Center];
				
				positionedIslands[CollectionPosition.Center] = positionedIslands[CollectionPosition.OutLeft];
				
				positionedIslands[CollectionPosition.OutLeft] = null;
			}
			else if (islandOutRight)
			{
				positionedIslands.TryGetValue(CollectionPosition.FarLeft, out island);
				positionedIslands[CollectionPosition.TooFar] = island;
				positionedIslands[CollectionPosition.FarLeft] = null;
				
				positionedIslands.TryGetValue(CollectionPosition.MidRight, out island);
				positionedIslands[CollectionPosition.FarRight] = island;
				positionedIslands[CollectionPosition.MidRight] = null;
				

				positionedIslands[CollectionPosition.MidLeft] = positionedIslands[CollectionPosition.Center];
				
				positionedIslands[CollectionPosition.Center] = positionedIslands[CollectionPosition.OutRight];
				
				positionedIslands[CollectionPosition.OutRight] = null;
			}
			
			// Example: after one forward move from Show's layout, going back restores Center 0,
			// MidRight 1, FarLeft 2 and TooFar 3, and minIslandIndex -1 leaves OutRight empty.
			CollectionPosition outPosition = islandOutLeft ? CollectionPosition.OutRight : CollectionPosition.OutLeft;
			
			maxIslandIndex--;
			minIslandIndex--;
			if (minIslandIndex >= 0)
			{
				positionedIslands[outPosition] = islands[minIslandIndex];
			}
			else
			{
				positionedIslands[outPosition] = null;
			}
			
			TweenToPositions(false);
		}
		else
		{
			// At the first island neither Out slot is filled, so Center just bounces up and back.
			if (!HOTween.IsTweening(positionedIslands[CollectionPosition.Center].transform))
			{
				HOTween.To(positionedIslands[CollectionPosition.Center].transform, 0.2f, new TweenParms().Prop("position", 0.5f * Vector3.up, true).Ease(EaseType.EaseOutCubic).Loops(2, LoopType.YoyoInverse));
			}
		}
	}
	
	/// <summary>
	/// Animates every occupied slot to its position and scale over 0.7 s; islands no longer in the
	/// map are left alone. Killing running tweens first stops an interrupted move or bounce from
	/// fighting the new one.
	/// </summary>
	private void TweenToPositions(bool forward)
	{
		// Called first so the title follows the new Center as soon as the move starts.
		UpdateTitle();
		foreach (CollectionPosition p in System.Enum.GetValues(typeof(CollectionPosition)))
		{
			GameObject island = null;
			positionedIslands.TryGetValue(p, out island);
			if (island != null)
			{
				HOTween.Kill(island.transform);
				HOTween.To(island.transform, 0.7f, new TweenParms().Prop("position", positions[p]).Ease(EaseType.EaseInOutSine).Prop("localScale", scales[p]).Ease(EaseType.EaseInOutSine));
			}
		}
	}
	
	// Custom callbacks for this UI
	
	private void HandleActionBarClick(ActionButtonType button)
	{
		// Only Back is handled; it reports the click, then dismisses.
		switch (button)
		{
		case ActionButtonType.Back:
			GameOpsUtils.ReportEvent("button_clicked", "button", "back");
			Dismiss();
			break;
		}
	}
	
	/// <summary>
	/// Hides the title, then drops each occupied slot's island one screen height below its slot.
	/// Slots are walked in reverse declaration order (OutRight first, TooFar last), each starting
	/// 0.05 s after the previous one.
	/// </summary>
	private void Dismiss()
	{
		UIManager.Instance.DismissActionBar();
		HOTween.Kill(title.transform);
		HOTween.To(title.transform, 0.3f, new TweenParms().Prop("position", titleHidePosition));

		float delay = 0.0f;
		List<CollectionPosition> list = new List<CollectionPosition>((CollectionPosition[])System.Enum.GetValues(typeof(CollectionPosition)));
		list.Reverse();
		foreach (CollectionPosition p in list)
		{
			GameObject island = null;
			positionedIslands.TryGetValue(p, out island);
			if (island != null)
			{
				HOTween.Kill(island.transform);
				Vector3 targetPosition = positions[p] + tk2dCamera.Instance.ScreenExtents.height * Vector3.down;
				HOTween.To(island.transform, 0.7f, new TweenParms().Prop("position", targetPosition).Ease(EaseType.EaseInBack).Delay(delay));
			}
			// The delay also grows for empty slots, so with eight slots it ends at 0.4 s.
			delay += .05f;
		}

		// Waits 0.7 + 0.4 = 1.1 s, after the last 0.7 s drop (which starts at 0.35 s) has
		// finished. It then switches screen and destroys this object, along with its child islands
		// and title.
		Utils.DelayedCall(transform, 0.7f + delay, () => 
		{
			GameManager.Instance.GoToScreen(ScreenType.IslandView, null);
			Destroy(gameObject);
		});
	}
}

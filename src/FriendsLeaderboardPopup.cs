/*
 * The friends leaderboard popup, which shows one of two panels. When the player is not connected,
 * it shows a promo panel with a connect button, the gem reward and a bobbing spaceship. When
 * connected, it fetches the friends leaderboard and fills a scroll list with one item per friend
 * followed by an invite item. Connection runs through FacebookConnect events that are subscribed
 * in Awake and removed in Close. A client connect switches panels; the server's confirmation
 * fetches friends data and then the leaderboard; failures switch back and show an error. A friend
 * item's visit button calls ShowFriendIsland, and tapping the FriendStats card calls
 * HideFriendIsland.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using Boomlagoon.JSON;

public class FriendsLeaderboardPopup : MonoBehaviour
{
	tk2dUIScrollableArea scrollableArea;
	tk2dUIItem fbConnectButton;
	FriendStats friendStats;
	bool showingFriendIsland;
	GameObject islandObject;

	Transform spaceship;

    GameObject notConnectedPanel;
    GameObject connectedPanel;

    void Awake()
	{
		transform.Find("CloseButton").GetComponent<tk2dUIItem>().OnClick += Close;
        fbConnectButton = transform.Find("NotConnected/FBConnectButton").GetComponent<tk2dUIItem>();
		fbConnectButton.OnClick += OnFBConnectClicked;
		scrollableArea = GetComponentInChildren<tk2dUIScrollableArea>();

        notConnectedPanel = transform.Find("NotConnected").gameObject;
        connectedPanel = transform.Find("Connected").gameObject;

		notConnectedPanel.transform.Find("spaceship/bubble").GetComponentInChildren<tk2dTextMesh>().text = GameConfig.Instance.strings["ConnectWithFbPromoText"];
		notConnectedPanel.transform.Find("FBConnectButton/GemReward").GetComponentInChildren<tk2dTextMesh>().text = "+" + GameConfig.Instance.fbConnectGemReward.ToString();

		spaceship = notConnectedPanel.transform.Find("spaceship");
		showingFriendIsland = false;

		// Both panels start hidden, and Show picks one based on the player's current connection
		// state.
		notConnectedPanel.SetActive(false);
        connectedPanel.SetActive(false);

		// The background starts fully transparent so that Show can fade it in to half-black.
		transform.Find("background").GetComponent<tk2dSprite>().color = new Color(0, 0, 0, 0);

		Singleton<FacebookConnect>.Instance.FbConnectSucceeded += OnFbConnectSucceeded;
        Singleton<FacebookConnect>.Instance.FbConnectFailed += OnFbConnectFailed;
        Singleton<FacebookConnect>.Instance.ServerFbConnectSucceeded += OnServerFbConnectSucceeded;
        Singleton<FacebookConnect>.Instance.ServerFbConnectFailed += OnServerFbConnectFailed;
	}

	void ToggleConnectedState(bool isConnected) {
		notConnectedPanel.SetActive(!isConnected);
		connectedPanel.SetActive(isConnected);
	}

	void OnFBConnectClicked()
	{
		Utils.TweenButtonClicked(fbConnectButton.transform);
		Singleton<FacebookConnect>.Instance.InitiateFbConnect();
	}

	void OnFbConnectSucceeded()
	{
		ToggleConnectedState(true);
	}

	void OnFbConnectFailed()
	{
		ToggleConnectedState(false);
		ErrorMessage.Display("Error", "Couldn't connect to Facebook. Please try again.", null);
	}

    void OnServerFbConnectSucceeded(bool gemsGiven)
    {       
        // When gems were awarded, particles fly from the connect button to the gem bar. The
        // friends fetch waits 2 seconds, and the resource bars hide at 4 seconds.
        if (gemsGiven)
        {
            UIManager.Instance.ShowResourceBars();
            ResourceParticleSpawner.SpawnResourceParticles(
                ResourceType.Gems, 
                GameConfig.Instance.fbConnectGemReward, 
                fbConnectButton.transform.position,
                UIManager.Instance.GetResourceDefaultTargetPosition(ResourceType.Gems));

            Utils.DelayedCall(transform, 2.0f, () =>
                {
                    Singleton<FacebookConnect>.Instance.GetFriendsData(GetLeaderboardData);
                });

            Utils.DelayedCall(transform, 4f, () =>
                {
                    UIManager.Instance.HideResourceBars();
                });
        }
        else
        {
            Singleton<FacebookConnect>.Instance.GetFriendsData(GetLeaderboardData);
        }
    }

    void OnServerFbConnectFailed()
    {
        ToggleConnectedState(false);
        ErrorMessage.Display("Error", "Couldn't connect to Facebook. Please try again.", null);
    }

	void GetLeaderboardData()
	{
		Debug.Log("GetLeaderboardData");
		// The friend IDs are sent as one comma-separated string; for example, three IDs become
		// "id1,id2,id3".
		Singleton<NetworkManager>.Instance.GetFriendsLeaderboard(string.Join(",", Singleton<FacebookConnect>.Instance.GetFriendIds().ToArray()), OnLeaderboardReceived);
	}

	void OnLeaderboardReceived(NetworkResponse response)
	{
		if (response.IsSuccessful)
		{
			// Removes the loading spinner; the null check covers responses that arrive after it is
			// already gone.
			if (transform.Find("Connected/spinner") != null)
            {
			    Destroy(transform.Find("Connected/spinner").gameObject);
            }
			
			JSONArray friendsArray = response.ResponseData.GetArray("friends");

			for (int i = 0; i < friendsArray.Length; i++)
			{
				JSONObject friendObj = friendsArray[i].Obj;

				tk2dUILayout friendsUILayout = (Instantiate(Resources.Load("UI/FriendsPopup/FriendsLeaderboardItem")) as GameObject).GetComponent<tk2dUILayout>();
				// Each item is added to the scroll layout and the layout is refreshed before Init
				// fills the item with the friend's data.
				scrollableArea.ContentLayoutContainer.AddLayout(friendsUILayout, tk2dUILayoutItem.FixedSizeLayoutItem());
				scrollableArea.ContentLayoutContainer.Refresh();
				friendsUILayout.GetComponent<FriendsLeaderboardItem>().Init(friendObj);
			}

			// The invite item always goes last, even when the friends array is empty.
			tk2dUILayout inviteFriendsUILayout = (Instantiate(Resources.Load("UI/FriendsPopup/InviteFriendsItem")) as GameObject).GetComponent<tk2dUILayout>();
			scrollableArea.ContentLayoutContainer.AddLayout(inviteFriendsUILayout, tk2dUILayoutItem.FixedSizeLayoutItem());
			scrollableArea.ContentLayoutContainer.Refresh();
			inviteFriendsUILayout.GetComponent<tk2dUIItem>().OnClick += OnInviteFriendsClicked;
		}
	}

	void OnInviteFriendsClicked()
	{
		// The "app_non_users" filter limits request recipients to friends who do not use the app
		// yet.
		var filters = new List<object>() { "app_non_users" };
		FB.AppRequest("Tiny Islands is awesome! Check it out.", null, filters, null, null, string.Empty, "Play Tiny Islands with me!", OnInviteFriendsCompleted);
	}

	void OnInviteFriendsCompleted(FBResult result) {
		Utils.Log ("appRequestCallback", result.Text);
	}
	
	public void Show()
	{
		// SetUpdate(true) runs the fade on unscaled time, so it still plays when the time scale is
		// zero.
		transform.Find("background").GetComponent<tk2dSprite>().DOColor(new Color(0f, 0f, 0f, 0.5f), 0.5f).SetEase(Ease.OutExpo).SetUpdate(true);
		
		if(UserState.CurrentPlayer.IsFBConnected)
		{
            ToggleConnectedState(true);
			GetLeaderboardData();
		}
		else
		{
            ToggleConnectedState(false);
			// Bobs the spaceship 0.2 units up and down, looping with no end.
			spaceship.DOLocalMoveY(0.2f, 1f).SetRelative(true).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
		}
	}
	
	void Close()
	{
		transform.Find("background").GetComponent<tk2dSprite>().DOColor(new Color(0f, 0f, 0f, 0f), 0.3f).SetEase(Ease.OutExpo).SetUpdate(true);	
		// The main island view is restored and the popup destroyed only after the shrink tween
		// completes.
		transform.DOScale(Vector3.zero, 0.4f).SetEase(Ease.InBack, 0.5f).OnComplete(
            () =>
			{
				GameManager.Instance.islandView.Show(true, true);
				Destroy(gameObject);
			});

		// Unsubscribing stops the FacebookConnect singleton from calling handlers on this popup
		// after it is gone.
		Singleton<FacebookConnect>.Instance.FbConnectSucceeded -= OnFbConnectSucceeded;
        Singleton<FacebookConnect>.Instance.FbConnectFailed -= OnFbConnectFailed;
        Singleton<FacebookConnect>.Instance.ServerFbConnectSucceeded -= OnServerFbConnectSucceeded;
        Singleton<FacebookConnect>.Instance.ServerFbConnectFailed -= OnServerFbConnectFailed;
	}

    public void ShowFriendIsland(UserState friendState, Sprite profilePic)
    {
        // The guard ignores further visit taps while a friend's island is already shown.
        if (!showingFriendIsland)
        {
            // Drops the player's own island out of view to y -15.
            GameManager.Instance.islandView.island.transform.DOMove(Vector3.down * 15f, 0.5f).SetEase(Ease.InBack);
            showingFriendIsland = true;
            islandObject = IslandManager.CreateIsland(friendState.currIsland, true, friendState);
            islandObject.transform.parent = transform;
            // The friend's island sits 12 units to the right, so moving the popup 12 units left
            // brings that island to the centre.
            islandObject.transform.localPosition = Vector3.right * 12f;
            islandObject.transform.localScale = new Vector3(0.9f, 0.9f, 1);

			// The stats card is created once and reused on later visits.
			if(friendStats == null) {
           		friendStats = (Instantiate(Resources.Load("UI/FriendsPopup/FriendStats")) as GameObject).GetComponent<FriendStats>();
			}
			friendStats.transform.parent = transform;
			// Placed at x 12 and a quarter of the screen height below the centre, so it lands
			// under the friend's island.
			friendStats.transform.position = new Vector3(12f, -tk2dCamera.Instance.ScreenExtents.height / 2f * 0.5f);
			friendStats.transform.localScale = Vector3.zero;
            // The stats card appears only after the slide finishes.
            transform.DOLocalMove(Vector3.left * 12f, 0.5f).SetEase(Ease.InOutBack).OnComplete(
				() => {
					friendStats.Show(friendState.userName, friendState.goldBalance,
	                    friendState.health, friendState.creatureLevel, profilePic);
				}
			);
        }
    }

    public void HideFriendIsland()
    {
        // Brings the player's own island back to y -8 while the popup slides back to its original
        // position.
        GameManager.Instance.islandView.island.transform.DOMove(Vector3.down * 8f, 0.5f).SetEase(Ease.OutBack);
        transform.DOLocalMove(Vector3.zero, 0.4f).SetEase(Ease.InOutBack);
        // The friend's island is destroyed after 0.5 seconds, once the 0.4-second slide back is
        // done.
        Destroy(islandObject, 0.5f);
        showingFriendIsland = false;
    }
}

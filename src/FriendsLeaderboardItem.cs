/*
 * One row of the friends leaderboard, built from a friend's JSON record. Init parses the record
 * into a UserState, fills in the name, island and level from the Facebook friend details when they
 * exist, and wires up the visit and gift buttons. Each frame, Update sets the profile picture if
 * it arrived after Init and redraws the gift button, either as an enabled icon with the gift
 * amount or as a disabled icon with the remaining cooldown. Sending a gift stamps the current
 * estimated server time as the last gift and blocks further gifts while the request is pending and
 * until the cooldown passes.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class FriendsLeaderboardItem : MonoBehaviour {

    bool profilePicLoaded = false;
    FbFriendDetails friendDetails;

    UserState friendState;

    /// <summary>
    /// Server time of the last gift to this friend. It stays 0 when the record has no such key, so
    /// gifting is open once the server time exceeds the cooldown.
    /// </summary>
    int lastGiftTimestamp;
    bool giftingEnabled;
    bool giftRequestInProgress = false;

    tk2dUIItem giftButton;
    tk2dUIItem visitButton;
    

	public void Init(JSONObject friendJson)
	{
        friendState = new UserState();
        friendState.InitFromJson(friendJson, false);
        profilePicLoaded = false;
        // With no matching friend entry, the labels and picture keep the prefab's content and
        // friendDetails stays null, so Update never sets a picture.
        if (Singleton<FacebookConnect>.Instance.friendsDetails.ContainsKey(friendState.fbUserID))
        {
            friendDetails = Singleton<FacebookConnect>.Instance.friendsDetails[friendState.fbUserID];
            friendState.userName = friendDetails.name;
            transform.Find("UserNameText").GetComponent<BasicTextLabel>().UpdateText(friendDetails.name);
            transform.Find("IslandNameText").GetComponent<BasicTextLabel>().UpdateText(friendState.currIslandConfig.displayName);
            transform.Find("LevelField").GetComponent<BasicTextLabel>().UpdateText(friendState.creatureLevel.ToString());
            if (friendDetails.profilePic != null)
            {
                transform.Find("ProfilePicture").GetComponent<SpriteRenderer>().sprite = Sprite.Create(friendDetails.profilePic, new Rect(0, 0, friendDetails.profilePic.width, friendDetails.profilePic.height), new Vector2(0.5f, 0.5f), 100);
                profilePicLoaded = true;
            }
        }

        if (friendJson.ContainsKey("lastGiftTimestamp"))
        {
            lastGiftTimestamp = friendJson.GetInt("lastGiftTimestamp");
        }

        // For example, with a cooldown of 86400 and a last gift at 1000, gifting opens once the
        // estimated server time passes 87400.
        giftingEnabled = GameState.Instance.EstimatedServerTime - lastGiftTimestamp > GameConfig.Instance.friendSpinsGiftCooldown;

        visitButton = transform.Find("VisitIslandButton").GetComponent<tk2dUIItem>();
        visitButton.OnClick += OnVisitClicked;

        giftButton = transform.Find("SendGiftButton").GetComponent<tk2dUIItem>();
        giftButton.OnClick += OnSendGiftClicked;

        giftRequestInProgress = false;
	}

    void Update()
    {
        // The picture may finish loading after Init; this sets it once, the first frame it is
        // available.
        if (friendDetails != null && friendDetails.profilePic != null && !profilePicLoaded)
        {
            transform.Find("ProfilePicture").GetComponent<SpriteRenderer>().sprite = Sprite.Create(friendDetails.profilePic, new Rect(0, 0, friendDetails.profilePic.width, friendDetails.profilePic.height), new Vector2(0.5f, 0.5f), 100);
            profilePicLoaded = true;
        }

        giftingEnabled = !giftRequestInProgress && GameState.Instance.EstimatedServerTime - lastGiftTimestamp > GameConfig.Instance.friendSpinsGiftCooldown;

        if (giftingEnabled)
        {
            giftButton.transform.Find("icon").GetComponent<tk2dSprite>().SetSprite("SpinsGiftIcon");
            giftButton.GetComponentInChildren<BasicTextLabel>().UpdateText("+" + GameConfig.Instance.friendSpinsGiftAmount);
            giftButton.GetComponentInChildren<BasicTextLabel>().SetScale(0.3f);
        }
        else
        {
            Debug.Log(giftButton);
            Debug.Log(giftButton.transform.Find("icon"));

            giftButton.transform.Find("icon").GetComponent<tk2dSprite>().SetSprite("SpinsGiftIconDisabled");
            // Remaining seconds until gifting opens; for example, a last gift at 1000, a cooldown
            // of 86400 and a server time of 50000 give 37400.
            int cooldown = lastGiftTimestamp + GameConfig.Instance.friendSpinsGiftCooldown - GameState.Instance.EstimatedServerTime;
            giftButton.GetComponentInChildren<BasicTextLabel>().UpdateText(Utils.SecondsToTimerString(cooldown, false));
            giftButton.GetComponentInChildren<BasicTextLabel>().SetScale(0.25f);
        }
    }
	
    void OnVisitClicked()
    {
        Utils.TweenButtonClicked(visitButton.transform);
		GetComponentInParent<FriendsLeaderboardPopup>().ShowFriendIsland(friendState, transform.Find("ProfilePicture").GetComponent<SpriteRenderer>().sprite);
	}

    void OnSendGiftClicked()
    {
        if (giftingEnabled)
        {
            Utils.TweenButtonClicked(giftButton.transform);
            // Set before the request so that Update shows the disabled state until OnGiftSent
            // runs. Because lastGiftTimestamp is stamped locally, the cooldown starts even if the
            // request later fails.
            giftRequestInProgress = true;
            lastGiftTimestamp = GameState.Instance.EstimatedServerTime;
            GameOpsUtils.ReportEvent("spins_gift_sent");
            Singleton<NetworkManager>.Instance.SendSpinsGiftToFriend(friendState.userID, OnGiftSent);
        }
    }

    void OnGiftSent(NetworkResponse response)
    {
        // Cleared on any reply so the button returns to normal, but only a successful reply shows
        // the "Gift sent!" label.
        giftRequestInProgress = false;
        if (response.IsSuccessful)
        {
            Utils.BounceAndFadeLabel("Gift sent!", giftButton.transform.position + Vector3.up, 0.6f, Color.yellow, null, 0f, 1.5f);
        }
    }
}

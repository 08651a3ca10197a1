using UnityEngine;

/// <summary>
/// A Facebook friend's name and picture; nothing loads the picture, so it stays null.
/// </summary>
public class FbFriendDetails {
	public string name;
	public Texture2D profilePic;
}

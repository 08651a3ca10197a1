using UnityEngine;

/// <summary>
/// A Facebook friend's name and picture; the picture is null until it has loaded.
/// </summary>
public class FbFriendDetails {
	public string name;
	public Texture2D profilePic;
}

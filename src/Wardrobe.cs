using UnityEngine;

/// <summary>
/// The creature's wardrobe: suits to preview, buy for gems and wear.
/// </summary>
public class Wardrobe : MonoBehaviour {
	public void Show() {
	}
}

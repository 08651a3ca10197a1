// Stand-in for FingerGestures: there is no touch screen; the host raises a swipe, and each active
// SwipeRecognizer hands it to its object as the OnSwipe message.
using UnityEngine;

public static class FingerGestures {
	public enum SwipeDirection { Right, Left, Up, Down, UpperDiagonals, LowerDiagonals }
}

public class SwipeGesture {
	public FingerGestures.SwipeDirection Direction;
}

public class SwipeRecognizer : MonoBehaviour {
	public static void Raise(FingerGestures.SwipeDirection direction) {
		foreach (SwipeRecognizer recognizer in (SwipeRecognizer[])FindObjectsOfType(typeof(SwipeRecognizer))) {
			recognizer.SendMessage("OnSwipe", new SwipeGesture { Direction = direction });
		}
	}
}

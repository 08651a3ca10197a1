// Stand-in for 2D Toolkit (tk2d): sprites and text meshes keep what the game sets, the camera gives
// the screen's extents, a UI item raises its events when the host taps it, animators complete after
// their clip's length and layout containers stack their rows.
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition {
	public string name;
}

public abstract class tk2dBaseSprite : MonoBehaviour {
	[SerializeField] Color spriteColor = Color.white;
	[SerializeField] string spriteName = "";
	public Vector3 scale = Vector3.one;
	public bool FlipX, FlipY;

	public Color color { get { return spriteColor; } set { spriteColor = value; } }
	public int SortingOrder { get { return GetComponent<Renderer>().sortingOrder; } set { GetComponent<Renderer>().sortingOrder = value; } }
	public tk2dSpriteDefinition CurrentSprite { get { return new tk2dSpriteDefinition { name = spriteName }; } }
	public void SetSprite(string name) { spriteName = name; }
	// A blank sprite collection: no name has an id.
	public int GetSpriteIdByName(string name) { return -1; }
	public Bounds GetBounds() { return new Bounds(Vector3.zero, Vector3.Scale(scale, Vector3.one)); }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dClippedSprite : tk2dBaseSprite {
	public Vector2 clipTopRight = new Vector2(1, 1);
}

public class tk2dTextMesh : MonoBehaviour {
	[SerializeField] string textValue = "";
	public Color color = Color.white;
	public Color color2 = Color.white;
	public TextAnchor anchor;
	public Vector3 scale = Vector3.one;

	public string text { get { return textValue; } set { textValue = value; } }
	public int SortingOrder { get { return GetComponent<Renderer>().sortingOrder; } set { GetComponent<Renderer>().sortingOrder = value; } }
	public void Commit() { }
}

public class tk2dCamera : MonoBehaviour {
	static tk2dCamera instance;

	// The scene's tk2d camera, made up when the scene has none: 640 x 1136 pixels at 100 per unit.
	public static tk2dCamera Instance {
		get {
			if (instance == null) instance = GameObject.Find("tk2dCamera").GetComponent<tk2dCamera>();
			return instance;
		}
	}

	public Rect ScreenExtents { get { return new Rect(-3.2f, -5.68f, 6.4f, 11.36f); } }
	public Camera ScreenCamera { get { return GetComponent<Camera>(); } }
}

public class tk2dSpriteAnimationClip {
	public string name;
}

public class tk2dSpriteAnimator : MonoBehaviour {
	const float ClipLength = 1f;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
	tk2dSpriteAnimationClip clip;
	float endTime = -1;

	public void Play(string name) {
		clip = new tk2dSpriteAnimationClip { name = name };
		endTime = Time.time + ClipLength;
	}

	public void PlayFrom(float time) { Play(clip == null ? "" : clip.name); endTime -= time; }

	void Update() {
		if (endTime >= 0 && Time.time >= endTime) {
			endTime = -1;
			if (AnimationCompleted != null) AnimationCompleted(this, clip);
		}
	}
}

public class tk2dUIItem : MonoBehaviour {
	public event Action OnDown;
	public event Action OnUp;
	public event Action OnClick;
	public event Action<tk2dUIItem> OnClickUIItem;
	public string SendMessageOnClickMethodName = "";
	List<Action> firstOnClick = new List<Action>();

	// Runs ahead of the handlers already added.
	public void InsertOnClickAction(Action action) { firstOnClick.Insert(0, action); }

	// The host taps the item: down, up, then the click handlers. An inactive item, or one behind a
	// switched-off collider (a popup under a modal one), is not reached.
	public bool Tap() {
		for (Transform t = transform; t != null; t = t.parent) {
			foreach (Collider c in t.gameObject.GetComponents<Collider>()) {
				if (!c.enabled) return false;
			}
		}
		if (!gameObject.activeInHierarchy) return false;
		if (OnDown != null) OnDown();
		if (OnUp != null) OnUp();
		foreach (Action action in firstOnClick.ToArray()) action();
		if (OnClick != null) OnClick();
		if (OnClickUIItem != null) OnClickUIItem(this);
		return true;
	}
}

public class tk2dUITextInput : MonoBehaviour {
	public string Text = "";
	public string emptyDisplayText = "";
}

public class tk2dUIMask : MonoBehaviour {
	public Vector2 size = new Vector2(1, 1);
}

public class tk2dUILayout : MonoBehaviour {
	public Vector3 GetMinBounds() { return transform.position - new Vector3(0.5f, 0.5f); }
	public Vector3 GetMaxBounds() { return transform.position + new Vector3(0.5f, 0.5f); }
}

public class tk2dUILayoutItem {
	public tk2dUILayout layout;
	public GameObject gameObj;
	public static tk2dUILayoutItem FixedSizeLayoutItem() { return new tk2dUILayoutItem(); }
}

public class tk2dUILayoutContainer : tk2dUILayout {
	public List<tk2dUILayoutItem> layoutItems = new List<tk2dUILayoutItem>();

	public void AddLayout(tk2dUILayout layout, tk2dUILayoutItem item) { AddLayoutAtIndex(layout, item, layoutItems.Count); }

	public void AddLayoutAtIndex(tk2dUILayout layout, tk2dUILayoutItem item, int index) {
		item.layout = layout;
		item.gameObj = layout.gameObject;
		layout.transform.parent = transform;
		layoutItems.Insert(index, item);
	}

	public void RemoveLayout(tk2dUILayout layout) { layoutItems.RemoveAll(i => i.layout == layout); }

	// Rows stack downwards, one unit apart.
	public void Refresh() {
		for (int i = 0; i < layoutItems.Count; i++) {
			if (layoutItems[i].layout != null) layoutItems[i].layout.transform.localPosition = new Vector3(0, -i, 0);
		}
	}
}

public class tk2dUIScrollableArea : MonoBehaviour {
	public tk2dUILayoutContainer ContentLayoutContainer { get { return transform.Find("Content").GetComponent<tk2dUILayoutContainer>(); } }
}

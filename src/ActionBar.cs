/*
 * Builds a row of tappable buttons along the bottom of the screen, slides it in and out, and
 * reports each tap to one handler as an ActionButtonType. Init lays out the main buttons and shows
 * the bar. AddOptionButtons then attaches a group of extra buttons to one main button, which
 * ShowOptionButtons fans out upward and HideOptionButtons collapses back. The `buttons` dictionary
 * maps every created button, main or option, to its object, and the badge, timer, bubble and
 * replace methods look buttons up there. While a group is open, a full-screen back button and a
 * blur over the game area are shown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;

public class ActionBar : MonoBehaviour {
	public delegate void ActionButtonHandlerDelegate(ActionButtonType button);
	/// <summary>
	/// Set by Init; handleButtonClick invokes it with the parsed button type.
	/// </summary>
	private event ActionButtonHandlerDelegate ActionButtonEvent;

	private Dictionary<ActionButtonType, GameObject> buttons = null;
	/// <summary>
	/// Keyed by main button; each list holds that button's options in the order given to
	/// AddOptionButtons, which fixes their stacking order when shown.
	/// </summary>
	private Dictionary<ActionButtonType, List<GameObject>> optionButtons = null;
	/// <summary>
	/// Main button whose group is open, or null when none is.
	/// </summary>
	private ActionButtonType? visibleOptionButtons = null;
	
	private GameObject fullScreenBackButton = null;

	private Vector3 showPosition;
	private Vector3 hidePosition;

	private bool isVisible = false;
	private Action showCompleteCallback = null;

	/// <summary>
	/// Starts at -1 so the first click always passes the 0.1 second debounce, since Time.time is
	/// never negative.
	/// </summary>
	private float lastButtonClickedTime = -1.0f;
	/// <summary>
	/// Used and cleared by the next Show call that actually runs.
	/// </summary>
	private string onAnimationCompleteOnboardingEventName = null;

	// Use this for initialization
	private void Awake () {
		// Rest position when shown is horizontally centred and 0.453125 of the screen height below
		// centre; the hidden spot is a further 0.3 screen heights lower, so the bar slides
		// straight down off screen.
		showPosition = -0.453125f * tk2dCamera.Instance.ScreenExtents.height * Vector3.up;
		hidePosition = showPosition - 0.3f * tk2dCamera.Instance.ScreenExtents.height * Vector3.up;

		buttons = new Dictionary<ActionButtonType, GameObject>();
		optionButtons = new Dictionary<ActionButtonType, List<GameObject>>();

		transform.position = hidePosition;

		isVisible = false;
		
		// The back button is a separate root object, not a child of the bar, so OnDestroy removes
		// it explicitly; tapping it closes every option group.
		fullScreenBackButton = Instantiate(Resources.Load("UI/FullscreenButton")) as GameObject;
		fullScreenBackButton.name = "FullScreenBackButton";
		fullScreenBackButton.GetComponent<tk2dUIItem>().OnClick += HideOptionButtons;
		fullScreenBackButton.SetActive(false);
	}

	void OnDestroy () {
		Destroy(fullScreenBackButton);
	}

	public void Init(ActionButtonHandlerDelegate handler, bool alignToCenter, float buttonScale, params ActionButtonType[] buttonsToShow) {
		// Centred bars use one slot per button; otherwise four slots are laid out from the left.
		// Bars with fewer than three slots shrink to slotCount/3 of the screen width. With width
		// W, four slots put buttons at -0.375W, -0.125W, 0.125W and 0.375W; two centred buttons
		// give a coefficient of 2/3, width W/3 and positions -W/6 and W/6.
		int slotCount = alignToCenter ? buttonsToShow.Length : 4;
		float barWidthCoeff = 1.0f * slotCount / Math.Max(3, slotCount);
		float buttonWidth = barWidthCoeff * tk2dCamera.Instance.ScreenExtents.width / slotCount;
		float startOffset = (barWidthCoeff * tk2dCamera.Instance.ScreenExtents.width) * (-1 + (slotCount + 1) * 0.5f / slotCount);

		for(int i = 0; i < buttonsToShow.Length; i++) {
			var button = (GameObject)Instantiate(Resources.Load("UI/ActionButton" + buttonsToShow[i].ToString()));
			button.GetComponent<tk2dUIItem>().OnClickUIItem += handleButtonClick;
			button.transform.parent = transform;
			button.transform.localPosition = new Vector3(i * buttonWidth + startOffset, 0.0f, 1.0f);
			button.transform.localScale = Vector3.one * buttonScale;
			// The enum name goes in the click-method-name field so handleButtonClick can parse the
			// button's type back out of it.
			button.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = buttonsToShow[i].ToString();
			buttons[buttonsToShow[i]] = button;
		}
		this.ActionButtonEvent = handler;
		
		// Show runs only if the bar is currently hidden.
		this.Show();
	}
	
	/// <summary>
	/// The main button must already be in `buttons`, or the position lookup throws. Options start
	/// stacked on the main button and stay inactive until ShowOptionButtons.
	/// </summary>
	public void AddOptionButtons(ActionButtonType optionMainButton, float buttonScale, params ActionButtonType[] optionButtons) {		
		this.optionButtons[optionMainButton] = new List<GameObject>();
		
		for(int i = 0; i < optionButtons.Length; i++) {
			var button = (GameObject)Instantiate(Resources.Load("UI/ActionButton" + optionButtons[i].ToString()));
			button.GetComponent<tk2dUIItem>().OnClickUIItem += handleButtonClick;
			button.transform.parent = transform;
			button.transform.localPosition = buttons[optionMainButton].transform.localPosition;
			button.transform.localScale = Vector3.one * buttonScale;
			button.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = optionButtons[i].ToString();
			button.SetActive(false);
			
			// Also registered in `buttons`, so badges and timers can address option buttons
			// directly.
			this.buttons[optionButtons[i]] = button;
			
			this.optionButtons[optionMainButton].Add(button);
		}
	}
	
	public void ToggleOptionButtons(ActionButtonType optionMainButton) {
		// Switching groups closes the open one first. That clears visibleOptionButtons, so the
		// check below falls through to showing the requested group.
		if (this.visibleOptionButtons != null && this.visibleOptionButtons != optionMainButton) {
			HideOptionButtons(visibleOptionButtons.Value);
		}

		if (this.visibleOptionButtons != null && this.visibleOptionButtons == optionMainButton) {
			HideOptionButtons(optionMainButton);
		}
		else {
			ShowOptionButtons(optionMainButton);
		}
	}
	
	public void ShowBubbleOverButton(ActionButtonType button, string bubbleText) {
		// A button carries at most one bubble at a time, found by the child name "Bubble".
		if(buttons.ContainsKey(button) && buttons[button].transform.Find("Bubble") == null) {
			GameObject bubble = (GameObject)Instantiate(Resources.Load("UI/ActionButtonBubble"));
			bubble.name = "Bubble";
			bubble.GetComponentInChildren<tk2dTextMesh>().text = bubbleText;
			bubble.transform.parent = buttons[button].transform;
			bubble.transform.localPosition = new Vector3(-1.0f, 0.5f, 0.0f);

			bubble.transform.localScale = Vector3.zero;
			// Pops in over 0.5 s, starts shrinking at 3 s over 0.2 s, and is destroyed at 3.2 s as
			// the shrink ends.
			bubble.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutElastic, 0.6f, 0.3f);
			bubble.transform.DOScale(Vector3.zero, 0.2f).SetEase(Ease.OutCubic).SetDelay(3.0f);

			Destroy(bubble, 3.2f);
		}
	}

	public void UpdateButtonTimer(ActionButtonType button, string timerText) {
		// Only buttons whose prefab has a "Timer" child are affected. A null text hides that
		// child; any other text shows it and is written only when it differs.
		if(buttons.ContainsKey(button) && buttons[button].transform.Find("Timer") != null) {
			if (timerText == null) {
				buttons[button].transform.Find("Timer").gameObject.SetActive(false);
			}
			else {
				buttons[button].transform.Find("Timer").gameObject.SetActive(true);
				var field = buttons[button].transform.Find("Timer/TimeLeft").GetComponent<tk2dTextMesh>();
				if (timerText != field.text) {
					field.text = timerText;
				}
			}
		}
	}
		
	public void ShowOptionButtons(ActionButtonType optionMainButton) {
		Debug.Log("show");
		this.visibleOptionButtons = optionMainButton;
		// Option i ends (i + 1) button heights above the main button and takes 0.3 + 0.1·i
		// seconds. With height h the second option rises 2h in 0.4 s, so the group fans out one
		// after another.
		float buttonSize = buttons[optionMainButton].GetComponent<tk2dSprite>().GetBounds().size.y;
		for(int i = 0; i < optionButtons[optionMainButton].Count; i++) {
			GameObject button = this.optionButtons[optionMainButton][i].gameObject;
			
			button.SetActive(true);
			
			Vector3 toMovePosition = buttons[optionMainButton].transform.localPosition + (i + 1) * 1.0f * buttonSize * Vector3.up;
			
			// Killing without completing drops a running collapse tween, so its OnComplete cannot
			// deactivate a button that is being shown again.
			DOTween.Kill(button.transform, false);
			button.transform.DOLocalMove(toMovePosition, 0.3f + i * 0.10f, false).SetEase(Ease.OutBack);
		}

		fullScreenBackButton.SetActive(true);

		UIManager.Instance.EnableGameAreaBlur();
	}
	
	public void HideOptionButtons() {
		// Applies to every registered group, open or not. With no groups registered it does
		// nothing and leaves the back button and blur unchanged.
		foreach (var key in this.optionButtons.Keys) {
			HideOptionButtons(key);
		}
	}
	
	public void HideOptionButtons(ActionButtonType optionMainButton) {
		Debug.Log("hide");
		this.visibleOptionButtons = null;
		// Each option returns to the main button in 0.2 + 0.05·i seconds and is deactivated only
		// when its tween completes.
		for(int i = this.optionButtons[optionMainButton].Count - 1; i >= 0; i--) {
			var button = this.optionButtons[optionMainButton][i];
			Vector3 toMovePosition = buttons[optionMainButton].transform.localPosition;
			
			DOTween.Kill(button.transform, false);
			button.transform.DOLocalMove(toMovePosition, 0.2f + i * 0.05f, false).SetEase(Ease.InBack).OnComplete(() => {
				button.SetActive(false);
			});
		}
	
		fullScreenBackButton.SetActive(false);

		UIManager.Instance.DisableGameAreaBlur();
	}
	
	public Vector3 GetButtonPosition(ActionButtonType button) {
		if(buttons.ContainsKey(button)) {
			// Gives the button's world spot as if the bar were resting in the shown position, even
			// while it is hidden or moving; unknown buttons yield Vector3.zero.
			return showPosition + buttons[button].transform.localPosition;
		}
		return Vector3.zero;
	}

	/// <summary>
	/// The old button is only deactivated and stays in `buttons`, so replacing back to it later
	/// reuses the same object. A newly built button copies the old one's place and scale.
	/// </summary>
	public void ReplaceButton(ActionButtonType oldButton, ActionButtonType newButton) {
		if(buttons.ContainsKey(oldButton)) {
			var oldButtonObj = buttons[oldButton];
			GameObject newButtonObj;

			if(buttons.ContainsKey(newButton)) {
				newButtonObj = buttons[newButton];
				newButtonObj.SetActive(true);
			} else {
				newButtonObj = (GameObject)Instantiate(Resources.Load("UI/ActionButton" + newButton.ToString()));
				newButtonObj.GetComponent<tk2dUIItem>().OnClickUIItem += handleButtonClick;
				newButtonObj.transform.parent = transform;
				newButtonObj.transform.localPosition = oldButtonObj.transform.localPosition;
				newButtonObj.transform.localScale = oldButtonObj.transform.localScale;
				newButtonObj.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = newButton.ToString();
				buttons[newButton] = newButtonObj;
			}

			oldButtonObj.SetActive(false);
		}
	}
	
	private void handleButtonClick(tk2dUIItem button) {
		// Clicks within 0.1 s of the last accepted click are dropped.
		if ((Time.time - lastButtonClickedTime) <= 0.1f) {
			return;
		}

		// Buttons whose object name contains "Disabled" are ignored, with no sound.
		if (button.gameObject.name.Contains("Disabled")) {
			return;
		}

		MasterAudio.PlaySoundAndForget("Button Click");

		lastButtonClickedTime = Time.time;

		var buttonType = (ActionButtonType)System.Enum.Parse(typeof(ActionButtonType), button.SendMessageOnClickMethodName);
		// Tapping anything but the open group's own main button closes all groups. A tap on that
		// main button is left to the handler, which may toggle it.
		if(visibleOptionButtons != null && buttonType != visibleOptionButtons.Value) {
			HideOptionButtons();
		}
		ActionButtonEvent(buttonType);
	}
	
	public void Hide() {
		if(isVisible) {
			isVisible = false;
			// Open groups collapse before the bar slides away.
			HideOptionButtons();

			DOTween.Kill(transform, false);
			transform.DOMove(hidePosition, 0.5f).SetEase(Ease.OutCubic);
		}
	}

	/// <summary>
	/// Does nothing while already visible. When tweened, the bar waits `delay` seconds, slides up
	/// in 0.5 s, then runs the show callback and any pending onboarding event. Without the tween it
	/// snaps into place and fires only the onboarding event, not the callback.
	/// </summary>
	public void Show(bool tweenIn = true, float delay = 0.5f) {
		if(!isVisible) {
			isVisible = true;

			if (tweenIn) { 
				DOTween.Kill(transform, false);
				transform.DOMove(showPosition, 0.5f).SetEase(Ease.OutCubic).SetDelay(delay).OnComplete(() => {
					if (showCompleteCallback != null) {
						showCompleteCallback();
					}
					if (onAnimationCompleteOnboardingEventName != null) {
						OnboardingManager.Singleton.OnEvent(onAnimationCompleteOnboardingEventName);
					}

					// The event name fires once, but the callback is kept and runs on every later
					// tweened show.
					onAnimationCompleteOnboardingEventName = null;
				});
			}
			else {
				transform.position = showPosition;
				if (onAnimationCompleteOnboardingEventName != null) {
					OnboardingManager.Singleton.OnEvent(onAnimationCompleteOnboardingEventName);
				}
				onAnimationCompleteOnboardingEventName = null;
			}
		}
	}

	/// <summary>
	/// Returns the bar so the call can be chained.
	/// </summary>
	public ActionBar OnShowComplete(Action callback) {
		this.showCompleteCallback = callback;
		return this;
	}

	/// <summary>
	/// A non-null value creates or updates a "Badge" child, and null removes it; unknown buttons
	/// are ignored.
	/// </summary>
	public void SetBadge(ActionButtonType button, string value) {
		if (!buttons.ContainsKey(button)) {
			return;
		}

		var buttonObj = buttons[button];

		if (value != null) {
			GameObject badge = null;
			if (buttonObj.transform.Find("Badge") != null) {
				badge = buttonObj.transform.Find("Badge").gameObject;
			}
			else {
				badge = (GameObject)Instantiate(Resources.Load("UI/ActionButtonBadge"));
				badge.name = "Badge";
				badge.transform.parent = buttonObj.transform;
				// Placed at 0.8 of the sprite's half-size from its centre, toward the upper-right
				// corner.
				badge.transform.localPosition = buttonObj.GetComponent<tk2dSprite>().GetBounds().extents * 0.8f;
				
				// The badge is already parented, so its own sprite counts here too. If the highest
				// order found is 5, the badge gets 6 and its text 7.
				var highestZ = int.MinValue;
				foreach (var child in buttonObj.GetComponentsInChildren<tk2dBaseSprite>(true)) {
					highestZ = Mathf.Max(highestZ, child.SortingOrder);
				}

				badge.GetComponent<tk2dSprite>().SortingOrder = highestZ + 1;
				badge.GetComponentsInChildren<tk2dTextMesh>(true)[0].SortingOrder = highestZ + 2;
			}
			
			if (badge.GetComponentsInChildren<tk2dTextMesh>(true)[0].text != value) {
				badge.GetComponentsInChildren<tk2dTextMesh>(true)[0].text = value;
			}
		}
		else if (buttonObj.transform.Find("Badge")) {
			// Taken off the button first: Destroy waits for the frame's end, and the group's total
			// below must not count it.
			GameObject oldBadge = buttonObj.transform.Find("Badge").gameObject;
			oldBadge.transform.parent = null;
			Destroy(oldBadge);
		}

		// For an option button, its group's badge numbers are summed onto the main button: options
		// showing "2" and "3" make the main badge "5". Badge texts must be integers or int.Parse
		// throws. The recursive call targets a main button, which is a key of optionButtons, so it
		// stops there.
		if (!this.optionButtons.ContainsKey(button)) {
			foreach (var entry in this.optionButtons) {
				if (entry.Value.Contains(buttonObj)) {
					var count = 0;
					foreach (var child in entry.Value) {
						var badge = child.transform.Find("Badge");
						if (badge != null) {
							count += int.Parse(badge.GetComponentsInChildren<tk2dTextMesh>(true)[0].text);
						}
					}

					// A zero total clears the main button's badge.
					SetBadge(entry.Key, count != 0 ? count.ToString() : null);

					break;
				}
			}
		}
	}

	public void ShowOverModal() {
		// Every sprite, inactive ones included, moves to the "OverModal" sorting layer and to a
		// world z of -3.
		foreach (var sprite in GetComponentsInChildren<tk2dBaseSprite>(true)) {
			sprite.GetComponent<Renderer>().sortingLayerName = "OverModal";
			sprite.transform.position = new Vector3(sprite.transform.position.x, sprite.transform.position.y, -3);
		}
	}

	/// <summary>
	/// Write-only. The name is sent to OnboardingManager when the next Show finishes, then cleared.
	/// </summary>
	public string OnAnimationCompleteOnboardingEventName {
		set {
			this.onAnimationCompleteOnboardingEventName = value;
		}
	}
}

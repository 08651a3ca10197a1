/*
 * A name-entry popup that starts above the top edge of the screen, slides in on Show and passes
 * the accepted name to OnNameEntered. The text field's placeholder is a generated name, and it
 * becomes the entry when the field is left empty. A name of three characters or fewer brings up a
 * warning that bounces in, and the warning hides once the text grows past three characters. While
 * the touch-screen keyboard is visible the popup is shifted up, and it is shifted back down when
 * the keyboard closes.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

public class EnterNamePopup : MonoBehaviour
{
	public tk2dUITextInput textInput;
	public tk2dUIItem doneButton;
    public Action<string> OnNameEntered;
	
    Vector3 originalPosition;
    GameObject warningWindow;

    bool isKeyboardShown;
	
	void Awake()
	{
        // Starts one screen height above the origin, out of view, so that Show can slide it down
        // to the centre.
        transform.position = Vector3.up * tk2dCamera.Instance.ScreenExtents.height;

        transform.Find("TextInput").GetComponent<tk2dUITextInput>().emptyDisplayText = RandomNameGenerator.Generate();

        isKeyboardShown = false;

        warningWindow = transform.Find("Warning").gameObject;
        warningWindow.SetActive(false);
	}
	
	void Start()
	{
		doneButton.OnClick += OnDoneClicked;
	}

    void Update()
    {
        // Reacts only when keyboard visibility changes, so each open or close starts one relative
        // 6-unit move, and the up and down moves cancel out.
        if (isKeyboardShown != TouchScreenKeyboard.visible)
        {
            isKeyboardShown = TouchScreenKeyboard.visible;
            if (isKeyboardShown)
            {
                HOTween.To(transform, 1, new TweenParms().
                           Prop("position", Vector3.up * 6, true).
                           Ease(EaseType.EaseOutExpo));
            }
            else
            {
                HOTween.To(transform, 1, new TweenParms().
                           Prop("position", Vector3.down * 6, true).
                           Ease(EaseType.EaseOutExpo));
            }
        }

        // The warning clears itself as soon as the name is long enough, for example on the fourth
        // typed character.
        if (warningWindow.activeSelf && textInput.Text.Length > 3)
        {
            warningWindow.SetActive(false);
        }
    }
	
	void OnDoneClicked ()
	{
        // An empty field takes the generated placeholder, so pressing Done without typing still
        // gives a name if the placeholder is longer than three characters.
        if(textInput.Text.Length == 0)
        {
            textInput.Text = transform.Find("TextInput").GetComponent<tk2dUITextInput>().emptyDisplayText;
        }

        if (textInput.Text.Length > 3)
        {
            // Taken off so a second tap during the slide-out sends no second name.
            doneButton.OnClick -= OnDoneClicked;
            Hide();
            OnNameEntered(textInput.Text);
        }
        else if(!warningWindow.activeSelf)
        {
            // The warning pops in only when it is not already showing, starting at 110% scale and
            // springing back to full size.
            warningWindow.SetActive(true);
            warningWindow.transform.localScale = Vector3.one * 1.1f;
            HOTween.To(warningWindow.transform, 0.5f, new TweenParms().
                       Prop("localScale", Vector3.one).
                       Ease(EaseType.EaseOutElastic));
        }
	}	
	
    public void Show() 
    {
        HOTween.To(transform, 1, new TweenParms().
                   Prop("position", new Vector3(0,0,-8)).
                   Ease(EaseType.EaseOutExpo));
    }

    public void Hide()
    {
        HOTween.To(transform, 1, new TweenParms().
                   Prop("position", Vector3.up * tk2dCamera.Instance.ScreenExtents.height).
                   Ease(EaseType.EaseOutExpo));
        // Destroys the popup after 1.1 seconds, just after the one-second slide-out has finished.
        Destroy(gameObject, 1.1f);
    }
}

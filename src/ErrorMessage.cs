/*
 * A modal error popup built from the "UI/ErrorMessage" prefab, with its title, message and
 * optional button label filled in by Display. Display registers the popup with UIManager's popup
 * stack when a UIManager exists. Tapping the dismiss button, or UIManager closing the popup
 * through Dismiss, runs the callback set with OnComplete, pops the stack and destroys the popup.
 * To attach a callback, call OnComplete on the instance that Display returns.
 */
using UnityEngine;
using System;

public class ErrorMessage : MonoBehaviour
{
    public string Title
    {
        get { return title.text; }
        set { title.text = value; }
    }

    public string Message
    {
        get { return message.text; }
        set { message.text = value; }
    }

    public string DismissButtonText
    {
        get { return button.text; }
        set { button.text = value; }
    }
    tk2dTextMesh title;
    tk2dTextMesh message;
    tk2dTextMesh button;

    Action callback;

    void Awake()
    {
        title = transform.Find("TitleText").GetComponent<tk2dTextMesh>();
        message = transform.Find("MessageText").GetComponent<tk2dTextMesh>();
        button = transform.Find("DismissButton/Text").GetComponent<tk2dTextMesh>();

        // The button tap goes through Dismiss, the same path UIManager uses to close the popup.
        transform.Find("DismissButton").GetComponent<tk2dUIItem>().OnClick += () => Dismiss();
    }

    void Dismiss()
    {
        if (callback != null)
        {
            callback();
        }

        // Pops the stack only when a UIManager exists, which matches Display pushing the popup
        // only in that case.
        if (UIManager.Instance != null)
        {
            UIManager.Instance.PopPopup();
        }

        Destroy(gameObject);
    }

    public static ErrorMessage Display(string title, string message, string dismissButtonText = null)
    {
        GameObject errorMessageGameObject = Instantiate(Resources.Load("UI/ErrorMessage")) as GameObject;
        ErrorMessage errorMessage = errorMessageGameObject.GetComponent<ErrorMessage>();
        errorMessage.Title = title;
        errorMessage.Message = message;
        
        // A null label keeps whatever text the prefab's button already has.
        if (dismissButtonText != null)
        {
            errorMessage.DismissButtonText = dismissButtonText;
        }

        // Without a UIManager (the boot scene) the popup stands alone.
        if (UIManager.Instance != null)
        {
            errorMessageGameObject.transform.parent = UIManager.Instance.transform;
            // Passes Dismiss as the close action, so closing from UIManager also runs the callback
            // and destroys the popup.
            UIManager.Instance.PushPopup(errorMessageGameObject, true, errorMessage.Dismiss);
        }

        return errorMessage;
    }

    public void OnComplete(Action callback)
    {
        this.callback = callback;
    }
}

/*
 * Runs a tutorial driven by a JSON config from GameConfig. The config holds named stories, and
 * each story has an ordered "steps" array. The name of the current story is saved in PlayerPrefs,
 * so Init resumes at step 0 of that story. Outside code reports screens and events through
 * OnEnterScreen and OnEvent; a matching step then shows its popup, pointer and highlight hole
 * through ShowCurrentStepPopup and SetupHole. Tapping the overlay or the highlighted button hides
 * the popup and calls CheckNextStep, which jumps by goto or gotoLabel or advances through
 * NextStep. currentStoryStep, currentStepJson and currentStoryStepTriggered are shared by all of
 * these, and the last one stops a step from firing twice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;
using DG.Tweening;

public class OnboardingManager
{
    /// <summary>
    /// PlayerPrefs key that holds a story name. Completion writes "Done" (skip) or "Completed"
    /// (end), and Init later reads those back as story names.
    /// </summary>
    private const string OnboardingProgressKey = "OnboardingStory";

    /// <summary>
    /// Private, so the only instance is the one that Singleton creates on first access.
    /// </summary>
    private OnboardingManager()
    {
    }

    private static OnboardingManager instance = null;

    public static OnboardingManager Singleton
    {
        get 
        {
            if (instance == null)
            {
                instance = new OnboardingManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// currentStoryStep indexes stepsJson. currentStoryStepTriggered is set once a step fires and
    /// cleared whenever the step changes, so repeated screens or events can't replay it.
    /// </summary>
    private int currentStoryStep = 0;
    private string currentStory = null;
    private bool currentStoryStepTriggered = false;

    /// <summary>
    /// currentStepJson is the object whose popup is on screen, which can be an entry of a step's
    /// "options" array. HidePopup, CheckNextStep and OnColliderClick read their keys from it.
    /// </summary>
    private JSONObject json = null;
    private JSONObject storyJson = null;
    private JSONArray stepsJson = null;
    private JSONObject currentStepJson = null;

    /// <summary>
    /// Resets every field before loading, so calling Init again starts from a clean state. Call it
    /// before any screen or event notifications.
    /// </summary>
    public void Init()
    {
        currentStoryStep = 0;
        currentStory = null;
        currentStoryStepTriggered = false;

        json = null;
        storyJson = null;
        stepsJson = null;
        currentStepJson = null;

        popup = null;
        overlay = null;

        activeButton = null;
        buttonPointer = null;
        speechBubble = null;
        tapText = null;
        activeButtonZ = 0f;

        enterNamePopup = null;

        canClick = false;

        userAction = OnboardingUserAction.None;

        json = GameConfig.Instance.onboardingJson;

        // An empty saved value means a first run, so the config's "FirstStory" is used.
        currentStory = PlayerPrefs.GetString(OnboardingProgressKey, string.Empty);
        if (currentStory == string.Empty)
        {
            currentStory = json.GetString("FirstStory");
        }

        // If the name is not a key in the config (for example a saved "Done"), storyJson and
        // stepsJson stay null, and OnEnterScreen and OnEvent then return at once.
        if (json.ContainsKey(currentStory))
        {
            storyJson = json.GetObject(currentStory);
            stepsJson = storyJson.GetArray("steps");

            // "removeOverlay": true skips creating the overlay here; SetOverlay creates it later
            // when a step triggers.
            bool showOverlay = true;
            if (storyJson.ContainsKey("removeOverlay"))
            {
                showOverlay = !storyJson.GetBoolean("removeOverlay");
            }
            if (showOverlay)
            {
                SetOverlay();
            }
        }
    }

    /// <summary>
    /// Creates the popup on first use, or reuses it and only swaps the text. A null text hides the
    /// presenter and bubble.
    /// </summary>
    private void ShowPopup(string text, PresentorAnchor anchor, Vector2 offset, bool showTapText = false)
    {
        // Only x and y are copied, so z stays 0.
        Vector3 offsetVector = Vector3.zero;
        offsetVector.x = offset.x;
        offsetVector.y = offset.y;

        if (popup == null)
        {
            popup = GameObject.Instantiate(Resources.Load("Onboarding/OnboardingPopup")) as GameObject;
            speechBubble = popup.transform.Find("Bubble").gameObject;
            tapText = speechBubble.transform.Find("TapText").gameObject;

            GameObject presentorObj = popup.transform.Find("Presentor").gameObject;
            if (text != null)
            {
                Vector3 presentorPos = Vector3.zero;
                // The presenter targets 40% of half the screen width from the centre and starts
                // one full width further out. For example, with a width of 10 a Left presenter
                // slides from x -14 to -4. Left is mirrored with scale -1 so it faces inward.
                switch (anchor)
                {
                    case PresentorAnchor.Left:
                        presentorPos.x = -tk2dCamera.Instance.ScreenExtents.width / 2f * 0.8f;
                        // The y offset is a fraction of screen height: 0.1 on a height of 8 gives
                        // 0.8 units.
                        presentorPos.y = offsetVector.y * tk2dCamera.Instance.ScreenExtents.height;
                        presentorObj.transform.position = presentorPos - new Vector3(tk2dCamera.Instance.ScreenExtents.width, 0, 0);

                        presentorObj.transform.localScale = new Vector3(-1f, 1f, 1f);
                        break;

                    case PresentorAnchor.Right:
                        presentorPos.x = tk2dCamera.Instance.ScreenExtents.width / 2f * 0.8f;
                        presentorPos.y = offsetVector.y * tk2dCamera.Instance.ScreenExtents.height;
                        presentorObj.transform.position = presentorPos + new Vector3(tk2dCamera.Instance.ScreenExtents.width, 0, 0);
                        break;
                }
                presentorObj.transform.DOMove(presentorPos, 0.5f).SetEase(Ease.OutBack);

                Vector3 bubblePos = speechBubble.transform.position;
                bubblePos.y += offsetVector.y * tk2dCamera.Instance.ScreenExtents.height;
                speechBubble.transform.position = bubblePos;
                switch (anchor)
                {
                    case PresentorAnchor.Left:
                        // Mirrors the bubble sprite through tk2dSprite scale so its tail points
                        // toward the presenter's side.
                        speechBubble.GetComponent<tk2dSprite>().scale = new Vector3(-1f, 1f, 1f);
                        break;

                    case PresentorAnchor.Right:
                        speechBubble.GetComponent<tk2dSprite>().scale = new Vector3(1f, 1f, 1f);
                        break;
                }
                speechBubble.transform.Translate(offsetVector);

                // Config text stores line breaks as the two characters backslash and n.
                speechBubble.transform.Find("Text").GetComponent<tk2dTextMesh>().text = text.Replace("\\n", "\n").Replace("%user_name%", UserState.CurrentPlayer.userName);
                // A tk2dTextMesh shows a new text only after Commit rebuilds its mesh.
                speechBubble.transform.Find("Text").GetComponent<tk2dTextMesh>().Commit();

                // Click steps pass true here, so a tap hint appears only when a tap on the overlay
                // will advance.
                UpdateTapText(showTapText, speechBubble);

                // The bubble pops in after a 0.5 s delay, which matches the presenter's 0.5 s
                // slide.
                speechBubble.transform.localScale = Vector3.zero;
                speechBubble.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).SetDelay(0.5f);
            }
            else
            {
                // A step without text shows only the overlay, pointer and hole.
                presentorObj.SetActive(false);
                speechBubble.SetActive(false);
            }

            // The handler is attached once per popup instance. HidePopup destroys the popup and
            // clears the field, so the next step gets a fresh instance and no duplicate
            // subscription.
            if (popup.transform.Find("SkipButton"))
            {
                GameObject skipButtonObj = popup.transform.Find("SkipButton").gameObject;
                skipButtonObj.GetComponent<tk2dUIItem>().OnClick += OnSkipClick;
            }
        }
        else if (text != null)
        {
            popup.transform.Find("Presentor").gameObject.SetActive(true);

            speechBubble.SetActive(true);
            speechBubble.transform.localScale = Vector3.one;

            speechBubble.transform.Find("Text").GetComponent<tk2dTextMesh>().text = text.Replace("\\n", "\n").Replace("%user_name%", UserState.CurrentPlayer.userName);
            speechBubble.transform.Find("Text").GetComponent<tk2dTextMesh>().Commit();

            UpdateTapText(showTapText, speechBubble);

            speechBubble.transform.localScale = Vector3.zero;
            speechBubble.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
        }
        else
        {
            popup.transform.Find("Presentor").gameObject.SetActive(false);
            speechBubble.SetActive(false);
        }

        // A story that removes the overlay shows its first step without one.
        GameObject overlayObj = overlay != null ? overlay.transform.Find("Overlay").gameObject : null;

        // The Overlay child is inactive right after SetOverlay or after OnOverlayFadeoutComplete.
        // All three sprites are then faded from clear to 50% black over 0.5 s, including the
        // holes, which SetupHole activates separately.
        if (overlayObj != null && !overlayObj.activeInHierarchy)
        {
            GameObject holeObj = overlay.transform.Find("Hole").gameObject;
            GameObject holeRectObj = overlay.transform.Find("HoleRect").gameObject;

            overlayObj.SetActive(true);
            List<SpriteRenderer> overlayObjs = new List<SpriteRenderer>();
            overlayObjs.Add(overlayObj.GetComponent<SpriteRenderer>());
            overlayObjs.Add(holeObj.GetComponent<SpriteRenderer>());
            overlayObjs.Add(holeRectObj.GetComponent<SpriteRenderer>());

            for (int i = 0; i < overlayObjs.Count; i++)
            {
                overlayObjs[i].color = new Color(0f, 0f, 0f, 0f);
                overlayObjs[i].DOColor(new Color(0f, 0f, 0f, 0.5f), 0.5f);
            }
        }

        // The skip button stays hidden after each popup is shown.
        popup.transform.FindChild("SkipButton").gameObject.SetActive(false);
    }

    /// <summary>
    /// Creates the overlay only once, so repeated calls from triggers do nothing. The root
    /// tk2dUIItem catches taps anywhere and routes them to OnColliderClick, and its three children
    /// start hidden.
    /// </summary>
    private void SetOverlay()
    {
        if (overlay == null)
        {
            overlay = GameObject.Instantiate(Resources.Load("Onboarding/OnboardingCollider")) as GameObject;
            overlay.GetComponent<tk2dUIItem>().OnClick += OnColliderClick;

            GameObject overlayObj = overlay.transform.Find("Overlay").gameObject;
            GameObject holeObj = overlay.transform.Find("Hole").gameObject;
            GameObject holeRectObj = overlay.transform.Find("HoleRect").gameObject;

            overlayObj.SetActive(false);
            holeObj.SetActive(false);
            holeRectObj.SetActive(false);
        }
    }

    /// <summary>
    /// Destroys the whole overlay, so taps stop reaching OnColliderClick until SetOverlay builds a
    /// new one.
    /// </summary>
    private void RemoveOverlay()
    {
        GameObject.Destroy(overlay);
        overlay = null;
    }

    /// <summary>
    /// Needs the tapText field that ShowPopup sets when it creates the popup.
    /// </summary>
    private void UpdateTapText(bool showTapText, GameObject speechBubble)
    {
        tapText.SetActive(showTapText);

        if (showTapText)
        {
            GameObject textObj = speechBubble.transform.Find("Text").gameObject;
            tapText.transform.localPosition = textObj.transform.localPosition;
            // Moves the hint below the text by half the rendered text height plus 2% of screen
            // height. For example, extents 0.5 on a height of 10 gives 0.5 + 0.2 = 0.7 units down.
            tapText.transform.Translate(0, -textObj.GetComponent<tk2dTextMesh>().GetComponent<Renderer>().bounds.extents.y - (0.02f * tk2dCamera.Instance.ScreenExtents.height), 0);
        }
    }

    /// <summary>
    /// Saving "Done" means the next Init looks up "Done" as a story name. The name-entry popup then
    /// opens straight away.
    /// </summary>
    private void OnSkipClick()
    {
        HidePopup();

        // Tutorial complete
        currentStory = "Done";
        PlayerPrefs.SetString(OnboardingProgressKey, "Done");

        OnStepCompleteEvent("ShowNameInput");
    }

    /// <summary>
    /// Needs a shown step in currentStepJson and, unless "removeCollider" is set, an existing
    /// overlay.
    /// </summary>
    private void HidePopup()
    {
        bool removeOverlay = true;

        if (currentStepJson.ContainsKey("removeCollider") && currentStepJson.GetBoolean("removeCollider"))
        {
            RemoveOverlay();
        }
        else
        {
            GameObject holeObj = overlay.transform.Find("Hole").gameObject;
            GameObject holeRectObj = overlay.transform.Find("HoleRect").gameObject;

            holeObj.SetActive(false);
            holeRectObj.SetActive(false);

            // removeOverlay is always true here, so the dim layer fades out unless the step has
            // "keepOverlay": true. The fade ends in OnOverlayFadeoutComplete.
            if (!currentStepJson.ContainsKey("keepOverlay") || currentStepJson.GetBoolean("keepOverlay") != removeOverlay)
            {
                GameObject overlayObj = overlay.transform.Find("Overlay").gameObject;
                SpriteRenderer spriteRenderer = overlayObj.GetComponent<SpriteRenderer>();
                spriteRenderer.DOColor(new Color(0, 0, 0, 0), 0.5f).OnComplete(OnOverlayFadeoutComplete);
            }
        }

        if (activeButton != null)
        {
            // Unsubscribes so that later taps on that button don't advance the tutorial again.
            activeButton.GetComponent<tk2dUIItem>().OnClick -= OnActionButtonClick;
        }

        if (popup != null)
        {
            GameObject presentorObj = popup.transform.Find("Presentor").gameObject;
            // A relative move by the presenter's own position pushes it outward on its side; for
            // example, x -4 goes to -8.
            presentorObj.transform.DOLocalMove(presentorObj.transform.position, 0.5f).SetRelative(true).SetEase(Ease.InBack).SetDelay(0f);

            GameObject bubbleObj = popup.transform.Find("Bubble").gameObject;
            bubbleObj.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack).SetDelay(0f);

            // The popup is destroyed just after the 0.5 s exit tweens end. The pointer goes at
            // once.
            GameObject.Destroy(popup, 0.51f);
            GameObject.Destroy(buttonPointer);

            // Clearing popup makes the next ShowPopup build a new instance.
            activeButton = null;
            popup = null;
            buttonPointer = null;
        }
    }

    /// <summary>
    /// Deactivating the layer lets the check in ShowPopup fade it back in for the next step.
    /// </summary>
    private void OnOverlayFadeoutComplete()
    {
        GameObject overlayObj = overlay.transform.Find("Overlay").gameObject;
        overlayObj.SetActive(false);
    }

    /// <summary>
    /// A tap advances only on a Click step after its popup has been shown. canClick is cleared
    /// first, so a double tap can't skip two steps. Any other tap is reported with the story and
    /// step index.
    /// </summary>
    private void OnColliderClick()
    {
        if (userAction == OnboardingUserAction.Click && canClick)
        {
            canClick = false;

            bool autoHide = true;
            if (currentStepJson.ContainsKey("autoHide"))
            {
                // "autoHide": false keeps the popup up, and the next step's ShowPopup reuses it
                // and swaps the text.
                autoHide = currentStepJson.GetBoolean("autoHide");
            }

            if (popup && autoHide)
            {
                HidePopup();
            }

            CheckNextStep();
        }
        else
        { 
            GameOpsUtils.ReportEvent("tutorial_button_missed", "story", currentStory, "story_step", currentStoryStep);
        }
    }

    /// <summary>
    /// Restores the layer and z that SetupHole changed to lift the button above the overlay, then
    /// hides and advances.
    /// </summary>
    private void OnActionButtonClick()
    {
        if (activeButton != null)
        {
            activeButton.layer = activeButtonLayer;
            Transform[] children = activeButton.transform.GetComponentsInChildren<Transform>();
            foreach (Transform child in children)
            {
                child.gameObject.layer = activeButtonLayer;
            }

            var buttonPos = activeButton.transform.position;
            buttonPos.z = activeButtonZ;
            activeButton.transform.position = buttonPos;

            activeButton.GetComponent<tk2dUIItem>().OnClick -= OnActionButtonClick;
        }

        HidePopup();
        CheckNextStep();
    }

    private void CheckNextStep()
    {
        string gotoLabelName = null;
        // "gotoLabel" takes precedence over "goto". A jump skips NextStep, so it sends no
        // tutorial_step report and runs no stepCompleteEvent.
        if (currentStepJson.ContainsKey("gotoLabel"))
        {
            gotoLabelName = currentStepJson.GetString("gotoLabel");
        }
        int gotoStep = -1;
        if (currentStepJson.ContainsKey("goto"))
        {
            gotoStep = currentStepJson.GetInt("goto");
        }
        bool gotoAutoplay = true;
        if (currentStepJson.ContainsKey("gotoAutoplay"))
        {
            gotoAutoplay = currentStepJson.GetBoolean("gotoAutoplay");
        }

        if (gotoLabelName != null || gotoStep > -1)
        {
            if (gotoLabelName != null)
            {
                // Picks the first step whose "label" matches. With no match, currentStoryStep is
                // left unchanged and that step is the target.
                for (int i = 0; i < stepsJson.Length; i++)
                {
                    JSONObject stepObj = stepsJson[i].Obj;
                    if (stepObj.ContainsKey("label") && stepObj.GetString("label") == gotoLabelName)
                    {
                        currentStoryStep = i;
                        break;
                    }
                }
            }
            else
            {
                currentStoryStep = currentStepJson.GetInt("goto");
            }

            // currentStory is unchanged, so these calls reload the same story's data.
            storyJson = json.GetObject(currentStory);
            stepsJson = storyJson.GetArray("steps");

            // Only the story name is saved, not the index, so a restart resumes at step 0 of this
            // story.
            PlayerPrefs.SetString(OnboardingProgressKey, currentStory);

            currentStoryStepTriggered = false;

            // The target plays at once only with gotoAutoplay and no trigger or options; otherwise
            // it waits for OnEnterScreen or OnEvent.
            if (gotoAutoplay && !stepsJson[currentStoryStep].Obj.ContainsKey("triggerOnScreen") && !stepsJson[currentStoryStep].Obj.ContainsKey("triggerOnEvent") && !stepsJson[currentStoryStep].Obj.ContainsKey("options"))
            {
                currentStoryStepTriggered = true;

                if (stepsJson[currentStoryStep].Obj.ContainsKey("delay"))
                {
                    float delay = stepsJson[currentStoryStep].Obj.GetFloat("delay");
                    Utils.DelayedCall(UIManager.Instance.transform, delay, () => 
                    {
                        ShowCurrentStepPopup();
                    });
                }
                else
                {
                    ShowCurrentStepPopup();
                }
            }
        }
        else
        {
            NextStep();    
        }
    }

    private void NextStep()
    {
        // Reports the step being left, before the index moves on.
        GameOpsUtils.ReportEvent("tutorial_step", "story", currentStory, "story_step", currentStoryStep);

        if (currentStepJson != null && currentStepJson.ContainsKey("stepCompleteEvent"))
        {
            string eventName = currentStepJson.GetString("stepCompleteEvent");
            OnStepCompleteEvent(eventName);
        }

        currentStoryStep++;
        currentStoryStepTriggered = false;

        // stepsJson is null when the story was missing from the config or is already finished.
        if (stepsJson == null)
        {
            RemoveOverlay();
            return;
        }

        bool skipTrigger = false;
        // Runs past the end of the array. For example, with 3 steps, finishing index 2 makes the
        // index 3.
        if (currentStoryStep >= stepsJson.Length)
        {
            if (storyJson.ContainsKey("NextStory"))
            {
                // skipTrigger lets the first step of the next story play at once even if it has
                // triggers, unless that step sets "autoShow": false.
                skipTrigger = true;

                currentStoryStep = 0;
                currentStory = storyJson.GetString("NextStory");
                PlayerPrefs.SetString(OnboardingProgressKey, currentStory);
                storyJson = json.GetObject(currentStory);
                stepsJson = storyJson.GetArray("steps");

                if (storyJson.ContainsKey("removeOverlay") && storyJson.GetBoolean("removeOverlay"))
                {
                    RemoveOverlay();
                }
            }
            else
            {
                // Tutorial complete

                currentStory = "Completed";
                currentStoryStep = 0;
                currentStepJson = null;
                stepsJson = null;

                RemoveOverlay();
                PlayerPrefs.SetString(OnboardingProgressKey, currentStory);

                return;
            }
        }

        bool autoShow = true;
        if (stepsJson[currentStoryStep].Obj.ContainsKey("autoShow"))
        {
            autoShow = stepsJson[currentStoryStep].Obj.GetBoolean("autoShow");
        }

        // Plays now when a new story was entered with autoShow, or when the step has no trigger
        // and no options.
        if ((skipTrigger && autoShow) || (!stepsJson[currentStoryStep].Obj.ContainsKey("triggerOnScreen") && !stepsJson[currentStoryStep].Obj.ContainsKey("triggerOnEvent") && !stepsJson[currentStoryStep].Obj.ContainsKey("options")))
        {
            skipTrigger = false;

            currentStoryStepTriggered = true;
            if (stepsJson[currentStoryStep].Obj.ContainsKey("delay"))
            {
                float delay = stepsJson[currentStoryStep].Obj.GetFloat("delay");
                Utils.DelayedCall(UIManager.Instance.transform, delay, () =>
                {
                    ShowCurrentStepPopup();
                });
            }
            else
            {
                ShowCurrentStepPopup();
            }
        }
    }

    /// <summary>
    /// The step's screen name must match a ScreenType member exactly, because Enum.Parse throws on
    /// unknown names.
    /// </summary>
    public void OnEnterScreen(ScreenType screenType)
    {
        if (stepsJson == null)
        {
            return;
        }

        string enterScreen = null;

        JSONObject stepObj = stepsJson[currentStoryStep].Obj;
        if (stepObj.ContainsKey("triggerOnScreen"))
        {
            enterScreen = stepObj.GetString("triggerOnScreen");
        }
        // "triggerOnScreenOptional" overrides "triggerOnScreen" when a step has both.
        if (stepObj.ContainsKey("triggerOnScreenOptional"))
        {
            enterScreen = stepObj.GetString("triggerOnScreenOptional");
        }

        if (enterScreen != null)
        {
            ScreenType triggerScreen = (ScreenType)Enum.Parse(typeof(ScreenType), enterScreen);
            if (!currentStoryStepTriggered && screenType == triggerScreen)
            {
                currentStoryStepTriggered = true;

                // Re-creates the overlay if an earlier story or step destroyed it.
                SetOverlay();

                // "showPopup": false completes the step silently through NextStep. Otherwise the
                // popup is shown after "triggerDelay" seconds, which defaults to 0.
                if (!stepObj.ContainsKey("showPopup") || stepObj.GetBoolean("showPopup"))
                {
                    float delay = 0f;
                    if (stepObj.ContainsKey("triggerDelay"))
                    {
                        delay = stepObj.GetFloat("triggerDelay");
                    }
                    Utils.DelayedCall(null, delay, () =>
                    {
                        ShowCurrentStepPopup();
                    });
                }
                else
                {
                    NextStep();
                }
            }
        }
    }

    /// <summary>
    /// A step's own "triggerOnEvent" wins over its "options". An unknown condition name never
    /// passes, so that step won't fire.
    /// </summary>
    public void OnEvent(string name)
    {
        if (stepsJson == null)
        {
            return;
        }

        JSONObject stepObj = stepsJson[currentStoryStep].Obj;
        if (stepObj.ContainsKey("triggerOnEvent"))
        {
            string eventTriggered = stepObj.GetString("triggerOnEvent");
            string eventTriggerCondition = stepObj.ContainsKey("triggerCondition") ? stepObj.GetString("triggerCondition") : null;

            if (!currentStoryStepTriggered && eventTriggered == name)
            {
                if (eventTriggerCondition == null || IsConditionMet(eventTriggerCondition))
                {
                    currentStoryStepTriggered = true;

                    SetOverlay();

                    if (!stepObj.ContainsKey("showPopup") || stepObj.GetBoolean("showPopup"))
                    {
                        float delay = 0f;
                        if (stepObj.ContainsKey("triggerDelay"))
                        {
                            delay = stepObj.GetFloat("triggerDelay");
                        }
                        Utils.DelayedCall(null, delay, () =>
                        {
                            ShowCurrentStepPopup();
                        });
                    }
                    else
                    {
                        NextStep();
                    }
                }
            }
        }
        else if (stepObj.ContainsKey("options"))
        {
            JSONArray options = stepsJson[currentStoryStep].Obj.GetArray("options");
            // The first option whose event and condition match fires, and the break stops the
            // scan. Each option reads its own showPopup and triggerDelay.
            for (int o = 0; o < options.Length; o++)
            {
                JSONObject optionObj = options[o].Obj;
                string eventTriggered = optionObj.GetString("triggerOnEvent");
                string eventTriggerCondition = optionObj.ContainsKey("triggerCondition") ? optionObj.GetString("triggerCondition") : null; 

                if (!currentStoryStepTriggered && eventTriggered == name)
                {
                    if (eventTriggerCondition == null || IsConditionMet(eventTriggerCondition))
                    {
                        currentStoryStepTriggered = true;

                        SetOverlay();

                        if (!optionObj.ContainsKey("showPopup") || optionObj.GetBoolean("showPopup"))
                        {
                            float delay = 0f;
                            if (optionObj.ContainsKey("triggerDelay"))
                            {
                                delay = optionObj.GetFloat("triggerDelay");
                            }
                            // A for-loop variable is shared across iterations, so the lambda gets
                            // a per-iteration copy of the index.
                            int capturedOptionIndex = o;
                            Utils.DelayedCall(null, delay, () =>
                            {
                                ShowCurrentStepPopup(capturedOptionIndex);
                            });
                        }
                        else
                        {
                            NextStep();
                        }

                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// optionIndex -1 selects the step itself; any other value selects that entry of its "options"
    /// array. Either object becomes currentStepJson.
    /// </summary>
    public void ShowCurrentStepPopup(int optionIndex = -1)
    {
        JSONObject stepObj = (optionIndex == -1 ? stepsJson[currentStoryStep].Obj : stepsJson[currentStoryStep].Obj.GetArray("options")[optionIndex].Obj);

        currentStepJson = stepObj;

        string popupText = null;
        if (stepObj.ContainsKey("text"))
        {
            popupText = stepObj.GetString("text");
        }

        // Defaults to a Right anchor and no vertical offset. The "y" value is a fraction of screen
        // height.
        Vector2 presentorOffset = Vector2.zero;
        PresentorAnchor presentorAnchor = PresentorAnchor.Right;
        if (stepObj.ContainsKey("presentor"))
        {
            JSONObject presentorObj = stepObj.GetObject("presentor");
            if (presentorObj.ContainsKey("y"))
            {
                presentorOffset.y = presentorObj.GetFloat("y");
            }
            if (presentorObj.ContainsKey("anchor"))
            {
                presentorAnchor = (PresentorAnchor)Enum.Parse(typeof(PresentorAnchor), presentorObj.GetString("anchor"));
            }
        }

        // "userAction" must name an OnboardingUserAction member.
        userAction = (OnboardingUserAction)Enum.Parse(typeof(OnboardingUserAction), stepObj.GetString("userAction"));
        ShowPopup(popupText, presentorAnchor, presentorOffset, userAction == OnboardingUserAction.Click);

        if (stepObj.ContainsKey("addOverlay") && stepObj.GetBoolean("addOverlay"))
        {
            SetOverlay();
        }

        if (userAction == OnboardingUserAction.Button)
        {
            string actionButtonPath = stepObj.GetString("userActionButton");
            // If no object is found at the path, no hole or click handler is set up for this step.
            GameObject actionButton = GameObject.Find(actionButtonPath);
            if (actionButton != null)
            {
                activeButton = actionButton;
                // The z is saved so OnActionButtonClick can put the button back after SetupHole
                // moves it in front of the overlay.
                activeButtonZ = actionButton.transform.position.z;

                // The 0.5 s delay matches the popup's entrance before the button is lifted.
                SetupHole(stepObj, actionButton, 0.5f);

                actionButton.GetComponent<tk2dUIItem>().InsertOnClickAction(OnActionButtonClick);
            }
        }
        else
        {
            // Any non-Button action lets an overlay tap complete the step through OnColliderClick.
            canClick = true;

            if (stepObj.ContainsKey("pointer"))
            {
                SetupHole(stepObj, null);
            }
        }
    }

    /// <summary>
    /// Needs an existing overlay. It hides both holes and kills their looping tweens before
    /// reconfiguring them.
    /// </summary>
    private void SetupHole(JSONObject jsonObj, GameObject button, float depthChangeDelay = 0)
    {
        GameObject holeObj = overlay.transform.Find("Hole").gameObject;
        holeObj.SetActive(false);
        GameObject holeRectObj = overlay.transform.Find("HoleRect").gameObject;
        holeRectObj.SetActive(false);

        DOTween.Kill(holeObj.transform);
        DOTween.Kill(holeRectObj.transform);

        Utils.DelayedCall(overlay.transform, 0f, () =>
        {
            if (button != null)
            {
                Utils.DelayedCall(button.transform, depthChangeDelay, () =>
                {
                    // After depthChangeDelay, the button and its children move to the UI layer,
                    // and z is set one unit below the overlay's z. The old layer is kept in
                    // activeButtonLayer for restoring.
                    activeButtonLayer = button.layer;
                    button.layer = LayerMask.NameToLayer("UI");
                    Transform[] children = button.transform.GetComponentsInChildren<Transform>();
                    foreach (Transform child in children)
                    {
                        child.gameObject.layer = LayerMask.NameToLayer("UI");
                    }

                    var buttonPos = button.transform.localPosition;
                    buttonPos.z = overlay.transform.position.z - 1;
                    button.transform.localPosition = buttonPos;
                });
            }

            // Defaults used when the step has no "pointer" object or omits a key.
            string pointerType = "Arrow";
            Vector3 offset = Vector3.zero;
            bool animatePointer = true;
            bool autoRotate = true;
            bool holeAnimate = false;
            Vector3 pointerScale = Vector3.one;
            Vector3 holeScale = Vector3.one;
            int holeType = 0;
            string snapTarget = null;

            if (jsonObj.ContainsKey("pointer"))
            {
                JSONObject pointerObj = jsonObj.GetObject("pointer");
                if (pointerObj.ContainsKey("type"))
                {
                    pointerType = pointerObj.GetString("type");
                }
                if (pointerObj.ContainsKey("x"))
                {
                    offset.x = pointerObj.GetFloat("x");
                }
                if (pointerObj.ContainsKey("y"))
                {
                    offset.y = pointerObj.GetFloat("y");
                }
                if (pointerObj.ContainsKey("animate"))
                {
                    animatePointer = pointerObj.GetBoolean("animate");
                }
                if (pointerObj.ContainsKey("holeAnimate"))
                {
                    holeAnimate = pointerObj.GetBoolean("holeAnimate");
                }
                if (pointerObj.ContainsKey("autoRotate"))
                {
                    autoRotate = pointerObj.GetBoolean("autoRotate");
                }
                if (pointerObj.ContainsKey("scale"))
                {
                    // Scales are uniform in x and y, and z stays 1.
                    pointerScale.x = pointerScale.y = pointerObj.GetFloat("scale");
                }
                if (pointerObj.ContainsKey("holeScale"))
                {
                    holeScale.x = holeScale.y = pointerObj.GetFloat("holeScale");
                }
                if (pointerObj.ContainsKey("holeType"))
                {
                    holeType = pointerObj.GetInt("holeType");
                }
                if (pointerObj.ContainsKey("snapTo"))
                {
                    snapTarget = pointerObj.GetString("snapTo");
                }
            }

            // "None" shows neither pointer nor hole, and "HoleOnly" shows just a hole. Any other
            // type loads a prefab by name, so "Arrow" loads Onboarding/OnboardingArrow.
            if (pointerType != "None")
            {
                if (pointerType != "HoleOnly")
                {
                    Vector3 pos = Vector3.zero;
                    if (button != null)
                    {
                        pos = button.transform.position;
                    }

                    pos.z = 0;
                    // The direction runs from the world origin to the button, and the pointer sits
                    // 3 units back toward the origin. For a button at (4,3) the direction is
                    // (0.8,0.6), which puts the pointer at (1.6,1.2) plus the offset.
                    Vector3 direction = pos.normalized;

                    buttonPointer = GameObject.Instantiate(Resources.Load("Onboarding/Onboarding" + pointerType)) as GameObject;

                    Vector3 screenScalingVector = new Vector3(tk2dCamera.Instance.ScreenExtents.width, tk2dCamera.Instance.ScreenExtents.height, 1);
                    // The offset is given as fractions of screen size. For HoleOnly this scaling
                    // never runs, so the hole uses the raw offset.
                    offset.Scale(screenScalingVector);

                    if (button != null)
                    {
                        buttonPointer.transform.position = button.transform.position - direction * 3 + offset;
                    }

                    buttonPointer.transform.localScale = pointerScale;

                    if (autoRotate)
                    {
                        // The angle is atan2 plus 90 degrees; for direction (0.8,0.6) that is
                        // about 36.9 + 90 = 126.9 degrees.
                        buttonPointer.transform.rotation = Quaternion.AngleAxis(Mathf.Atan2(direction.y, direction.x) * 180 / Mathf.PI + 90, Vector3.forward);
                    }

                    // A Finger pointer slides in from 1 unit back plus four times the offset.
                    // Other types pop from half scale with an elastic ease.
                    if (pointerType == "Finger")
                    {
                        buttonPointer.transform.localPosition = button.transform.position - direction + offset * 4;
                        buttonPointer.transform.DOLocalMove(button.transform.position - direction * 3 + offset, 0.5f).SetEase(Ease.OutBack);
                    }
                    else
                    {
                        buttonPointer.transform.localScale = pointerScale * 0.5f;
                        buttonPointer.transform.DOScale(pointerScale, 0.75f).SetEase(Ease.OutElastic);
                    }

                    if (animatePointer)
                    {
                        // Bobs one direction length back and forth forever after 1 s, until
                        // HidePopup destroys the pointer.
                        buttonPointer.transform.DOLocalMove(direction, 1f).SetRelative(true).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).SetDelay(1f);
                    }
                }

                // Create the hole
                if (holeType == 0)
                {
                    // holeType 0 uses the round Hole and 1 the rectangular HoleRect; other values
                    // show no hole. "snapTo" overrides the position with a named object's
                    // position.
                    if (button != null)
                    {
                        holeObj.transform.position = button.transform.position + offset;
                    }
                    if (snapTarget != null)
                    {
                        holeObj.transform.position = GameObject.Find(snapTarget).transform.position;
                    }
                    holeObj.transform.localScale = holeScale;
                    holeObj.SetActive(true);
                }
                else if (holeType == 1)
                {
                    if (button != null)
                    {
                        holeRectObj.transform.position = button.transform.position + offset;
                    }
                    if (snapTarget != null)
                    {
                        holeRectObj.transform.position = GameObject.Find(snapTarget).transform.position;
                    }
                    holeRectObj.transform.localScale = holeScale;
                    holeRectObj.SetActive(true);
                }

                Debug.LogWarning(holeAnimate);
                if (holeAnimate)
                {
                    // Pulses both holes by 0.1 of scale forever; the kill at the top of the next
                    // SetupHole stops it.
                    holeObj.transform.DOScale(0.1f, 0.6f).SetRelative(true).SetLoops(-1, LoopType.Yoyo);
                    holeRectObj.transform.DOScale(0.1f, 0.6f).SetRelative(true).SetLoops(-1, LoopType.Yoyo);
                }
            }
        });
    }

    #region Action methods

    /// <summary>
    /// Only "ShowNameInput" has an action; other stepCompleteEvent names do nothing.
    /// </summary>
    private void OnStepCompleteEvent(string eventName)
    {
        switch (eventName)
        {
            case "ShowNameInput":
                GameObject enterNameObj = GameObject.Instantiate(Resources.Load("UI/EnterNamePopup")) as GameObject;
                enterNamePopup = enterNameObj.GetComponent<EnterNamePopup>();
                enterNamePopup.Show();
                enterNamePopup.OnNameEntered += UserNameEntered;
                break;
        }
    }

    /// <summary>
    /// Hides the popup, then sends the name to the server.
    /// </summary>
    private void UserNameEntered(string userName)
    {
        enterNamePopup.Hide();
        NetworkManager.Instance.SetUserName(userName, OnSetUserNameComplete);
    }

    /// <summary>
    /// Raises "NameSelected" whatever the response holds, so a step triggered on that event fires
    /// once the request completes.
    /// </summary>
    private void OnSetUserNameComplete(NetworkResponse response)
    {
        OnEvent("NameSelected");
    }

    /// <summary>
    /// Unknown condition names return false.
    /// </summary>
    private bool IsConditionMet(string condition)
    {
        switch (condition)
        {
            case "PendingLevelUp":
                return UserState.CurrentPlayer.pendingLevelUp;
        }

        return false;
    }
    #endregion

    #region Onboarding properties

    /// <summary>
    /// popup is null between steps, after HidePopup.
    /// </summary>
    private GameObject popup = null;
    private GameObject overlay = null;

    private GameObject activeButton = null;
    private GameObject buttonPointer = null;

    /// <summary>
    /// speechBubble and tapText are children of popup, set when ShowPopup creates it.
    /// </summary>
    private GameObject speechBubble = null;
    private GameObject tapText = null;

    /// <summary>
    /// Button z and layer saved by ShowCurrentStepPopup and SetupHole and restored by
    /// OnActionButtonClick.
    /// </summary>
    private float activeButtonZ = 0;
    private int activeButtonLayer;

    /// <summary>
    /// Set when a non-Button step is shown and cleared on the tap that advances.
    /// </summary>
    private bool canClick = false;

    private EnterNamePopup enterNamePopup = null;

    private OnboardingUserAction userAction = OnboardingUserAction.None;

    #endregion
}

/*
 * Runs one revenge attack against the player in targetUserState. It builds the panel, target and
 * missile and slides them in. A tap on the target raises its Done event, which launches the
 * missile and reports the result to the server and to analytics. The missile's Hit event drives
 * the target's burn or escape, and its Done event shows a hit or miss label and then the end
 * popup, whose Done button returns to the island view and destroys this object with everything
 * parented to it. In the tutorial a miss instead restarts the missile and target for another try.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Core.Easing;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;

public class Revenge : MonoBehaviour
{
    /// <summary>
    /// Player being attacked: the name fills the panel and the failure popup, the ID goes to the
    /// server call, and the dictionary form goes into the analytics event.
    /// </summary>
    UserState targetUserState;

    GameObject panel;

    Missile missile;
    RevengeTarget target;
    /// <summary>
    /// Set by OnRevengeTargetDone and read by OnMissileDone and the popup handlers, so the target's
    /// Done must fire before the missile finishes.
    /// </summary>
    bool revengeSucceeded;

    GameObject timerObj;
    GameObject targetNameText;

    tk2dTextMesh secondsTimerLabel;
    tk2dTextMesh centisecondsTimerLabel;

    /// <summary>
    /// True only while the player's RevengeSpent counter is exactly 1; a tutorial miss leads to a
    /// retry instead of the end popup.
    /// </summary>
    bool isTutorial;
    /// <summary>
    /// Stays 0 until the server reply reaches OnCompleteRevengeCompleted; the success popup shows
    /// whatever value is here when it opens, three seconds after the missile finishes.
    /// </summary>
    int goldWon;

    public void Init(UserState targetUserState)
    {
        this.targetUserState = targetUserState;

        panel = Instantiate(Resources.Load("Revenge/RevengePanel")) as GameObject;
        panel.transform.parent = transform;
        // Drops the panel 15 units below its prefab position, then tweens it to the world origin
        // after a 2 second delay.
        panel.transform.position += 15 * Vector3.down;
        panel.transform.DOMove(Vector3.zero, 0.5f).SetEase(Ease.OutBack, 0.7f).SetDelay(2f);

        GameObject revengeTargetObj = Instantiate(Resources.Load("Revenge/RevengeTarget")) as GameObject;
        revengeTargetObj.transform.parent = transform;

        target = revengeTargetObj.GetComponent<RevengeTarget>();
        target.Done += OnRevengeTargetDone;

        GameObject missileObj = Instantiate(Resources.Load("Revenge/Missile")) as GameObject;
        missileObj.transform.parent = transform;

        missile = missileObj.GetComponent<Missile>();

        // Keeps the prefab position so the missile can start 15 units lower and tween back to
        // exactly where it was authored, in step with the panel.
        Vector3 missilePos = missile.transform.position;
        missileObj.transform.position = missilePos + 15 * Vector3.down;
        missileObj.transform.DOMove(missilePos, 0.5f).SetEase(Ease.OutBack, 0.7f).SetDelay(2f);

        // The missile's impact drives the target's hit or escape animation, and its completion
        // triggers the result label and popup.
        missile.Hit += target.MissileHit;
        missile.Done += OnMissileDone;

        targetNameText = panel.transform.Find("TargetNameText").gameObject;
        targetNameText.GetComponent<BasicTextLabel>().UpdateText(targetUserState.userName, null);

        timerObj = panel.transform.Find("RevengeTimer").gameObject;
        secondsTimerLabel = timerObj.transform.Find("SecondsLabel").GetComponent<tk2dTextMesh>();
        centisecondsTimerLabel = timerObj.transform.Find("CentisecondsLabel").GetComponent<tk2dTextMesh>();

        // Each timer label is made transparent at once and fades to full alpha over 0.3 seconds
        // after 3.5 seconds, the same moment the target is shown; the name labels below fade in
        // half a second earlier.
        foreach (tk2dTextMesh textMesh in timerObj.GetComponentsInChildren<tk2dTextMesh>())
        {
            var finalColor = textMesh.color;
            finalColor.a = 0f;
            textMesh.color = finalColor;
            finalColor.a = 1f;
            HOTween.To(
                textMesh, 
                0.3f, 
                new TweenParms()
                .Prop("color", finalColor)
                .Delay(3.5f));
        }
        foreach (tk2dTextMesh textMesh in targetNameText.GetComponentsInChildren<tk2dTextMesh>())
        {
            var finalColor = textMesh.color;
            finalColor.a = 0f;
            textMesh.color = finalColor;
            finalColor.a = 1f;
            HOTween.To(
                textMesh, 
                0.3f, 
                new TweenParms()
                .Prop("color", finalColor)
                .Delay(3f));
        }

        // Checks the key first so a player without the counter is not treated as in the tutorial
        // and the indexer never sees a missing key.
        isTutorial = UserState.CurrentPlayer.achievementCounters.ContainsKey("RevengeSpent") && UserState.CurrentPlayer.achievementCounters["RevengeSpent"] == 1;

        // The target starts only after the panel and missile have finished sliding in, at 2.5
        // seconds.
        Utils.DelayedCall(transform, 3.5f, () =>
        {
            target.Show(isTutorial);
        });
    }

    void Update()
    {
        // Splits the remaining time into whole seconds and hundredths; for timeLeft 7.456 the
        // labels read 07 and 45. Both parts are floored, so the display never rounds up.
        int seconds = Mathf.FloorToInt(target.timeLeft);
        int centiseconds = Mathf.FloorToInt(100*(target.timeLeft - seconds));
        secondsTimerLabel.text = string.Format("{0:00}", seconds);
        centisecondsTimerLabel.text = string.Format("{0:00}", centiseconds);
    }

    /// <summary>
    /// Raised by the target once per shot, on a tap or on timeout; crosshairPosition is where the
    /// missile should fly.
    /// </summary>
    void OnRevengeTargetDone(bool revengeSucceeded, Vector3 crosshairPosition)
    {
        this.revengeSucceeded = revengeSucceeded;

        // Automatic UI updates are turned back on only from the end popup's Done handler.
        UIManager.Instance.DisableAutomaticUIUpdates();

        // The reply arrives later in OnCompleteRevengeCompleted, which records the gold won.
        Singleton<NetworkManager>.Instance.CompleteRevenge(targetUserState.userID, targetUserState.userName, revengeSucceeded, OnCompleteRevengeCompleted);

        float speed = 1f;
        if (!revengeSucceeded && isTutorial)
        {
            speed = 0.6f;
        }
        missile.Launch(crosshairPosition, this, speed);

        // Dims the screen with the popup underlay half a second after launch and removes it two
        // seconds later.
        Utils.DelayedCall(transform, 0.5f, () =>
        {
            UIManager.Instance.ShowPopupUnderlay(1f);
            Utils.DelayedCall(transform, 2f, () =>
            {
                UIManager.Instance.HidePopupUnderlay();
            });
        });

        Dictionary<string, object> revengeD = new Dictionary<string, object>();

        // Copies the target's fields, built with the "target" argument, into a new dictionary so
        // the outcome flag can be added before reporting.
        var targetD = targetUserState.ToDictionary("target");
        foreach (KeyValuePair<string, object> kvp in targetD)
        {
            revengeD[kvp.Key] = kvp.Value;
        }

        revengeD["revenge_succeeded"] = revengeSucceeded;
        
        GameOpsUtils.ReportEvent("revenge_complete", revengeD);
    }

    void OnCompleteRevengeCompleted(NetworkResponse response)
    {
        goldWon = response.ResponseData.GetInt("goldWon");
    }

    /// <summary>
    /// Shows the direct-hit or miss sprite 6 units up; it lives about 2.7 seconds (0.7 grow, 1.5
    /// hold, 0.5 shrink).
    /// </summary>
    void OnMissileDone()
    {
        DisplayRevengeLabel(
            revengeSucceeded ? "revenge_direct_hit" : "revenge_miss", 
            1.5f, 
            6*Vector3.up, 
            1.3f);
        // A tutorial miss loops back: after 2 seconds the missile is reset and the target runs
        // Show again, whose repeat call adds the retry text and uses a shorter start delay.
        if (!revengeSucceeded && isTutorial)
        {
            Utils.DelayedCall(transform, 2f, () =>
            {
                missile.Restart();
                target.Show(isTutorial);
            });
        }
        else
        {
            // Otherwise the panel drops to 15 units below the origin and the end popup appears
            // three seconds later.
            HOTween.To(
                panel.transform,
                0.4f,
                new TweenParms()
                .Prop("position", 15 * Vector3.down)
                .Ease(EaseType.EaseInBack)
                .Delay(0f)
            );

            Utils.DelayedCall(transform, 3f, () =>
            {
                string popupName = revengeSucceeded ? "RevengeSucceededPopup" : "RevengeFailedPopup";
                GameObject endPopup = Instantiate(Resources.Load("Revenge/" + popupName)) as GameObject;
                endPopup.transform.parent = transform;
                endPopup.transform.localScale = Vector3.zero;
                endPopup.transform.DOScale(Vector3.one, 1f).SetEase(Ease.OutElastic, 0.15f, 0.6f);

                tk2dUIItem doneButton = endPopup.transform.Find("DoneButton").GetComponent<tk2dUIItem>();

                tk2dTextMesh messageText = endPopup.transform.Find("messageText").GetComponent<tk2dTextMesh>();
                if (revengeSucceeded)
                {
                    messageText.text = string.Format("You got\n{0} BACK!", Utils.NumberToShortString(goldWon, 5));
                }
                else
                {
                    messageText.text = string.Format("{0}\n got away!", targetUserState.userName);
                }


                // The handler is registered once on a freshly made popup; a second tap finds the
                // teardown already started.
                bool doneClicked = false;
                doneButton.OnClick += () =>
                {
                    if (doneClicked) return;
                    doneClicked = true;
                    float additionalDelay = 0f;

                    // A win animates the reward: sparkles at the button, 15 gold particles flying
                    // to the gold bar, and the popup moving away after 2 seconds; the final
                    // teardown then waits 3 more seconds.
                    if (revengeSucceeded)
                    {
                        Utils.ShowSparklesPS(Vector3.zero, doneButton.transform);

                        ResourceParticleSpawner.SpawnResourceParticles(ResourceType.Gold, 15, Vector3.up*2, UIManager.Instance.GetResourceDefaultTargetPosition(ResourceType.Gold), 0f, 1f, 1f);
                        UIManager.Instance.ShowResourceBars();
                        Utils.DelayedCall(transform, 2f, () =>
                        {
                            UIManager.Instance.EnableAutomaticUIUpdates();
                        });

                        endPopup.transform.DOMove(20*Vector3.down, 0.5f).SetEase(Ease.InBack, 0.7f).SetDelay(2f);

                        additionalDelay = 3f;
                    }

                    // With no win this runs at once. It restores UI updates, returns to the island
                    // view, and once the popup has slid 20 units down, destroys this object and
                    // with it the target, missile and panel parented to it.
                    Utils.DelayedCall(transform, additionalDelay, () =>
                    {
                        UIManager.Instance.EnableAutomaticUIUpdates();
                        GameManager.Instance.islandView.Show(true, true, 0.5f);

                        endPopup.transform.DOMove(20*Vector3.down, 0.3f).SetEase(Ease.InBack, 0.7f).OnComplete(() =>
                        {
                            Destroy(gameObject);
                        });
                    });
                };
            });
        }
    }

    /// <summary>
    /// Grows a sprite label to scaleFactor over 0.7 seconds, holds it for dismissDelay, shrinks it
    /// over 0.5 seconds, and destroys it in the sequence's final callback.
    /// </summary>
    void DisplayRevengeLabel(string spriteName, float dismissDelay, Vector3 position, float scaleFactor = 1.3f)
    {
        GameObject lockLabelObject = Instantiate(Resources.Load("Revenge/RevengeLock")) as GameObject;
        tk2dSprite lockLabel = lockLabelObject.GetComponent<tk2dSprite>();
        lockLabel.transform.parent = transform;
        lockLabel.transform.position = position;
        lockLabel.transform.localScale = Vector3.zero;
        lockLabel.SetSprite(spriteName);

        Holoville.HOTween.Sequence lockLabelSequence = new Holoville.HOTween.Sequence();
        lockLabelSequence.Append(
          HOTween.To(
            lockLabel.transform, 
            0.7f,
            new TweenParms()
            .Prop("localScale", scaleFactor * Vector3.one)
            .Ease(EaseType.EaseInOutExpo)));
        lockLabelSequence.AppendInterval(dismissDelay);
        lockLabelSequence.Append(
          HOTween.To(
            lockLabel.transform, 
            0.5f,
            new TweenParms()
            .Prop("localScale", Vector3.zero)
            .Ease(EaseType.EaseOutExpo)));
        lockLabelSequence.AppendCallback(() =>
        {
            Destroy(lockLabelObject);
        });
        lockLabelSequence.Play();

        // Runs alongside the scale sequence, shaking the label's rotation around Z for one second.
        HOTween.Shake(
            lockLabel.transform,
            1f,
            new TweenParms().Prop("rotation", new Vector3(0f, 0f, 10f)),
            2f,
            0.15f);
    }
}

/*
 * Runs the aiming game: a spaceship wanders while a physics-driven crosshair chases it, and a tap
 * anywhere on a fullscreen button decides the shot by comparing their distance with missileRange.
 * Show starts or restarts a round, moving the state from Init to Active after a delay. Update
 * counts down timeLeft, fires automatically at timeout outside the tutorial, blinks the crosshair
 * and steers its body toward the ship. OnButtonClick settles the outcome once, stops the motion
 * and raises Done with the missile's aim point, and MissileHit then burns and drops the ship or,
 * outside the tutorial, flies it away.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Core.Easing;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;

public class RevengeTarget : MonoBehaviour
{
    GameObject spaceship;

    /// <summary>
    /// Scales the pull on the crosshair body toward the ship in Update.
    /// </summary>
    public float forceMultiplier;
    /// <summary>
    /// Hit radius: a tap counts as a hit when the crosshair is closer than this to
    /// SpaceshipPosition. Twice this is the margin kept between new ship destinations and the
    /// crosshair.
    /// </summary>
    public float missileRange;
    /// <summary>
    /// Half of each bound is the x threshold beyond which the sky shifts 0.6 units the other way;
    /// the right bound also sets the ship's first destination.
    /// </summary>
    public float spaceshipLeftBound;
    public float spaceshipRightBound;

    public float spaceshipTweenMinDuration;
    public float spaceshipTweenMaxDuration;

    Vector3 spaceshipTargetPos;
    Vector3 spaceshipInitPos;

    GameObject crosshairObj;
    tk2dSprite crosshairMedium;
    tk2dSprite crosshairSmall;
    Rigidbody2D crosshairBody;

    int crosshairTargetDirection = 1;

    /// <summary>
    /// Fixed point 0.3 screen heights above the origin; ship destinations avoid it as well as the
    /// live crosshair.
    /// </summary>
    Vector3 crosshairTargetPos;
    Vector3 crosshairInitPos;

    GameObject sky;
    Vector3 skyTargetPos;

    bool locked;
    bool launched;

    bool crosshairBlinkOn;
    bool crosshairBlinking;
    float crosshairBlinkTime;
    /// <summary>
    /// Seconds between colour toggles of the small crosshair; set to 1 in Awake.
    /// </summary>
    float crosshairBlinkInterval;

    tk2dUIItem button;

    Missile missile;

    public float timeLimit;
    /// <summary>
    /// Top speed of the crosshair body; any faster velocity is scaled back to this length each
    /// frame.
    /// </summary>
    public float followSpeed;

    float beginTime;
    /// <summary>
    /// Seconds remaining, read by Revenge for its timer labels; it starts at timeLimit and is
    /// clamped at 0.
    /// </summary>
    public float timeLeft;

    /// <summary>
    /// Raised once per round from OnButtonClick with whether the shot hit and the missile's target
    /// point.
    /// </summary>
    public event System.Action<bool, Vector3> Done;

    /// <summary>
    /// None until Show, Init during the intro delay, Active while a shot can be taken, then
    /// Succeeded or Failed after it.
    /// </summary>
    RevengeState state;

    bool isTutorial;
    GameObject tutorialPopup;
    Vector3 tutorialPopupPosition;
    float tutorialPauseTime;
    /// <summary>
    /// Set on the first tutorial retry so the retry text is prefixed only once.
    /// </summary>
    bool tutorialFailed;

    void Awake()
    {
        spaceship = transform.Find("Spaceship").gameObject;
        spaceshipInitPos = spaceship.transform.position;
        // The ship starts 12 units to a random side, and its first destination mirrors the right
        // bound to the opposite side: a ship starting at positive x heads to x equal to minus
        // spaceshipRightBound.
        spaceship.transform.position += (Random.value < 0.5f ? +1 : -1) * Vector3.right * 12;
        spaceshipTargetPos = new Vector3((-1) * Mathf.Sign(spaceship.transform.position.x) * spaceshipRightBound, spaceship.transform.position.y);

        crosshairObj = transform.Find("Crosshair").gameObject;
        crosshairMedium = transform.Find("Crosshair/CrosshairMedium").GetComponent<tk2dSprite>();
        crosshairSmall = transform.Find("Crosshair/CrosshairSmall").GetComponent<tk2dSprite>();
        crosshairBody = crosshairObj.GetComponent<Rigidbody2D>();

        // The prefab position is kept for SpaceshipPosition before the crosshair is moved 12 units
        // below the origin.
        crosshairInitPos = crosshairObj.transform.position;
        crosshairObj.transform.position = Vector3.down * 12;
        crosshairTargetPos = (0.3f * tk2dCamera.Instance.ScreenExtents.height) * Vector3.up;

        sky = GameObject.Find("Sky").gameObject;

        // Multiplying a Color scales its alpha too, so 0.9 times red is (0.9, 0, 0, 0.9); the last
        // line restores every alpha to 1.
        largeGreen = Color.green;
        largeRed = Color.red;
        mediumGreen = 0.9f * largeGreen;
        mediumRed = 0.9f * largeRed;
        smallGreen = 0.8f * largeGreen;
        smallRed = 0.8f * largeRed;
        smallGreen.a = smallRed.a = mediumGreen.a = mediumRed.a = largeGreen.a = largeRed.a = 1f;

        crosshairSmall.color = smallGreen;
        crosshairMedium.color = mediumGreen;
        crosshairBlinkInterval = 1f;
        crosshairBlinking = true;

        // Taps anywhere on this fullscreen item go to OnButtonClick, which ignores them unless the
        // round is Active.
        button = (Instantiate(Resources.Load("UI/FullscreenButton")) as GameObject).GetComponent<tk2dUIItem>();
        button.transform.parent = transform;
        button.OnClick += OnButtonClick;

        state = RevengeState.None;

        // timeLimit comes from the inspector, so the timer shows its full value from the start,
        // before Show runs.
        timeLeft = timeLimit;
    }

    /// <summary>
    /// Called by Revenge 3.5 seconds after Init, and again after each tutorial miss.
    /// </summary>
    public void Show(bool isTutorial)
    { 
        this.isTutorial = isTutorial;

        state = RevengeState.Init;
        button.gameObject.SetActive(true);

        // Kills leftover tweens from a previous round so new ones do not stack on running ones.
        // The float container is reset because its tween moves it by relative amounts.
        HOTween.Kill(spaceship.transform);
        HOTween.Kill(spaceship.transform.Find("TweenContainer"));
        HOTween.Kill(crosshairSmall.transform);
        HOTween.Kill(crosshairMedium.transform);
        HOTween.Kill(sky.transform);

        spaceship.transform.Find("TweenContainer").localPosition = Vector3.zero;
        
        // The first leg flies the ship to spaceshipTargetPos in one second, then hands off to the
        // endless wandering loop; the float and scale loops start at once.
        HOTween.To(
            spaceship.transform,
            1f,
            new TweenParms()
            .Prop("position", spaceshipTargetPos)
            .Ease(EaseType.EaseInOutSine)
            .OnComplete(() =>
            {
                StartSpaceshipMainTween();
            }));
        StartSpaceshipFloatTween();
        StartSpaceshipScaleTween();

        HOTween.To(
            crosshairMedium.transform, 
            1f, 
            new TweenParms()
            .Prop("localRotation", new Vector3(0f, 0f, 90f))
            .Ease(EaseType.Linear)
            .Loops(-1, LoopType.Incremental)
        );

        float delay = 1f;
        // The first tutorial round builds the onboarding popup, slides it in from 10 units right
        // after 2 seconds, holds it for 3 seconds and delays activation to 4 seconds. Later rounds
        // reuse the popup with a 2 second delay.
        if (isTutorial)
        {
            if (tutorialPopup == null)
            {
                tutorialPopup = Instantiate(Resources.Load("Revenge/RevengeOnboardingPopup")) as GameObject;
                tutorialPopupPosition = tutorialPopup.transform.position;

                tutorialPopup.transform.parent = transform;
                tutorialPopup.transform.position += 10*Vector3.right;

                delay = 4f;
                Utils.DelayedCall(transform, 2f, () =>
                {
                    HOTween.To(tutorialPopup.transform, 0.5f, new TweenParms()
                        .Prop("position", tutorialPopupPosition)
                        .Ease(EaseType.EaseOutBack));

                    HOTween.To(tutorialPopup.transform, 0.3f, new TweenParms()
                        .Prop("position", tutorialPopupPosition + 10*Vector3.right)
                        .Delay(3f));
                });
            }
            else
            {
                if (!tutorialFailed)
                {
                    tutorialFailed = true;
                    tk2dTextMesh tutorialText = tutorialPopup.transform.Find("Bubble/Text").GetComponent<tk2dTextMesh>();
                    tutorialText.text = "^cF00FTRY AGAIN!\n" + tutorialText.text;
                }

                delay = 2f;

                HOTween.To(tutorialPopup.transform, 0.5f, new TweenParms()
                    .Prop("position", tutorialPopupPosition)
                    .Ease(EaseType.EaseOutBack));

                HOTween.To(tutorialPopup.transform, 0.3f, new TweenParms()
                    .Prop("position", tutorialPopupPosition + 10*Vector3.right)
                    .Delay(2f));
            }
        }

        // Only here does the round become Active and the countdown start, so the timer holds at
        // full during the intro.
        Utils.DelayedCall(transform, delay, () =>
        {
            state = RevengeState.Active;
            beginTime = Time.time;
        });
    }

    void Update()
    {
        if (state == RevengeState.Active)
        {
            // With timeLimit 10 and beginTime 5, at time 12 timeLeft is 3; Mathf.Max keeps it from
            // going negative.
            timeLeft = Mathf.Max(0, (beginTime + timeLimit) - Time.time);
        }

        if (state == RevengeState.Active)
        {
            // Outside the tutorial, a timeout fires the shot wherever the crosshair is. In the
            // tutorial the clock stops at 0 and the player must tap.
            if (!isTutorial && Time.time - beginTime > timeLimit)
            {
                OnButtonClick();
            }
        }

        // Runs in every state until a hit, or a non-tutorial impact, clears crosshairBlinking.
        if (crosshairBlinking && Time.time - crosshairBlinkTime > crosshairBlinkInterval)
        {
            crosshairBlinkTime = Time.time;
            crosshairBlinkOn = !crosshairBlinkOn;

            crosshairSmall.color = crosshairBlinkOn ? smallRed : smallGreen;
        }
        if (state == RevengeState.Active || state == RevengeState.Init)
        {
            crosshairMedium.color = Vector3.Distance(CrosshairPosition, SpaceshipPosition) < missileRange ? mediumRed : mediumGreen;

            // Spring-like pull: the force grows with the gap between the crosshair body and the
            // ship, so the crosshair lags and overshoots. AddRelativeForce applies it in the
            // body's local frame.
            crosshairBody.AddRelativeForce(forceMultiplier * 
                new Vector2(
                    SpaceshipPosition.x - crosshairBody.position.x, 
                    SpaceshipPosition.y - crosshairBody.position.y));

            if (crosshairBody.velocity.magnitude > followSpeed)
            {
                crosshairBody.velocity = followSpeed * crosshairBody.velocity.normalized;
            }
        }
        else
        {
            // Freezes the crosshair before the first Show and after the shot is taken.
            crosshairBody.velocity = Vector2.zero;
        }
    }

    /// <summary>
    /// Shifts the ship position by the offset between the crosshair's and ship's prefab positions,
    /// putting it in the crosshair's frame. If the crosshair was authored 1 unit above the ship,
    /// this returns the point 1 unit above the ship.
    /// </summary>
    Vector3 SpaceshipPosition
    {
        get
        {
            return spaceship.transform.position + crosshairInitPos - spaceshipInitPos;
        }
    }


    Vector3 CrosshairPosition
    {
        get
        {
            return crosshairMedium.transform.position;
        }
    }

    /// <summary>
    /// Picks the next destination and calls itself again from its tween's OnComplete, so the ship
    /// wanders until its tweens are killed.
    /// </summary>
    void StartSpaceshipMainTween()
    {
        float duration = Random.Range(spaceshipTweenMinDuration, spaceshipTweenMaxDuration);

        // When the ship is within twice the range of the crosshair or of its fixed target point,
        // the shortest duration is used so it moves off quickly.
        if (Vector3.Distance(CrosshairPosition, SpaceshipPosition) < 2 * missileRange ||
            Vector3.Distance(crosshairTargetPos, SpaceshipPosition) < 2 * missileRange)
        {
            duration = spaceshipTweenMinDuration;
        }

        Vector3 targetPos = Vector3.zero;
        // The integer Random.Range excludes its maximum, so candidates are whole points from -4 to
        // 3 on each axis. A candidate must lie 4 to 10 units from the current destination and more
        // than twice the range from both crosshair points; after 100 rejections targetPos is the
        // origin.
        for (int i = 0; i < 100; i++)
        {
            targetPos = new Vector3(Random.Range((-1)*4, 4), Random.Range((-1)*4, 4));
            float distFromCharacter = Vector3.Distance(targetPos, spaceshipTargetPos);
            if (distFromCharacter > 4f && distFromCharacter < 10f && 
                Vector3.Distance(CrosshairPosition, targetPos) > 2 * missileRange &&
                Vector3.Distance(crosshairTargetPos, targetPos) > 2 * missileRange)
            {
                break;
            }
            else
            {
                targetPos = Vector3.zero;
            }
        }

        Vector3 skyTarget = Vector3.zero;
        // The sky moves opposite the ship when it heads past half a bound: with spaceshipLeftBound
        // -6, a target at x -4 is below -3, so the sky slides 0.6 right.
        if (targetPos.x < 0.5f * spaceshipLeftBound)
        {
            skyTarget = 0.6f * Vector3.right;
        }
        else if (targetPos.x > 0.5f * spaceshipRightBound)
        {
            skyTarget = 0.6f * Vector3.left;
        }

        HOTween.To(
            sky.transform, 
            duration, 
            new TweenParms()
            .Prop("position", skyTarget)
            .Ease(EaseType.EaseInOutSine));

        // Stored so the next pick measures its 4 to 10 unit spacing from this destination.
        spaceshipTargetPos = targetPos;
        HOTween.To(
            spaceship.transform,
            duration,
            new TweenParms()
            .Prop("position", spaceshipTargetPos)
            .Ease(EaseType.EaseInOutSine)
            .OnComplete(() =>
            {
                StartSpaceshipMainTween();
            }));
    }

    void StartSpaceshipFloatTween()
    {
        // Raises the container 1.5 units relative and brings it back with a two-loop yoyo, then
        // starts again.
        HOTween.To(
            spaceship.transform.Find("TweenContainer"),
            0.7f,
            new TweenParms()
            .Prop("localPosition", new PlugVector3Y(1.5f, true))
            .Ease(EaseType.EaseInOutSine)
            .Loops(2, LoopType.Yoyo)
            .OnComplete(() =>
            {
                StartSpaceshipFloatTween();
            }));
    }

    void StartSpaceshipScaleTween()
    {
        // Every 0.7 to 1.2 seconds the ship eases to a new random uniform scale between 0.24 and
        // 0.45.
        float duration = Random.Range(0.7f, 1.2f);

        HOTween.To(
            spaceship.transform,
            duration,
            new TweenParms()
            .Prop("localScale", Random.Range(0.24f, 0.45f) * Vector3.one)
            .Ease(EaseType.EaseInOutSine)
            .OnComplete(() =>
            {
                StartSpaceshipScaleTween();
            }));
    }

    /// <summary>
    /// Called through the missile's Hit event after OnButtonClick has set the state to Succeeded or
    /// Failed.
    /// </summary>
    public void MissileHit()
    {
        if (state == RevengeState.Succeeded)
        {
            HOTween.Kill(spaceship.transform);
            HOTween.Kill(spaceship.transform.Find("TweenContainer"));

            // Destroys the particle system components under the container before the burnt
            // animation plays.
            foreach (ParticleSystem ps in spaceship.transform.Find("TweenContainer").GetComponentsInChildren<ParticleSystem>())
            {
                Destroy(ps);
            }

            Utils.DelayedCall(transform, 0.4f, () =>
            {
                spaceship.GetComponentInChildren<tk2dSpriteAnimator>().Play("Burnt");
            });

            // The ship falls to y -15 and tilts a relative 45 degrees with an elastic ease,
            // starting 3.2 and 3.6 seconds after impact.
            Utils.DelayedCall(transform, 2.8f, () =>
            {
                HOTween.To(
                    spaceship.transform,
                    0.4f,
                    new TweenParms()
                    .Prop("position", new PlugVector3Y(-15f))
                    .Delay(0.4f)
                    .Ease(EaseType.EaseInExpo)
                );
                HOTween.To(
                    spaceship.transform,
                    1f,
                    new TweenParms()
                    .Prop("localRotation", new Vector3(0f, 0f, 45f), true)
                    .Delay(0.8f)
                    .Ease(EaseType.EaseOutElastic, 1f, 0.3f)
                );
            });
        }
        else
        {
            // After a non-tutorial miss, the ship flies off to (15, 0) after 1.5 seconds. In the
            // tutorial it keeps wandering for the retry.
            if (!isTutorial)
            {
                Utils.DelayedCall(transform, 1.5f, () =>
                {
                    HOTween.Kill(spaceship.transform);
                    HOTween.To(
                        spaceship.transform,
                        2f,
                        new TweenParms()
                        .Prop("position", new Vector3(15f, 0f))
                        .Ease(EaseType.EaseInBack)
                    );
                });
            }
        }

        // A tutorial miss skips this, leaving the crosshair visible and blinking and the sky in
        // place for the next round.
        if (state == RevengeState.Succeeded || !isTutorial)
        {
            HOTween.To(
                sky.transform,
                0.3f,
                new TweenParms()
                .Prop("position", Vector3.zero)
                .Ease(EaseType.EaseInOutSine)
            );

            crosshairBlinking = false;
            crosshairSmall.color = Color.clear;
            crosshairMedium.color = Color.clear;
        }
    }

    Color smallGreen;
    Color smallRed;
    Color mediumGreen;
    Color mediumRed;
    Color largeGreen;
    Color largeRed;

    /// <summary>
    /// Settles the shot once: it acts only while Active and moves the state away from Active, so
    /// later taps and timeouts do nothing.
    /// </summary>
    void OnButtonClick()
    {
        if (state == RevengeState.Active)
        {
            float dist = Vector3.Distance(CrosshairPosition, SpaceshipPosition);
            state = dist < missileRange ? RevengeState.Succeeded : RevengeState.Failed;

            HOTween.Kill(spaceship.transform);
            HOTween.Kill(crosshairSmall.transform);
            HOTween.Kill(crosshairMedium.transform);
            HOTween.Kill(sky.transform);

            crosshairMedium.color = dist < missileRange ? mediumRed : mediumGreen;
            crosshairBody.velocity = Vector2.zero;

            Vector3 finalMissileTargetPos;

            // A hit snaps the crosshair onto the ship, spins the medium ring faster (90 degrees
            // per 0.2 seconds) and aims the missile at the ship. A miss keeps the slow spin and
            // aims at the crosshair.
            if (state == RevengeState.Succeeded)
            {
                crosshairBlinking = false;
                crosshairSmall.color = smallRed;

                HOTween.To(
                    crosshairObj.transform, 
                    0.7f, 
                    new TweenParms()
                    .Prop("position", SpaceshipPosition)
                );
                HOTween.To(
                    crosshairMedium.transform, 
                    0.7f, 
                    new TweenParms()
                    .Prop("position", SpaceshipPosition)
                    .Delay(0.2f)
                );
                HOTween.To(
                    crosshairMedium.transform, 
                    0.2f, 
                    new TweenParms()
                    .Prop("localRotation", new Vector3(0f, 0f, 90f), true)
                    .Ease(EaseType.Linear)
                    .Loops(-1, LoopType.Incremental)
                );

                finalMissileTargetPos = SpaceshipPosition;
            }
            else
            {
                HOTween.To(
                    crosshairMedium.transform, 
                    1f, 
                    new TweenParms()
                    .Prop("localRotation", new Vector3(0f, 0f, 90f))
                    .Ease(EaseType.Linear)
                    .Loops(-1, LoopType.Incremental)
                );
                finalMissileTargetPos = CrosshairPosition;
            }

            // Hides the fullscreen button until the next Show reactivates it.
            button.gameObject.SetActive(false);

            if (Done != null)
            {
                Done(state == RevengeState.Succeeded, finalMissileTargetPos);
            }
        }
    }
}

/*
 * Builds and runs the game's HUD. Awake instantiates the resource bars, player bar, notification,
 * island progress box, side bar and overlay from Resources, parents them under this object and
 * derives their show and hide positions from the tk2d camera extents. Start fills the bars;
 * Update, while automatic updates are enabled, animates balances, applies spin refills and
 * refreshes action bar badges. A popup stack lifts each pushed popup onto the UI layer and Modal
 * sorting layer, raises its sorting order above the previous top and moves it to a lower z than
 * the scene's box colliders. One shared overlay sits just behind the topmost modal popup, and a
 * modal push switches off the colliders of covered popups. Other members use objects that Awake
 * creates, and Instance returns the last manager to run Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System;
using UnityStandardAssets.ImageEffects;

public class UIManager : MonoBehaviour
{
    public ProgressBar goldDisplay;
    public ProgressBar energyDisplay;
    public ProgressBar gemsDisplay;

    /// <summary>
    /// Instantiated in Awake and moved between resourceBarShowPos and resourceBarHidePos by the
    /// show and hide tweens.
    /// </summary>
    private GameObject resourceBars;

    /// <summary>
    /// Positions are measured from the screen centre. With extents 10 by 6 the show position is
    /// (-5, 3), the top-left corner, and the hide position is (-5, 5), two units above it.
    /// </summary>
    private Vector3 resourceBarShowPos;
    private Vector3 resourceBarHidePos;

    private GameObject homeIslandBackground;
    private GameObject targetSelectBackground;
        
    public ActionBar ActionBar;

    public Overlay overlay;

    public SideBar SideBar;

    private GameObject spinner;

    private static UIManager instance;
    public static UIManager Instance { get { return instance; } }

    public CurrentPlayerStats currentPlayerBar;

    /// <summary>
    /// Both sit at 0.38 of the height. The hidden x is a whole width left of centre, half a width
    /// past the left edge used for showing.
    /// </summary>
    private Vector3 playerBarShowPos;
    private Vector3 playerBarHidePos;

    public BouncyNotification bouncyNotification;

    private Vector3 bouncyNotificationShowPos;

    private Vector3 bouncyNotificationHidePos;

    private bool automaticUIUpdatesEnabled;

    /// <summary>
    /// Popups in push order; the last one is the top of the stack.
    /// </summary>
    private List<GameObject> popups = new List<GameObject>();

    /// <summary>
    /// Index in popups of the lowest modal popup, or -1 when there is none; the overlay is shown
    /// while it is set.
    /// </summary>
    private int firstModalPopupIndex = -1;
    public bool IsModalPopupPresented { get { return firstModalPopupIndex != -1; } }

    /// <summary>
    /// Time.time of the last achievements and inbox badge refresh.
    /// </summary>
    private float lastBadgesUpdateTime = 0;

    public IslandProgressBox islandProgressBox;

    public TelnotixAnimationCurves animationCurves;

    private void Awake()
    {
        instance = this;
        // Updates start enabled, so Update refreshes the bars from the first frame.
        EnableAutomaticUIUpdates();

        homeIslandBackground = GameObject.Find("Sky/DaySky");
        targetSelectBackground = GameObject.Find("Sky/NightSky");

        resourceBarShowPos = new Vector3(-tk2dCamera.Instance.ScreenExtents.width / 2, tk2dCamera.Instance.ScreenExtents.height / 2);
        resourceBarHidePos = new Vector3(
                                    -tk2dCamera.Instance.ScreenExtents.width / 2,
                                    tk2dCamera.Instance.ScreenExtents.height / 2 + 2);

        playerBarShowPos = new Vector3(-tk2dCamera.Instance.ScreenExtents.width / 2, 0.38f * tk2dCamera.Instance.ScreenExtents.height);
        playerBarHidePos = new Vector3(-tk2dCamera.Instance.ScreenExtents.width, 0.38f * tk2dCamera.Instance.ScreenExtents.height);

        // Each HUD object below is a Resources prefab, instantiated and parented under this
        // manager, so it is destroyed along with it.
        animationCurves = ((GameObject)Instantiate(Resources.Load<GameObject>("UI/TelnotixAnimationCurves")))
            .GetComponent<TelnotixAnimationCurves>();
        animationCurves.transform.parent = transform;

        resourceBars = (GameObject)Instantiate(Resources.Load("UI/ResourceBars"));

        resourceBars.name = "ResourceBars";
        resourceBars.transform.parent = transform;
        resourceBars.transform.position = resourceBarShowPos;

        // These child names must match those inside the ResourceBars prefab; otherwise Find
        // returns null and GetComponent throws.
        goldDisplay = resourceBars.transform.Find("GoldBar").GetComponent<ProgressBar>();
        energyDisplay = resourceBars.transform.Find("EnergyBar").GetComponent<ProgressBar>();
        gemsDisplay = resourceBars.transform.Find("GemsBar").GetComponent<ProgressBar>();

        currentPlayerBar = ((GameObject)Instantiate(Resources.Load("UI/CurrentPlayerStats"))).GetComponent<CurrentPlayerStats>();
        currentPlayerBar.transform.parent = transform;
        // The player bar starts off screen, while the resource bars start shown.
        currentPlayerBar.transform.position = playerBarHidePos;

        bouncyNotification = ((GameObject)Instantiate(Resources.Load("UI/BouncyNotification"))).GetComponent<BouncyNotification>();
        bouncyNotification.transform.parent = transform;

        islandProgressBox = ((GameObject)Instantiate(Resources.Load("UI/IslandProgressBox"))).GetComponent<IslandProgressBox>();
        islandProgressBox.transform.parent = transform;
        // Kept inactive until ShowIslandProgressBox activates it.
        islandProgressBox.gameObject.SetActive(false);

        GameObject sideBarHolder = new GameObject("SideBar");
        sideBarHolder.transform.parent = transform;
        // With extents 10 by 6 the side bar holder sits at (5.1, 2.88), just past the half-width
        // used as the screen edge elsewhere here.
        sideBarHolder.transform.position = new Vector3(
                    0.51f * tk2dCamera.Instance.ScreenExtents.width,
                    0.48f * tk2dCamera.Instance.ScreenExtents.height);
        SideBar = sideBarHolder.AddComponent<SideBar>();
        SideBar.Show();

        GameObject overlayObject = (GameObject)Instantiate(Resources.Load("UI/Overlay"));
        overlayObject.transform.parent = transform;
        // The overlay stays inactive until a modal popup shows it or DisableUIInteractions turns
        // it on.
        overlayObject.SetActive(false);
        overlay = overlayObject.GetComponent<Overlay>();
    }

    private void Start()
    {
        // Values are set directly, so the bars begin at the current balances; later frames move
        // them through AnimatedValue.
        goldDisplay.Value = UserState.CurrentPlayer.goldBalance;
        energyDisplay.Value = UserState.CurrentPlayer.energyBalance;
        gemsDisplay.Value = UserState.CurrentPlayer.gemsBalance;
    }

    private void Update()
    {
        if (automaticUIUpdatesEnabled)
        {
            UpdateEnergy();
            UpdateSpins();
            
            gemsDisplay.AnimatedValue = UserState.CurrentPlayer.gemsBalance;
            UpdateGold();
            UpdateBadges();
        }
    }

    //this is called every update frame
    public void UpdateBadges()
    {
        //update spins badge
        int spinsBadge = UserState.CurrentPlayer.spinsBalance;
        // The spins badge is refreshed every frame; a balance of zero or less passes null instead
        // of a number.
        Instance.SetActionBarBadge(ActionButtonType.Spin, spinsBadge > 0 ? spinsBadge.ToString() : null);

        //these only need to be updated every half second
        if (Time.time - lastBadgesUpdateTime > 0.5f)
        {
            lastBadgesUpdateTime = Time.time;

            //update achievements badge
            int achievementsBadge = AchievementsManager.Instance.AchievementNotificationsCount - PlayerPrefs.GetInt("LastViewedAchievementNotificationsCount", 0);
            if (achievementsBadge > 0)
            {
                Instance.SetActionBarBadge(ActionButtonType.Achievements, achievementsBadge.ToString());
            }
            else
            {
                Instance.SetActionBarBadge(ActionButtonType.Achievements, null);
            }

            
            //update inbox badge
            int inboxBadge = 0;
            foreach (Boomlagoon.JSON.JSONValue inboxMessage in UserState.CurrentPlayer.inboxMessages)
            {
                int timestamp = inboxMessage.Obj.GetInt("timestamp");
                // A message counts when its timestamp is later than lastInboxReadTime, which reads
                // as 0 when never saved.
                if (timestamp > PlayerPrefs.GetInt("lastInboxReadTime"))
                {
                    inboxBadge++;
                }
            }
            Instance.SetActionBarBadge(ActionButtonType.Inbox, inboxBadge > 0 ? inboxBadge.ToString() : null);
        }

    }

    public void UpdateEnergy() {
        energyDisplay.AnimatedValue = UserState.CurrentPlayer.energyBalance;
    }

    public void UpdateSpins() {
        // Applies at most one refill per call. Because Update calls it each frame, a long gap is
        // caught up one interval per frame while the balance is below spinsMax and the refill time
        // is not ahead of server time. Example: refill time 1000, server time 1030, interval 60,
        // amount 1 and balance 2 give refill time 1060 and balance 3.
        int timeLeft = UserState.CurrentPlayer.spinsRefillTime - GameState.Instance.EstimatedServerTime;

        if (timeLeft <= 0 && UserState.CurrentPlayer.spinsBalance < GameConfig.Instance.spinsMax) {
            UserState.CurrentPlayer.spinsRefillTime += GameConfig.Instance.spinsRefillInterval;
            UserState.CurrentPlayer.spinsBalance += GameConfig.Instance.spinsRefillAmount;

            timeLeft = UserState.CurrentPlayer.spinsRefillTime - GameState.Instance.EstimatedServerTime;
        }
    }

    public void UpdateGold()
    {
        // Gold is rounded to the nearest whole number before display.
        goldDisplay.AnimatedValue = Mathf.RoundToInt(UserState.CurrentPlayer.goldBalance);
    }

    public void ShowHomeIslandBackground()
    {
        // The day sky is activated first so its fade-in is visible. The night sky is deactivated
        // only when its 0.7 second fade-out completes.
        homeIslandBackground.gameObject.SetActive(true);

        tk2dSprite daySkySprite = homeIslandBackground.GetComponent<tk2dSprite>();
        // A crossfade still running the other way is stopped, so its end does not hide this sky.
        daySkySprite.DOKill();
        daySkySprite.DOColor(new Color(1f, 1f, 1f, 1f), 0.7f);

        tk2dSprite nightSkySprite = targetSelectBackground.GetComponent<tk2dSprite>();
        nightSkySprite.DOKill();
        nightSkySprite.DOColor(new Color(1f, 1f, 1f, 0f), 0.7f).OnComplete(() =>
        {
            targetSelectBackground.gameObject.SetActive(false);
        });
    }

    public void ShowTargetSelectBackground()
    {
        // Mirror of ShowHomeIslandBackground with the two skies swapped.
        targetSelectBackground.gameObject.SetActive(true);

        tk2dSprite nightSkySprite = targetSelectBackground.GetComponent<tk2dSprite>();
        nightSkySprite.DOKill();
        nightSkySprite.DOColor(new Color(1f, 1f, 1f, 1f), 0.7f);

        tk2dSprite daySkySprite = homeIslandBackground.GetComponent<tk2dSprite>();
        daySkySprite.DOKill();
        daySkySprite.DOColor(new Color(1f, 1f, 1f, 0f), 0.7f).OnComplete(() =>
        {
            homeIslandBackground.gameObject.SetActive(false);
        });
    }

    public void ShowResourceBars()
    {
        // Killing the running move first keeps an earlier show or hide tween from fighting this
        // one.
        resourceBars.transform.DOKill();
        resourceBars.transform.DOMove(resourceBarShowPos, 0.5f).SetEase(Ease.OutCubic);
    }

    public void ShowSideBar()
    {
        SideBar.Show();
    }

    public void HideSideBar(float delay = 0.1f)
    {
        SideBar.Hide(delay);
    }

    public void AddSideBarItem(AbilityType abilityType)
    {
        SideBar.AddItem(abilityType);
    }

    public void AddSideBarItem(BuffType buffType)
    {
        SideBar.AddItem(buffType);
    }

    public void HideResourceBars()
    {
        resourceBars.transform.DOKill();
        resourceBars.transform.DOMove(resourceBarHidePos, 0.5f).SetEase(Ease.OutCubic);
    }

    /// <summary>
    /// Does nothing while no action bar exists, so badge updates before InitActionBar are skipped.
    /// </summary>
    public void SetActionBarBadge(ActionButtonType button, string value)
    {
        if (ActionBar == null)
        {
            return;
        }
        ActionBar.SetBadge(button, value);
    }

    /// <summary>
    /// Returns world positions for each resource: 0.6 units left of its bar, or 0.45 for XP and
    /// shield on the player bar. They use the shown bar positions even while the bars are hidden.
    /// An unlisted type gives Vector3.zero, and Spins needs an action bar.
    /// </summary>
    public Vector3 GetResourceDefaultTargetPosition(ResourceType resource)
    {
        if (resource == ResourceType.Energy)
        {
            return resourceBarShowPos + energyDisplay.transform.localPosition - new Vector3(0.6f, 0f);
        }
        else if (resource == ResourceType.Gems)
        {
            return resourceBarShowPos + gemsDisplay.transform.localPosition - new Vector3(0.6f, 0f);
        }
        else if (resource == ResourceType.Gold)
        {
            return resourceBarShowPos + goldDisplay.transform.localPosition - new Vector3(0.6f, 0f);
        }
        else if (resource == ResourceType.Spins)
        {
            return ActionBar.GetButtonPosition(ActionButtonType.Spin);
        }
        else if (resource == ResourceType.XP)
        {
            return playerBarShowPos + currentPlayerBar.xpBar.transform.localPosition + Vector3.left * 0.45f;
        }
        else if (resource == ResourceType.Shield)
        {
            return playerBarShowPos + currentPlayerBar.defenseScore.transform.localPosition + Vector3.left * 0.45f;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Sprite names per resource; an unlisted type gives an empty string.
    /// </summary>
    public static string GetResourceIcon(ResourceType resourceType)
    {
        switch (resourceType)
        {

            case ResourceType.Energy:
                return "energy_icon";
            case ResourceType.XP:
                return "level_star_bg";
            case ResourceType.Gems:
                return "gem_icon";
            case ResourceType.Gold:
                return "Coin Icon";
            case ResourceType.Spins:
                return "spins_icon";
            case ResourceType.Shield:
                return "shield_icon";
            default:
                return string.Empty;

        }
    }

    /// <summary>
    /// Any previous bar is dismissed first, so ActionBar always refers to the newest one; the old
    /// object is hidden and destroyed a second later.
    /// </summary>
    public ActionBar InitActionBar(ActionBar.ActionButtonHandlerDelegate handler, bool alignToCenter, float buttonScale, params ActionButtonType[] buttons)
    {
        DismissActionBar();
        GameObject holder = (GameObject)(Instantiate(Resources.Load("UI/ActionBar")));
        holder.transform.parent = transform;
        ActionBar = holder.GetComponent<ActionBar>();
        ActionBar.Init(handler, alignToCenter, buttonScale, buttons);
        return ActionBar;
    }

    public void DismissActionBar()
    {
        if (ActionBar != null)
        {
            ActionBar.Hide();
            Destroy(ActionBar.gameObject, 1f);
            ActionBar = null;
        }
    }

    public void ShowActionBar(bool tweenIn = true, float delay = 0.5f)
    {
        if (ActionBar != null)
        {
            ActionBar.Show(tweenIn, delay);
        }
    }

    public void HideActionBar()
    {
        if (ActionBar != null)
        {
            ActionBar.Hide();
        }
    }

    public BuyResourcesPopup GetBuyResourcesPopup()
    {
        GameObject buyResourcesPopup = Instantiate(Resources.Load("UI/BuyResourcesPopup")) as GameObject;
        return buyResourcesPopup.GetComponent<BuyResourcesPopup>();
    }

    public void EnableGameAreaBlur()
    {
        // Only the first BlurOptimized on the main camera or its children, inactive ones included,
        // is used; with none, nothing happens.
        BlurOptimized[] blurFilters
                            = Camera.main.gameObject.GetComponentsInChildren<BlurOptimized>(true);
        if (blurFilters.Length > 0)
        {
            // Killing by id stops a running DisableGameAreaBlur fade, whose completion would
            // otherwise switch the filter off after this fade-in.
            DOTween.Kill("blurTween");
            // If blur is already on (a fade-out may still run), it fades in from its current size
            // rather than from zero.
            if (!blurFilters[0].enabled)
            {
                blurFilters[0].enabled = true;
                blurFilters[0].blurSize = 0;
            }
            // Blur size goes linearly to 3.5 in 0.1 seconds.
            DOTween.To(() => blurFilters[0].blurSize, x => blurFilters[0].blurSize = x, 3.5f, 0.1f)
                    .SetEase(Ease.Linear)
                    .SetId("blurTween");
        }

    }

    public void DisableGameAreaBlur()
    {
        BlurOptimized blurFilter
                        = Camera.main.gameObject.GetComponent<BlurOptimized>();

        if (blurFilter != null)
        {
            // Blur size falls to 0 in 0.15 seconds, and the filter is disabled when it gets there.
            // The shared blurTween id lets EnableGameAreaBlur cancel this.
            DOTween.To(() => blurFilter.blurSize, x => blurFilter.blurSize = x, 0f, 0.15f)
                    .SetEase(Ease.Linear)
                    .OnComplete(() =>
                        {
                            blurFilter.enabled = false;
                        })
                    .SetId("blurTween");
        }
        else
        {
            Debug.LogError("no blur filter found");
        }
    }

    //this method is used to display a popup over the current page
    public void PushPopup(GameObject popup, bool modal, Action closeCallback = null)
    {
        // A modal push disables every collider of the popups already stacked, so among them only
        // the new popup takes input.
        if (modal)
        {
            foreach (GameObject popupGO in popups)
            {
                Collider[] popupColls
                            = popupGO.GetComponentsInChildren<Collider>(true);

                foreach (Collider coll in popupColls)
                {
                    coll.enabled = false;
                }
            }
        }

        //Assign the popup to the UI layer
        Transform[] transforms
                        = popup.GetComponentsInChildren<Transform>(true);
        foreach (Transform pTransform in transforms)
        {
            pTransform.gameObject.layer
                            = LayerMask.NameToLayer("UI");
        }

        //Bring all sprites to the modal layer
        tk2dBaseSprite[] spritesPop
                            = popup.GetComponentsInChildren<tk2dBaseSprite>(true);
        foreach (tk2dBaseSprite spritePop in spritesPop)
        {
            spritePop.GetComponent<Renderer>().sortingLayerName
                = "Modal";
        }

        //Bring all text meshes to the modal layer
        tk2dTextMesh[] textMeshesPop
            = popup.GetComponentsInChildren<tk2dTextMesh>(true);
        foreach (tk2dTextMesh textMeshPop in textMeshesPop)
        {
            textMeshPop.GetComponent<Renderer>().sortingLayerName
                = "Modal";
        }

        //find popup max sorting order in current page
        int currPopupMaxSortingOrder = 0;
        // With an empty stack the base order is 0. Otherwise it is the highest sorting order among
        // the top popup's sprites and text meshes.
        if (popups.Count > 0)
        {
            currPopupMaxSortingOrder = int.MinValue;
            tk2dBaseSprite[] spritesCurr
                                = popups[popups.Count - 1].GetComponentsInChildren<tk2dBaseSprite>(true);
            foreach (tk2dBaseSprite spriteCurr in spritesCurr)
            {
                currPopupMaxSortingOrder
                                = Mathf.Max(currPopupMaxSortingOrder, spriteCurr.SortingOrder);
            }
            tk2dTextMesh[] textMeshesCurr
                                = popups[popups.Count - 1].GetComponentsInChildren<tk2dTextMesh>(true);
            foreach (tk2dTextMesh textMeshCurr in textMeshesCurr)
            {
                currPopupMaxSortingOrder
                    = Mathf.Max(currPopupMaxSortingOrder, textMeshCurr.SortingOrder);
            }
        }

        //find popup min sorting order
        int newPopupMinSortingOrder = int.MaxValue;
        // A popup with no sprites or text keeps int.MaxValue here, so the distance below comes out
        // negative and nothing is raised.
        tk2dBaseSprite[] spritesPopup
                            = popup.GetComponentsInChildren<tk2dBaseSprite>(true);
        foreach (tk2dBaseSprite pSprite in spritesPopup)
        {
            newPopupMinSortingOrder
                            = Mathf.Min(newPopupMinSortingOrder, pSprite.SortingOrder);
        }
        tk2dTextMesh[] textMeshesPopup
            = popup.GetComponentsInChildren<tk2dTextMesh>(true);
        foreach (tk2dTextMesh textMeshPopup in textMeshesPopup)
        {
            newPopupMinSortingOrder
                = Mathf.Min(newPopupMinSortingOrder, textMeshPopup.SortingOrder);
        }

        //find depth of the closest collider
        BoxCollider[] closestColliders
            = FindObjectsOfType(typeof(BoxCollider)) as BoxCollider[];
        // FindObjectsOfType returns the active BoxColliders in the scene, the new popup's own
        // included. Starting at -1, the depth becomes the lowest z found, capped at -1, minus 1.
        // Colliders at z 0 and -3 give -4, so the popup goes to -4 and a modal overlay to -3.9.
        float newOverlayDepth = -1;

        for (int i = 0; i < closestColliders.Length; i++)
        {
            newOverlayDepth
                = Mathf.Min(newOverlayDepth,
                    closestColliders[i].transform.position.z);
        }
        newOverlayDepth -= 1;

        //find depth of the farthest popup collider
        float farthestColliderPopupDepth = float.MinValue;
        Collider[] colls
                        = popup.GetComponentsInChildren<Collider>(true);

        foreach (Collider coll in colls)
        {
            farthestColliderPopupDepth
                            = Mathf.Max(farthestColliderPopupDepth, coll.transform.position.z);
        }

        //animate overlay if it's a modal popup
        if (modal)
        {
            // The overlay takes the Modal layer one order above the previous top popup, so it
            // covers the older popups while the new one is raised above it.
            Instance.overlay.GetComponent<Renderer>().sortingLayerName
                    = "Modal";
            Instance.overlay.SortingOrder
                = currPopupMaxSortingOrder + 1;
            Instance.overlay.Depth
                = newOverlayDepth + 0.1f;
            // Only the first modal push shows the overlay and passes closeCallback. Later modal
            // pushes only move the overlay, and their callbacks, like those of non-modal pushes,
            // are not used.
            if (firstModalPopupIndex == -1)
            {
                firstModalPopupIndex = popups.Count;
                overlay.Show(true, 0.5f, closeCallback);
            }
        }

        //raise new popup sprites just enough to be above old popup ones
        int distance = currPopupMaxSortingOrder - newPopupMinSortingOrder;
        // Worked example: the previous top ends at order 10 and the new popup starts at 0, so
        // distance is 12 and the new popup's lowest order becomes 12, above the overlay at 11.
        distance += 2;//keep inbetween sprite layer for animations between popups
        // A popup already at least two orders above the top is left as it is, never lowered.
        if (distance > 0)
        {
            foreach (tk2dBaseSprite pSprite in spritesPopup)
            {
                pSprite.SortingOrder += distance;
            }
            foreach (tk2dTextMesh pTextMesh in textMeshesPopup)
            {
                pTextMesh.SortingOrder += distance;
            }
        }

        //position new popup just behind overlay
        popup.transform.position
            = new Vector3(popup.transform.position.x,
                        popup.transform.position.y,
                        newOverlayDepth);
        popups.Add(popup);
    }

    /// <summary>
    /// Removes the top popup from the stack without hiding or destroying its GameObject, which
    /// stays the caller's to dispose of.
    /// </summary>
    public void PopPopup()
    {
        if (popups.Count > 0)
        {
            popups.RemoveAt(popups.Count - 1);

            // When the removed popup was the lowest modal one, the overlay is hidden and the
            // colliders of every remaining popup are enabled again.
            if (popups.Count == firstModalPopupIndex)
            {
                overlay.Hide(null);
                firstModalPopupIndex = -1;

                foreach (GameObject popupGO in popups)
                {
                    Collider[] colls
                                    = popupGO.GetComponentsInChildren<Collider>(true);
                    foreach (Collider coll in colls)
                    {
                        coll.enabled = true;
                    }
                }
            }
            else if (firstModalPopupIndex != -1)
            {
                //Get current popup sorting order
                int currPopupMaxSortingOrder = 0;
                // Otherwise a modal popup is still below. The overlay is placed over the popup
                // under the new top (index Count - 2): one order above it and 0.1 lower in z than
                // its lowest collider. Only the new top's colliders are enabled. With a single
                // popup left, the defaults give order 1 and depth -1.1.
                if (popups.Count > 1)
                {
                    currPopupMaxSortingOrder = int.MinValue;
                    tk2dBaseSprite[] spritesCurr
                        = popups[popups.Count - 2].GetComponentsInChildren<tk2dBaseSprite>(true);
                    foreach (tk2dBaseSprite spriteCurr in spritesCurr)
                    {
                        currPopupMaxSortingOrder
                            = Mathf.Max(currPopupMaxSortingOrder, spriteCurr.SortingOrder);
                    }
                    tk2dTextMesh[] textMeshesCurr
                                        = popups[popups.Count - 2].GetComponentsInChildren<tk2dTextMesh>(true);
                    foreach (tk2dTextMesh textMeshCurr in textMeshesCurr)
                    {
                        currPopupMaxSortingOrder
                            = Mathf.Max(currPopupMaxSortingOrder, textMeshCurr.SortingOrder);
                    }
                }

                //Get current popup depth
                float currentPopupDepth = -1;
                if (popups.Count > 1)
                {
                    currentPopupDepth = float.MaxValue;
                    Collider[] colls
                                    = popups[popups.Count - 2].GetComponentsInChildren<Collider>(true);

                    foreach (Collider coll in colls)
                    {
                        currentPopupDepth
                            = Mathf.Min(currentPopupDepth, coll.transform.position.z);
                    }
                }

                //place overlay behind current popup
                overlay.SortingOrder
                    = currPopupMaxSortingOrder + 1;
                overlay.Depth
                    = currentPopupDepth - 0.1f;

                //enable colliders of current popup
                Collider[] collsCurr
                    = popups[popups.Count - 1].GetComponentsInChildren<Collider>(true);
                foreach (Collider collCurr in collsCurr)
                {
                    collCurr.enabled = true;
                }
            }
        }
    }

    public void ShowCurrentPlayerBar()
    {
        currentPlayerBar.transform.DOKill();
        // Slides the bar in over 0.6 seconds and starts the defense score's decay animation when
        // it arrives.
        currentPlayerBar.transform
                        .DOMove(playerBarShowPos, 0.6f)
                        .SetEase(Ease.OutBack)
                        .OnComplete(
                            currentPlayerBar.defenseScore.AnimateDecay
                        );
    }

    public void HideCurrentPlayerBar()
    {
        currentPlayerBar.transform.DOKill();
        currentPlayerBar.transform.DOMove(playerBarHidePos, 0.3f).SetEase(Ease.InBack);
    }

    public void ShowIslandProgressBox(bool ignoreLastUpgrade = false)
    {
        // The box is activated before Show because Awake leaves it inactive.
        islandProgressBox.gameObject.SetActive(true);
        islandProgressBox.Show(ignoreLastUpgrade);
    }

    public void HideIslandProgressBox()
    {
        islandProgressBox.Hide();
    }

    public void EnableShowBouncyNotification()
    {
        Debug.LogWarning("EnableShowBouncyNotification");
        bouncyNotification.EnableShow();
    }

    public void HideBouncyNotification()
    {
        bouncyNotification.DisableShow();
    }

    public void EnableAutomaticUIUpdates()
    {
        automaticUIUpdatesEnabled = true;
    }

    public void DisableAutomaticUIUpdates()
    {
        automaticUIUpdatesEnabled = false;
    }

    public void ShowModalSpinner()
    {
        // An existing, undestroyed spinner blocks a second one. A new spinner is pushed as a modal
        // popup, so it brings up the overlay when no modal popup is present.
        if (!spinner)
        {
            spinner = Instantiate(Resources.Load("UI/Spinner")) as GameObject;
            spinner.name = "Spinner";
            PushPopup(spinner, true);
        }
    }

    public void HideModalSpinner()
    {
        if (spinner)
        {
            // A popup pushed after the spinner stays; the spinner leaves the list from where it is.
            if (popups.IndexOf(spinner) == popups.Count - 1)
            {
                PopPopup();
            }
            else
            {
                popups.Remove(spinner);
            }
            // PopPopup destroys nothing, so the spinner object is destroyed here in both cases.
            Destroy(spinner);
            spinner = null;
        }
    }

    public void HideAll()
    {
        Debug.LogWarning("hide all");
        Instance.HideResourceBars();
        Instance.HideSideBar(0.1f);
        Instance.HideActionBar();
        Instance.HideCurrentPlayerBar();
        Instance.HideBouncyNotification();
    }

    public void DisableUIInteractions()
    {
        Debug.Log("DisableUIInteractions");
        //quick fix: disable renderer for the 1 frame gap
        //between disabling and enabling renderer when a popup is closed, so 
        //SaveStateUIEnablerAndDisabler 'Awake'/'OnEnable' correctly 
        //compute interactivity
        overlay.gameObject.SetActive(true);
        overlay.GetComponent<Renderer>().enabled = false;
    }

    public void EnableUIInteractions()
    {
        Debug.Log("EnableUIInteractions");
        // Undoes DisableUIInteractions: the overlay is deactivated and its renderer restored, so
        // it draws again when next activated.
        overlay.gameObject.SetActive(false);
        overlay.GetComponent<Renderer>().enabled = true;
    }

    public void ShowPopupUnderlay(float duration = 0.5f)
    {
        // Each call adds another object named PopupUnderlay. It starts transparent and fades to
        // half-opaque black, and SetUpdate(true) runs the tween on unscaled time, so a zero
        // timeScale does not stop it.
        GameObject underlay = Instantiate(Resources.Load<GameObject>("UI/PopupUnderlay")) as GameObject;
        underlay.GetComponent<tk2dSprite>().color = new Color(0, 0, 0, 0);
        underlay.name = "PopupUnderlay";
        underlay.transform.parent = transform;
        underlay.GetComponent<tk2dSprite>().DOColor(new Color(0, 0, 0, 0.5f), duration).SetEase(Ease.OutExpo).SetUpdate(true);
    }

    public void HidePopupUnderlay()
    {
        // Find looks only at direct children and takes the first match, so one underlay is removed
        // per call.
        Transform underlayTR = transform.Find("PopupUnderlay");
        if (underlayTR != null)
        {
            underlayTR.GetComponent<tk2dSprite>().DOColor(new Color(0, 0, 0, 0), 0.5f).SetEase(Ease.Linear).SetUpdate(true);
            // Destroyed at 0.6 seconds, after the 0.5 second fade has finished.
            Destroy(underlayTR.gameObject, 0.6f);
        }
    }

    public void SetActionBarAnimationCompleteOnboardingEventName(string eventName)
    {
        // Needs an action bar created by InitActionBar.
        ActionBar.OnAnimationCompleteOnboardingEventName = eventName;
    }
}

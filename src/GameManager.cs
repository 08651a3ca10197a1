/*
 * Switches the game between screens, with small payload classes carrying per-screen data into the
 * switch. GameManager is a MonoBehaviour singleton: Awake publishes the instance, initializes
 * onboarding and opens the island view, and Update advances GameState's estimated server time
 * every frame. GoToScreen refreshes the player bar's XP and defense text, records the requested
 * screen, then builds a fresh manager or prefab for it. Target and raid screens cast the payload
 * to their own subclass.
 */
using System;
using UnityEngine;

/// <summary>
/// Base payload type; GoToScreen accepts null for screens that need no data.
/// </summary>
public class ScreenData {
  public ScreenData() {}
}

public class RaidScreenData : ScreenData {
  public NetworkResponse networkResponse;
  public EnemyTarget target;
  public int targetIndex;
  public RaidScreenData() {}
}

public class TargetScreenData : ScreenData {
  public NetworkResponse networkResponse;
  public int targetIndex;
  public TargetScreenData() {}
}

public class GameManager : MonoBehaviour {
  private static GameManager instance;
  public static GameManager Instance { get { return instance; } }
  public IslandViewManager islandView { get; set; }

  public ScreenType currentScreen;

  private Roulette roulette;
  private TargetSelectManager targetSelect;
  private RaidManager raidManager;


  private void Awake() {
    // Instance stays null until this line runs, so it is assigned before onboarding and the island
    // view start.
    instance = this;

    OnboardingManager.Singleton.Init();
    GoToIslandView();
  }

  private void Update() {
    // Adds frame time so the estimated server time keeps moving between network responses.
    GameState.Instance.UpdateEstimatedServerTime();
  }

  /// <summary>
  /// Builds and shows another island view for the given user, passing false to Init and Show where
  /// GoToIslandView passes true. It replaces the islandView property and returns the IslandManager
  /// found among its children.
  /// </summary>
  public IslandManager GetNextPlanet(UserState userState) {
    GameObject islandObj = new GameObject("IslandViewManager");
    islandView = islandObj.AddComponent<IslandViewManager>();
    islandView.Init(userState, false);
    islandView.Show(false, false, 0.5f);
    return islandView.GetComponentInChildren <IslandManager>();
  }

  public void GoToScreen(ScreenType screenType, ScreenData screenData = null) {
    UIManager.Instance.EnableAutomaticUIUpdates();
    UIManager.Instance.currentPlayerBar.xpBar.UpdateXpForLocalPlayer(false);
    UIManager.Instance.currentPlayerBar.defenseScore.defenseText.UpdateText(UserState.CurrentPlayer.health.ToString());
    // Set before the switch, so it holds the requested type even when no case handles it.
    currentScreen = screenType;
    switch (screenType) {
      case ScreenType.IslandView:
        GoToIslandView();
        break;
      case ScreenType.TargetSelect:
        UIManager.Instance.ShowResourceBars();
        UIManager.Instance.ShowSideBar();
        GoToTargetSelect(screenData);
        break;
      case ScreenType.Raid:
        UIManager.Instance.HideResourceBars();
        UIManager.Instance.HideSideBar(0.1f);
        GoToRaidScreen(screenData);
        break;
      case ScreenType.Roulette:
        UIManager.Instance.ShowResourceBars();
        UIManager.Instance.ShowSideBar();

        // Loads and instantiates the roulette prefab on every visit; the field keeps only the
        // latest instance.
        roulette = ((GameObject)Instantiate(Resources.Load("Roulette/Roulette"))).GetComponent<Roulette>();
        roulette.Show();


        break;
      case ScreenType.Collection:
        UIManager.Instance.HideResourceBars();
        UIManager.Instance.HideSideBar(0.1f);

        GameObject collectionManagerObj = new GameObject("CollectionManager");
        CollectionManager collections = collectionManagerObj.AddComponent<CollectionManager>();
        collections.Show();
        break;
      case ScreenType.Pachinko:
      UIManager.Instance.HideResourceBars();
      UIManager.Instance.HideSideBar(0.1f);

      GameObject pachinkoObject = (GameObject)Instantiate(Resources.Load("Pachinko/PachinkoMachine"));
      Pachinko pachinko = pachinkoObject.GetComponent<Pachinko>();
      pachinko.Show();
      break;
    }
  }

  // DO VIEW STUFF

  private void GoToIslandView() {
    GameObject islandObj = new GameObject("IslandViewManager");
    islandView = islandObj.AddComponent<IslandViewManager>();
    islandView.Init(UserState.CurrentPlayer, true);
    islandView.Show(true, true, 0.5f);
  }

  private void GoToTargetSelect(ScreenData screenData) {
    GameObject targetSelectObj = new GameObject("TargetSelectManager");
    TargetSelectManager manager = targetSelectObj.AddComponent<TargetSelectManager>();
    targetSelect = manager;
    // The cast throws InvalidCastException if screenData is a non-null payload of another type,
    // while null is passed through unchanged. Show is handed to Utils.DelayedCall with a 0.7
    // delay.
    Utils.DelayedCall(transform, 0.7f, () => manager.Show((TargetScreenData)screenData));
  }

  private void GoToRaidScreen(ScreenData screenData) {
    // Keeps at most one raid manager by destroying the previous one's object before a new one is
    // created.
    if (raidManager != null) {
      Destroy(raidManager.gameObject);
    }
    GameObject raidObj = new GameObject("RaidManager");
    raidManager = raidObj.AddComponent<RaidManager>();
    raidManager.Init((RaidScreenData)screenData);

    // StartRaid is deferred through Utils.DelayedCall with a 1 delay, after Init has already
    // received the raid data.
    Utils.DelayedCall(transform, 1f, raidManager.StartRaid);
  }

  public void ShowIAPStore(ProductType productType, Action closeCallback = null) {
    StorePopup store = ((GameObject)Instantiate(Resources.Load("UI/StorePopup"))).GetComponent<StorePopup>();
    store.Show(productType, closeCallback);
  }
}

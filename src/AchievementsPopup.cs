/*
 * Builds the achievements popup as a scrolling list with three sections: collectable, active and
 * completed. The rows of each section are appended first, and its header is then inserted at the
 * index just before them. When a row is collected, that row slides to the position of the last row
 * while the rows below it slide up in a stagger. All rows are then destroyed and Show runs again
 * to rebuild the list. Awake marks the current notification count as viewed.
 */
using UnityEngine;
using DG.Tweening;

public class AchievementsPopup : MonoBehaviour {

  tk2dUIScrollableArea scrollableArea;
  tk2dUIItem closeButton;

  int collectibleItemsCount;
  tk2dUILayout collectibleItemsHeader;

  void Awake() {
    scrollableArea = transform.GetComponentInChildren<tk2dUIScrollableArea>();
    closeButton = transform.Find("CloseButton").GetComponent<tk2dUIItem>();
    closeButton.OnClick += CloseClicked;
    GetComponent<tk2dUIItem>().OnClick += CloseClicked;

    // Storing the current count as last viewed lets the difference between the two PlayerPrefs
    // values act as a count of unseen notifications.
    PlayerPrefs.SetInt("LastViewedAchievementNotificationsCount", AchievementsManager.Instance.AchievementNotificationsCount);
  }

  public void Show(bool animateCollect, bool animateProgress) {
    transform.position = new Vector3(0, tk2dCamera.Instance.ScreenExtents.height * 0.1f);

    int itemIndex = 0;
    int itemCount = 0;
    foreach (AchievementConfig config in GameConfig.Instance.achievementConfigs.Values) {
      // Collectable means visible, complete and not yet in the player's collected list.
      if (config.showCondition.Evaluate() && config.completionCondition.Evaluate() && !UserState.CurrentPlayer.collectedAchievements.Contains(config.id)) {
        itemCount++;
        AddItem(config, animateCollect, animateProgress);
      }
    }
    collectibleItemsCount = itemCount;
    if (itemCount > 0) {
      // itemIndex skips the header plus its rows. For example, with 2 collectable rows that header
      // goes to index 0, its rows fill 1 and 2, and the Active header is inserted at index 3.
      collectibleItemsHeader = AddSectionTitle("Missions To Collect", itemIndex);
      itemIndex += itemCount + 1;
    }

    itemCount = 0;
    foreach (AchievementConfig config in GameConfig.Instance.achievementConfigs.Values) {
      if (config.showCondition.Evaluate() && !config.completionCondition.Evaluate()) {
        itemCount++;
        // Active rows animate their progress bars only when there is no collectable section to
        // draw attention.
        AddItem(config, false, animateProgress && collectibleItemsCount == 0);
      }
    }
    if (itemCount > 0) {
      AddSectionTitle("Active Missions", itemIndex);
      itemIndex += itemCount + 1;
    }

    itemCount = 0;
    foreach (AchievementConfig config in GameConfig.Instance.achievementConfigs.Values) {
      if (config.showCondition.Evaluate() && UserState.CurrentPlayer.collectedAchievements.Contains(config.id)) {
        itemCount++;
        AddItem(config, false, false);
      }
    }
    if (itemCount > 0) {
      AddSectionTitle("Completed Missions", itemIndex);
    }

    scrollableArea.ContentLayoutContainer.Refresh();
  }

  void AddItem(AchievementConfig achievementConfig, bool animateCollect, bool animateProgressBar) {
    tk2dUILayout layout = ((GameObject) Instantiate(Resources.Load("UI/Achievements/AchievementItem"))).GetComponent<tk2dUILayout>();
    layout.name = "AchievementItem_" + achievementConfig.id;
    layout.GetComponent<AchievementItem>().Init(achievementConfig, animateCollect, animateProgressBar);
    layout.GetComponent<AchievementItem>().OnCollect += OnItemCollected;
    scrollableArea.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.FixedSizeLayoutItem());
  }

  tk2dUILayout AddSectionTitle(string title, int index) {
    tk2dUILayout layout = ((GameObject) Instantiate(Resources.Load("UI/Achievements/AchievementsSeperatorItem"))).GetComponent<tk2dUILayout>();
    layout.GetComponentInChildren<BasicTextLabel>().UpdateText(title, null);
    scrollableArea.ContentLayoutContainer.AddLayoutAtIndex(layout, tk2dUILayoutItem.FixedSizeLayoutItem(), index);
    return layout;
  }

  void OnItemCollected(AchievementItem item) {
    collectibleItemsCount--;

    tk2dUILayout itemLayout = item.GetComponent<tk2dUILayout>();
    int itemIndex = 0;
    // Finds the collected row's position in the layout list; if the row is not found, the index
    // stays 0.
    for (int i = 0; i < scrollableArea.ContentLayoutContainer.layoutItems.Count; i++) {
      if (scrollableArea.ContentLayoutContainer.layoutItems[i].layout == itemLayout) {
        itemIndex = i;
        break;
      }
    }

    int lastIndex = scrollableArea.ContentLayoutContainer.layoutItems.Count - 1;
    Vector3 lastItemPosition = scrollableArea.ContentLayoutContainer.layoutItems[lastIndex].layout.transform.localPosition;

    item.transform.DOLocalMove(lastItemPosition, 1f).SetDelay(1f).SetEase(Ease.OutSine);

    float maxDelay = 0;
    for (int i = itemIndex; i < scrollableArea.ContentLayoutContainer.layoutItems.Count; i++) {
      tk2dUILayout layout = scrollableArea.ContentLayoutContainer.layoutItems[i].layout;
      if (itemLayout != layout) {
        // Each row after the collected one moves up by the collected row's height. When that was
        // the last collectable row, it also moves by the header's height, with starts staggered by
        // 0.1 s after a 1 s wait.
        float deltaHeight = itemLayout.GetMaxBounds().y - itemLayout.GetMinBounds().y;
        if (collectibleItemsCount == 0) {
          deltaHeight += collectibleItemsHeader.GetMaxBounds().y - collectibleItemsHeader.GetMinBounds().y;
        }
        maxDelay = 1 + 0.1f * (i - itemIndex);
        layout.transform.DOLocalMove(new Vector3(0, deltaHeight, 0), 0.7f).SetRelative(true).SetDelay(1 + 0.1f * (i - itemIndex)).SetEase(Ease.OutSine);
      }
    }

    if (collectibleItemsCount == 0) {
      // Removes index 0 on the assumption that the collectable header is first in the list, then
      // destroys it after a second.
      scrollableArea.ContentLayoutContainer.layoutItems.RemoveAt(0);
      Destroy(collectibleItemsHeader.gameObject, 1);
    }

    // The teardown runs at maxDelay, when the last row's move begins, and then rebuilds the
    // sections from the current player state without animations.
    transform.DelayedCall(maxDelay, delegate() {
      while (scrollableArea.ContentLayoutContainer.layoutItems.Count > 0) {
        tk2dUILayout layout = scrollableArea.ContentLayoutContainer.layoutItems[0].layout;
        scrollableArea.ContentLayoutContainer.layoutItems.RemoveAt(0);
        Destroy(layout.gameObject);
      }

      Show(false, false);
    });
  }

  public void CloseClicked() {
    Utils.TweenButtonClicked(closeButton.transform);
    UIManager.Instance.HidePopupUnderlay();
    GameManager.Instance.islandView.Show(true, true, 0.7f);
    gameObject.SetActive(false);
    // Hidden at once but destroyed only after 5 seconds.
    Destroy(gameObject, 5f);
  }
}

/*
 * Builds a store popup listing purchasable items of one product type and slides it in from above.
 * Gem stores can also show a Facebook-connect item that grants gems. Buying goes through
 * IAPManager first, then to the server by product type, with a modal spinner shown between the two
 * steps. Close slides the popup away, destroys it, runs the caller's callback, and unsubscribes
 * the Facebook handlers that Show subscribed.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class StorePopup : MonoBehaviour {
	private bool dismissed;
	private string purchasedProductId;
	
	private tk2dUIScrollableArea scrollableArea;
	private tk2dUILayout fbConnectLayout;
	private System.Action closeCallback;
	private GameObject fbConnectButtonObj;
	
	public void Show(ProductType productType, System.Action closeCallback) {
		this.closeCallback = closeCallback;
		scrollableArea = GetComponentInChildren<tk2dUIScrollableArea>();
		
		bool iappingAvailable = true;
		
		// The connect item is offered only on the gem store and only while the player is not
		// connected.
		if (!UserState.CurrentPlayer.IsFBConnected && productType == ProductType.GemPack) {
			// create button
			fbConnectButtonObj = Instantiate(Resources.Load("UI/StoreFBConnectItem")) as GameObject;
			fbConnectLayout = fbConnectButtonObj.GetComponent<tk2dUILayout>();
			scrollableArea.ContentLayoutContainer.AddLayout(fbConnectLayout, tk2dUILayoutItem.FixedSizeLayoutItem());
			scrollableArea.ContentLayoutContainer.Refresh();
			
			fbConnectButtonObj.GetComponentInChildren<BasicTextLabel>().UpdateText(GameConfig.Instance.fbConnectGemReward + " Gems");
			tk2dUIItem fbConnectButton = fbConnectButtonObj.GetComponent<tk2dUIItem>();
			fbConnectButton.OnClick += FbConnect;
		}
		
		// Subscribed on every Show; Close removes these handlers.
		Singleton<FacebookConnect>.Instance.FbConnectSucceeded += OnFbConnectSucceeded;
		Singleton<FacebookConnect>.Instance.FbConnectFailed += OnFbConnectFailed;
		Singleton<FacebookConnect>.Instance.ServerFbConnectSucceeded += OnServerFbConnectSucceeded;
		Singleton<FacebookConnect>.Instance.ServerFbConnectFailed += OnServerFbConnectFailed;
		
		foreach(StoreItemConfig item in GameConfig.Instance.storeItems.Values) {
			// While iappingAvailable is set, items that IAPManager does not list are skipped.
			if (iappingAvailable && !Singleton<IAPManager>.Instance.storeItems.ContainsKey(item.productId)) {
				continue;
			}
			
			if (item.productType == productType) {
				GameObject itemObj = Instantiate(Resources.Load("UI/StoreItem")) as GameObject;
				
				tk2dUILayout layout = itemObj.GetComponent<tk2dUILayout>();
				scrollableArea.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.FixedSizeLayoutItem());
				scrollableArea.ContentLayoutContainer.Refresh();
				
				itemObj.transform.Find("ItemText").GetComponent<BasicTextLabel>().UpdateText(item.amount + " " + GameConfig.Instance.strings["StoreItemName" + productType]);
				itemObj.transform.Find("Icon").GetComponent<tk2dSprite>().SetSprite(GameConfig.Instance.strings["StoreItemIconName" + productType]);
				
				
				tk2dUIItem button = itemObj.GetComponent<tk2dUIItem>();
				// The product id is stored as the object's name; BuyItem reads it back from
				// gameObject.name.
				button.name = item.productId;
				
				BasicTextLabel buyButtonTextLabel = itemObj.transform.Find("BuyButton").GetComponentInChildren<BasicTextLabel>();
				if (iappingAvailable) {
					if (Singleton<IAPManager>.Instance.storeItems.ContainsKey(item.productId)) {
						buyButtonTextLabel.UpdateText(string.Format("{0:0.00}", Singleton<IAPManager>.Instance.storeItems[item.productId].priceNumber));
						button.OnClickUIItem += BuyItem;
					} else {
						buyButtonTextLabel.UpdateText("N/A");
					}
				} else {
					buyButtonTextLabel.UpdateText("Buy");
					button.OnClickUIItem += BuyItem;
				}
				
				if (item.badgeText != null && item.badgeText != string.Empty) {
					itemObj.transform.Find("badge").GetComponentInChildren<tk2dTextMesh>().text = item.badgeText;
				} else {
					itemObj.transform.Find("badge").gameObject.SetActive(false);
				}
				
				
			}
		}
		
		GetComponent<tk2dUIItem>().OnClick += Close;

		transform.Find("CloseButton").GetComponent<tk2dUIItem>().OnClick += Close;

		// Starts one screen-height above, then tweens X and Y separately back to zero.
		transform.Translate(Vector3.up * tk2dCamera.Instance.ScreenExtents.height);
		HOTween.To(transform, 1, new TweenParms().Prop("position", new PlugVector3X(0f)).Ease(EaseType.EaseOutExpo));
        HOTween.To(transform, 1, new TweenParms().Prop("position", new PlugVector3Y(0f)).Ease(EaseType.EaseOutExpo));
        
		UIManager.Instance.PushPopup(gameObject, true);
		
		GameOpsUtils.ReportEvent("store_popup", "product_type", productType.ToString());
	}
	
	private void BuyItem(tk2dUIItem item) {
		Singleton<IAPManager>.Instance.PurchaseItem(item.gameObject.name, BuyItemInStoreCompleted);
		
		GameOpsUtils.ReportEvent("button_clicked", "button", "store_item", "product_id", item.gameObject.name);
	}
	
	private void BuyItemInStoreCompleted(string productId) {
		// Kept so that the later server-result event can report which product it was.
		purchasedProductId = productId;
		
		StoreItemConfig sic = GameConfig.Instance.storeItems[productId];
		switch (sic.productType) {
		case ProductType.GemPack:
			Singleton<NetworkManager>.Instance.BuyGems(productId, BuyItemInServerCompleted);
			break;
		case ProductType.SpinsPack:
			Singleton<NetworkManager>.Instance.BuySpins(productId, BuyItemInServerCompleted);
			break;
		}
		
		GameOpsUtils.ReportEvent("store_purchase_complete", "product_id", productId);
		
		// Stays up until BuyItemInServerCompleted hides it.
		UIManager.Instance.ShowModalSpinner();
	}
	
	private void BuyItemInServerCompleted(NetworkResponse response) {
        if (response.IsSuccessful) {
			Close();
        } else {
			ErrorMessage.Display("Error", response.FailureReason, null);
        }
		
		Dictionary<string, object> eventParams = new Dictionary<string, object>();
		eventParams["success"] = response.IsSuccessful;
		eventParams["reason"] = response.IsSuccessful ? string.Empty : response.FailureReason;
		eventParams["product_id"] = purchasedProductId;
		GameOpsUtils.ReportEvent("store_purchase_received", eventParams);
		
		UIManager.Instance.HideModalSpinner();
	}
	
	private void FbConnect() {
		Utils.TweenButtonClicked(fbConnectButtonObj.transform);
		
		Singleton<FacebookConnect>.Instance.InitiateFbConnect();
	}
	
	private void OnFbConnectSucceeded() {
		// The connect item is removed as soon as the client connects; OnServerFbConnectFailed puts
		// it back.
		scrollableArea.ContentLayoutContainer.RemoveLayout(fbConnectLayout);
		fbConnectLayout.gameObject.SetActive(false);
	}
	
	private void OnFbConnectFailed() {
		ErrorMessage.Display("Error", "Couldn't connect to Facebook. Please try again.");
	}
	
	private void OnServerFbConnectSucceeded(bool gemsGiven) {
		if (gemsGiven) {
			ResourceParticleSpawner.SpawnResourceParticles(
				ResourceType.Gems,
				GameConfig.Instance.fbConnectGemReward,
				fbConnectLayout.transform.position,
				UIManager.Instance.GetResourceDefaultTargetPosition(ResourceType.Gems),
				0,
				1,
				1);
		}
	}
	
	private void OnServerFbConnectFailed() {
		fbConnectLayout.gameObject.SetActive(true);
		// Re-adds the layout that OnFbConnectSucceeded removed, so the player can retry.
		scrollableArea.ContentLayoutContainer.AddLayout(fbConnectLayout, tk2dUILayoutItem.FixedSizeLayoutItem());
		ErrorMessage.Display("Error", "Couldn't connect to Facebook. Please try again.");
	}
	
	private void Close() {
		// Guards against a second close from the background or close button repeating the
		// callback, PopPopup and event.
		if (!dismissed) {
			dismissed = true;
			HOTween.To(transform, 1, new TweenParms().Prop("position", Vector3.up * tk2dCamera.Instance.ScreenExtents.height).Ease(EaseType.EaseOutExpo).OnComplete(() => {
		        Destroy(gameObject);
		     }));

			if (closeCallback != null) {
				closeCallback();
			}
			
			UIManager.Instance.PopPopup();
			GameOpsUtils.ReportEvent("button_clicked", "button", "store_closed");
		}

		// These handlers are removed on every call, even when the popup was already dismissed.
		Singleton<FacebookConnect>.Instance.FbConnectSucceeded -= OnFbConnectSucceeded;
		Singleton<FacebookConnect>.Instance.FbConnectFailed -= OnFbConnectFailed;
		Singleton<FacebookConnect>.Instance.ServerFbConnectSucceeded -= OnServerFbConnectSucceeded;
		Singleton<FacebookConnect>.Instance.ServerFbConnectFailed -= OnServerFbConnectFailed;
	}
}

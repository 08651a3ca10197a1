/*
 * Connects the store plugin's events to the game: fetching product details, buying products and
 * consuming purchases. Awake subscribes the handlers, and GetProducts asks for details of every
 * product id in GameConfig.storeItems, so GameConfig must be initialized first. Received products
 * fill storeItems and, if none arrive, the request is retried after three seconds. A purchase
 * saves one callback, keeps AppStateManager from rebooting while the store is open, and consumes
 * the bought product after the callback runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using System.Text;
using System;

public class IAPManager : Singleton<IAPManager>
{
    public Dictionary<string, StoreItem> storeItems;

    /// <summary>
    /// True while a consume request is outstanding; cleared by OnConsumeCompleted.
    /// </summary>
    bool consumeInProgress;

    /// <summary>
    /// Only one callback is held; a second PurchaseItem call replaces the first.
    /// </summary>
    Action<string> purchaseCallback;

    public static void Init() {
        Debug.LogWarning("TINY::IAPManager::Init (static)");
        Instance.init();
    }

    void init() {
        Debug.LogWarning("TINY::IAPManager::Init");
    }

	void Awake()
	{
        Debug.Log("TINY::IAPManager::Awake");
		GameOpsExtras.EventManager.IAPProductsInfoReceivedEvent += OnProductInfoReceived;
		GameOpsExtras.EventManager.IAPProductsInfoErrorEvent += OnProductInfoFailed;
		GameOpsExtras.EventManager.IAPMakePurchaseSucceededEvent += OnPurchaseSuccessful;
		GameOpsExtras.EventManager.IAPMakePurchaseFailureEvent += OnPurchaseFailed;
		GameOpsExtras.EventManager.IAPInitSucceededEvent += OnIAPInitSuccess;
		GameOpsExtras.EventManager.IAPInitFailureEvent += OnIAPInitFailed;		
		// Consume failure and success both go to OnConsumeCompleted, so the in-progress flag
		// clears either way.
		GameOpsExtras.EventManager.IAPConsumePurchaseFailureEvent += OnConsumeCompleted;
        GameOpsExtras.EventManager.IAPConsumePurchaseSucceededEvent += OnConsumeCompleted;

        storeItems = new Dictionary<string, StoreItem>();

        consumeInProgress = false;
	}

    public void OnIAPInitSuccess(string message)
    {
        Debug.Log("TINY::IAPManager::OnIAPInitSuccess > " + message);
    }

	public void OnIAPInitFailed(string message)
	{
        Debug.Log("TINY::IAPManager::OnIAPInitFailed > " + message);
	}

    /// <summary>
    /// Coroutine form used for retries: waits delay seconds of scaled time, then sends the request
    /// again.
    /// </summary>
    IEnumerator GetProducts(float delay)
    {
        yield return new WaitForSeconds(delay);
        GetProducts();
    }

	public void GetProducts()
	{
        Debug.Log("TINY::IAPManager::GetProducts");

        var productIds = new List<string>();

        StringBuilder fetch = new StringBuilder();

        // Product ids come from the configured store item keys, which GameConfig keys by
        // productId.
        foreach (string itemId in GameConfig.Instance.storeItems.Keys)
        {
            productIds.Add(itemId);
            fetch.Append(itemId + " ");
        }
        Debug.Log("TINY::IAPManager::GetProducts > productIds: " + fetch.ToString());
        GameOpsExtras.InAppPurchase.GetProductsInfo(productIds.ToArray(), true);
	}

    void OnProductInfoReceived(string infoJSON)
	{
        Debug.Log("TINY::IAPManager::OnProductInfoReceived > products information received: " + infoJSON);

        // Replaces the dictionary on each reply, so products missing from a later reply are
        // dropped.
        storeItems = new Dictionary<string, StoreItem>();

        var json = JSONObject.Parse(infoJSON);

        var detailsJson = json.GetObject("details");

        foreach (KeyValuePair<string, JSONValue> entry in detailsJson) {
            JSONObject productJson = entry.Value.Obj;
            
            var item = new StoreItem();

            item.productId = productJson.GetString("productId");
            item.title = productJson.GetString("title");
            item.description = productJson.GetString("description");
            item.priceString = productJson.GetString("price");
            item.priceNumber = productJson.GetFloat("priceNumber");
            item.currencyCode = productJson.GetString("currencyCode");

            storeItems[item.productId] = item;
            // Asks to consume each listed product; while one consume is outstanding the later
            // calls are skipped, so only the first product is requested per reply.
            ConsumePurchase(item.productId);
            Debug.Log("TINY::IAPManager::OnProductInfoReceived > product: " + productJson.ToString());
        }

        if (storeItems.Count == 0) {
            // An empty reply schedules another request after 3 seconds, and this repeats for as
            // long as replies come back empty.
            StartCoroutine(GetProducts(3f));
        }
	}
	
	void OnProductInfoFailed(string error)
	{
        Debug.Log("TINY::IAPManager::OnProductInfoReceived > Error fetching products " + error);
	}
	
	void ConsumePurchase(string productId)
	{
        // Only one consume request is outstanding at a time; an exception from the plugin is
        // logged and leaves the flag set.
        if (!consumeInProgress) {
            consumeInProgress = true;
            try {
                GameOpsExtras.InAppPurchase.ConsumePurchase(productId);
            } catch (Exception e) {
                ErrorHandler.HandleLog(e.Message, e.StackTrace, LogType.Exception);
            }
        }
	}

    public void PurchaseItem(string productId, Action<string> callback)
    {   
        Debug.Log("TINY::IAPManager::PurchaseItem > productId: " + productId);
        this.purchaseCallback = callback;
        // Set before the store opens, so the app pausing for the purchase screen does not reload
        // the game on return.
        AppStateManager.Instance.rebootOnResume = false;
        GameOpsExtras.InAppPurchase.MakePurchase(productId);
    } 

    void OnPurchaseSuccessful(string purchaseJSON)
    {
        Debug.Log("TINY::Purchase Successful " + purchaseJSON);

        AppStateManager.Instance.rebootOnResume = true;

        var json = JSONObject.Parse(purchaseJSON);
        string productId = json.GetString("productId");
        // The game is told of the product before it is consumed.
        purchaseCallback.Invoke(productId);
        ConsumePurchase(productId);
    }

    void OnPurchaseFailed(string error)
    {
        Debug.Log("TINY::Error making purchase " + error);        
        // Restores rebooting on resume after a failed purchase, as the success path does.
        AppStateManager.Instance.rebootOnResume = true;
    }

    void OnConsumeCompleted(string msg)
    {
        consumeInProgress = false;
    }
}

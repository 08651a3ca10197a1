/*
 * Popup that offers to pay gems for missing gold and energy. Init clamps the shortfalls, shows
 * them, works out the gem price from the current island's conversion rates, wires the buttons and
 * pushes the popup onto the UI popup stack. The buy button either sends a purchase request or
 * opens the gem store. The reply reports an analytics event and then closes the popup, running the
 * completion callback first on success or showing an error afterwards on failure. The
 * buttonsEnabled flag controls both buying and closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class BuyResourcesPopup : MonoBehaviour 
{
	public int MissingGold { get; private set; }
	public int MissingEnergy { get; private set; }
	public int MissingSpins { get; private set; }
	public int GemsRequired { get; private set; }
	
	private Action buyResourcesCompleteCallback;
	private Action buyResourcesCanceledCallback;
	/// <summary>
	/// False until Init finishes, false while a purchase is pending, and set to false by Close.
	/// Because of this, the popup is popped and destroyed only once.
	/// </summary>
	private bool buttonsEnabled = false;
	private Transform buyButton;
	
	public void InitForMissingResources(int missingGold, int missingEnergy, Action buyResourcesCompleteCallback, Action buyResourcesCanceledCallback = null)
	{
		this.buyResourcesCompleteCallback = buyResourcesCompleteCallback;
		this.buyResourcesCanceledCallback = buyResourcesCanceledCallback;
		
		// Negative shortfalls are treated as zero.
		this.MissingGold = Mathf.Max(missingGold, 0);
		this.MissingEnergy = Mathf.Max(missingEnergy, 0);
		this.MissingSpins = 0; // deprecated
		
		transform.Find("SpinsAmount").gameObject.SetActive(false);
		GameObject missingGoldObject = transform.Find("MissingGold").gameObject;
		GameObject missingEnergyObject = transform.Find("MissingEnergy").gameObject;
		
		// if missing only one resource, center it
		if (MissingGold == 0) {
			missingGoldObject.SetActive(false);
			// Centres the remaining row on world y 0 and keeps its x. The two-argument constructor
			// also sets z to 0.
			missingEnergyObject.transform.position = new Vector3(missingEnergyObject.transform.position.x, 0f);
			missingEnergyObject.GetComponentInChildren<tk2dTextMesh>().text = MissingEnergy.ToString();
			transform.Find("TitleText").GetComponent<tk2dTextMesh>().text = GameConfig.Instance.strings["BuyResourcesTitleNotEnoughEnergy"];
		}
		else if (MissingEnergy == 0) {
			missingEnergyObject.SetActive(false);
			missingGoldObject.transform.position = new Vector3(missingGoldObject.transform.position.x, 0f);
			missingGoldObject.GetComponentInChildren<tk2dTextMesh>().text = Utils.NumberToShortString(missingGold);
			transform.Find("TitleText").GetComponent<tk2dTextMesh>().text = GameConfig.Instance.strings["BuyResourcesTitleNotEnoughGold"];
		}
		else {
			missingGoldObject.GetComponentInChildren<tk2dTextMesh>().text = Utils.NumberToShortString(missingGold);
			missingEnergyObject.GetComponentInChildren<tk2dTextMesh>().text = missingEnergy.ToString();
			transform.Find("TitleText").GetComponent<tk2dTextMesh>().text = GameConfig.Instance.strings["BuyResourcesTitleNotEnoughResources"];
		}
		transform.Find("MessageText").GetComponent<tk2dTextMesh>().text = GameConfig.Instance.strings["BuyResourcesMessage"];
			
		// Rounds up any fractional gem price. For example, with rates of 0.01 per gold and 0.5 per
		// energy, 250 gold and 3 energy cost 2.5 + 1.5 = 4 gems, while 251 gold gives 4.01 and so
		// 5 gems.
		this.GemsRequired = Mathf.CeilToInt(UserState.CurrentPlayer.currIslandConfig.gemConversionRates[ResourceType.Gold] * this.MissingGold + 
			UserState.CurrentPlayer.currIslandConfig.gemConversionRates[ResourceType.Energy] * this.MissingEnergy);
		
		buyButton = transform.Find("BuyButton");
		buyButton.Find("BuyButtonText").GetComponent<tk2dTextMesh>().text = GemsRequired.ToString();
		buyButton.GetComponent<tk2dUIItem>().OnClick += BuyResources;
		
		transform.Find("CloseButton").GetComponent<tk2dUIItem>().OnClick += CloseButtonClicked;

		// CloseButtonClicked is also passed to the popup stack, so it takes the same cancel path
		// as the close button.
		UIManager.Instance.PushPopup(gameObject, true, CloseButtonClicked);
		// Clicks are accepted only from here on, after every label and handler is set.
		buttonsEnabled = true;
	
		GameOpsUtils.ReportEvent("buy_resources_popup",  EventParams());
	}

    void BuyResources()
    {
        if (buttonsEnabled)
		{
			// With enough gems, buttons are disabled until the reply arrives. Otherwise the gem
			// store opens and this popup stays up. The click animation and the event report run in
			// both cases.
			if (this.GemsRequired <= UserState.CurrentPlayer.gemsBalance)
			{
				// buy
				this.buttonsEnabled = false;
				// MissingSpins is always zero here.
				Singleton<NetworkManager>.Instance.BuyResources(this.MissingGold, this.MissingSpins, this.MissingEnergy, BuyResourcesCompleted);
			} 
			else 
			{
				// show gem store
				
				GameManager.Instance.ShowIAPStore(ProductType.GemPack);
			}
			
			Utils.TweenButtonClicked(buyButton);		
			var eventParams = EventParams();
			eventParams["button"] = "buy_resources";
			GameOpsUtils.ReportEvent("button_clicked", eventParams);
		}
    }
	
	void CloseButtonClicked()
	{
		// While a purchase is pending its reply closes the popup, so nothing is cancelled.
		if (buttonsEnabled && buyResourcesCanceledCallback != null)
			buyResourcesCanceledCallback();
		
		Close();
	}

	void Close()
	{
		Debug.Log("Close() buttonsEnabled: " + buttonsEnabled);
		// Does nothing while a purchase is pending or after the popup has already closed.
		if (buttonsEnabled)
		{
			buttonsEnabled = false;
			UIManager.Instance.PopPopup();
			Destroy(this.gameObject);
			MasterAudio.PlaySoundAndForget("Button Click");
			var eventParams = EventParams();
			eventParams["button"] = "buy_resources_close";
			GameOpsUtils.ReportEvent("button_clicked", eventParams);
		}
	}
	
	/// <summary>
	/// Every reply is reported, including the failure reason.
	/// </summary>
	void BuyResourcesCompleted(NetworkResponse response)
	{
		var eventParams = EventParams();
		eventParams["success"] = response.IsSuccessful;
		eventParams["reason"] = response.IsSuccessful ? string.Empty : response.FailureReason;
		GameOpsUtils.ReportEvent("buy_resources", eventParams);
			
		// Re-enabled first because Close acts only while the buttons are enabled.
		this.buttonsEnabled = true;
		if (response.IsSuccessful)
		{
			// On success, the caller's callback runs before the popup is removed.
			if (buyResourcesCompleteCallback != null)
				buyResourcesCompleteCallback();
			
			Close();
		}
		else
		{
			// On failure, the popup closes and then the error message is shown.
			Close();
			ErrorMessage.Display("Error", response.FailureReason);
		}
	}
	
	/// <summary>
	/// A fresh dictionary of the current shortfalls and price is built for each event, so callers
	/// can add keys without affecting other events.
	/// </summary>
	Dictionary<string, object> EventParams()
	{
		var result = new Dictionary<string, object>();
		result["missing_gold"] = MissingGold;
		result["missing_energy"] = MissingEnergy;
		result["missing_spins"] = MissingSpins;
		result["gems_required"] = GemsRequired;
		return result;
	}
}

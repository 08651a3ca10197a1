/*
 * Bubble offering to heal the creature for energy. The cost is the wound count times the per-wound
 * energy cost. With too little energy, a buy-resources popup opens with OnHealClicked as its
 * completion callback, so the heal is tried again after the purchase. The healClicked flag blocks
 * repeat requests until the reply comes back.
 */
using UnityEngine;
using DG.Tweening;


public class CreatureHealBubble : MonoBehaviour 
{
	private tk2dUIItem healButton;
	private bool healClicked;
	
	public void Show()
	{
		healButton = GetComponentInChildren<tk2dUIItem>();
		// The bubble is reused, so the handler is taken off before it is added again.
		healButton.OnClick -= OnHealClicked;
		healButton.OnClick += OnHealClicked;
		
		// For example, 3 wounds at 20 energy each gives a cost of 60.
		int healCost = UserState.CurrentPlayer.creatureWoundCount * GameConfig.Instance.creatureHealEnergyCost;
		transform.Find("UpgradeButton/PriceText").GetComponent<BasicTextLabel>().UpdateText(healCost.ToString());
		
		transform.localScale = Vector3.zero;
		DOTween.Kill(transform, false);
		transform.DOScale((Vector3.one) * 1.5f, 0.5f).SetEase(Ease.OutElastic, 0.6f, 0.3f);
	}
	
	public void Hide()
	{
		DOTween.Kill(transform, false);
		transform.DOScale((Vector3.zero), 0.3f).SetEase(Ease.OutCubic);
	}
	
	void OnHealClicked()
	{
		if (healClicked) return;
		
		int healCost = UserState.CurrentPlayer.creatureWoundCount * GameConfig.Instance.creatureHealEnergyCost;
		Utils.TweenButtonClicked(healButton.transform);
		
		if (UserState.CurrentPlayer.energyBalance < healCost)
		{
			BuyResourcesPopup buyResourcesPopup = UIManager.Instance.GetBuyResourcesPopup();
			// Asks only for the shortfall. A balance of 45 against a cost of 60 asks for 15
			// energy.
			buyResourcesPopup.InitForMissingResources(0, healCost - UserState.CurrentPlayer.energyBalance, OnHealClicked);
		}
		else
		{
			healClicked = true;
			Singleton<NetworkManager>.Instance.HealCreature(OnCreatureHealed);
		}

	}
	
	void OnCreatureHealed(NetworkResponse response)
	{
		// Cleared on every reply. After a failure, the bubble stays open so the player can try
		// again.
		healClicked = false;
		if (response.IsSuccessful)
		{
			// heal creature
			
			GameManager.Instance.islandView.islandManager.creature.Heal(UserState.CurrentPlayer);
			
			Hide();
		}
	}
	
}

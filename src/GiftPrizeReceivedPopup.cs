/*
 * A popup that announces a gift prize described by a JSON object. For buff prizes, Show adds a
 * BuffItem icon, a timer or a count of uses, and title and description text, then pushes itself
 * onto UIManager's popup stack and scales in. Hide is reached from the close button or from
 * UIManager. It runs OnCloseCallback, adds the buff to the side bar, pops and destroys the popup,
 * and re-enables automatic UI updates after a delay unless the prize came from the roulette. Gold
 * multiplier prizes also send gold particles toward the gold bar.
 */
using UnityEngine;
using Boomlagoon.JSON;
using Holoville.HOTween;
using System;

public class GiftPrizeReceivedPopup : MonoBehaviour
{
	GameObject closeButton;
	PrizeType prizeType;
	BuffType? buffType = null;
	bool roulette;
	
	public Action OnCloseCallback;
	
	void Awake()
	{	
		transform.position = new Vector3(0, 0, 0);
		closeButton = transform.Find("CloseButton").gameObject;
		closeButton.GetComponent<tk2dUIItem>().OnClick += CloseClicked;
	}
	
 	void CloseClicked()
	{
		Utils.TweenButtonClicked(closeButton.transform);
		MasterAudio.PlaySoundAndForget("Button Click");
		Hide();
	}
	
    public void Show(JSONObject prizeObject, bool roulette)
	{
        this.roulette = roulette;
        
		var prizeTitle = string.Empty;
		var prizeDescription = string.Empty;
		var typeString = prizeObject.GetString("prizeType");
		// Enum.Parse throws if the prizeType string does not name a PrizeType member.
		prizeType = (PrizeType)Enum.Parse(typeof(PrizeType), typeString);

        // Prize types outside the listed buff cases leave the title and description empty and
        // buffType null, so Hide adds no side bar item.
        switch(prizeType)
        {
            case PrizeType.StealBonusBuff:
            case PrizeType.DefensiveBonusBuff:
            case PrizeType.RouletteMultiplierBuff:
            case PrizeType.XpMultiplierBuff:
            case PrizeType.AttackRatingIncrementBuff:
            case PrizeType.DefenseRatingNoDecayBuff:
            case PrizeType.GoldBalanceMultiplierBuff:
                // The buff name comes from the prize type with "Buff" removed; for example,
                // "XpMultiplierBuff" becomes "XpMultiplier".
                buffType = (BuffType)Enum.Parse(typeof(BuffType), typeString.Replace("Buff", String.Empty));
				
				BuffItem buffItem = (Instantiate(Resources.Load("UI/CreatureStats/BuffItem")) as GameObject).GetComponent<BuffItem>();
                buffItem.Init(buffType.Value);
                buffItem.updateTimer = false;
                buffItem.transform.parent = transform;
                buffItem.transform.localScale = Vector3.one;
                buffItem.transform.localPosition = new Vector3(-0.95f, 0.9f);
					
                int prizeDuration = prizeObject.GetInt("prizeDuration");
                // Integer division truncates, so 5400 seconds gives 1 hour.
                var prizeDurationHours = prizeDuration / 3600;
				
                int prizeUses = prizeObject.GetInt("prizeUses");

                // With neither a duration nor a count of uses, the timer is hidden; when both are
                // set, the duration is shown.
                if(prizeDuration == 0 && prizeUses == 0)
                {
                    buffItem.HideTimer();
                }
                else
                {
                    buffItem.UpdateTimer(prizeDuration > 0 ? Utils.SecondsToTimerString(prizeDuration, false) : prizeUses.ToString());
                }

                float prizeAmount = prizeObject.GetFloat("prizeAmount");
                // A fractional amount becomes a whole percent; for example, 0.25 becomes 25.
                int roundedPercent = (int)Mathf.Round(prizeAmount * 100f);
                prizeDescription = BuffTypeMethods.GetDescription(buffType.Value, prizeDurationHours, prizeUses, roundedPercent, prizeAmount);
                prizeTitle = BuffTypeMethods.GetTitle(buffType.Value);
                break;
        }

        transform.Find("PrizeDescription").GetComponent<tk2dTextMesh>().text = prizeDescription;
        transform.Find("PrizeTitle").GetComponent<tk2dTextMesh>().text = prizeTitle;
		
		transform.localScale = Vector3.zero;
        UIManager.Instance.PushPopup(gameObject, true, Hide);
		HOTween.To(transform, 0.3f,
				new TweenParms()
				.Prop("localScale", Vector3.one)
				.Ease(EaseType.EaseOutBack, 0.5f));
	}

    public void Hide()
    {
        if(OnCloseCallback != null)
        {
            OnCloseCallback();
        }

		if (buffType != null) {
			UIManager.Instance.AddSideBarItem(buffType.Value);
		}

        UIManager.Instance.PopPopup();
		Destroy(gameObject);

        if(!roulette) {
	        // The 2-second delay runs on UIManager's transform, because this popup has just been
	        // destroyed.
	        Utils.DelayedCall(UIManager.Instance.transform,
	                          2.0f,
	                          UIManager.Instance.EnableAutomaticUIUpdates);
		}

        // Sends 10 gold particles from the world origin to the gold bar.
        if (prizeType == PrizeType.GoldBalanceMultiplierBuff) {
			ResourceParticleSpawner.SpawnResourceParticles(
			ResourceType.Gold,
			10,
			Vector3.zero,
			UIManager.Instance.GetResourceDefaultTargetPosition(ResourceType.Gold));
		}
	}
}

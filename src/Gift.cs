/*
 * A gift box that drops onto the island, bobs while waiting and, when tapped, asks the server to
 * open it and shows the prize. Show starts it 15 units up, tweens it to the island's GiftHotspot,
 * squashes it on landing and then starts endless bobbing. The tap handler is attached only when
 * the fall completes. OpenGift speeds up the bobbing, pauses automatic UI updates and sends the
 * request. ShowOpenGift restores the speed, displays the prize by type, destroys the gift on
 * success and re-enables UI updates two seconds later. With roulette set, the island-specific
 * steps are skipped and labels and particles are placed on screen instead.
 */
using System;
using DG.Tweening;
using Boomlagoon.JSON;
using UnityEngine;

public class Gift : MonoBehaviour
{
	/// <summary>
	/// Blocks repeat taps while a request is in flight; ShowOpenGift clears it.
	/// </summary>
	bool openGiftStarted;

	public void Show()
	{
		transform.localPosition = Vector3.up * 15f;
		transform.localScale = new Vector3(0.65f, 0.65f, 1f);

		// The hotspot position is read when the tween is created.
		transform.DOLocalMove(transform.GetComponentInParent<IslandManager>().GiftHotspot.localPosition, 1.0f)
			.SetEase(Ease.InExpo)
			.OnComplete( delegate() {
				GetComponent<tk2dUIItem>().OnClick += OpenGift;
			});

		// Relative yoyo over two loops, delayed to the landing: Y scale goes 0.65 to 0.35 and
		// back, X goes 0.65 to 1.05 and back.
		transform.DOScaleY(-0.3f, 0.25f).SetRelative(true).SetLoops(2, LoopType.Yoyo).SetDelay(1f);
		transform.DOScaleX(0.4f, 0.25f).SetRelative(true).SetLoops(2, LoopType.Yoyo).SetDelay(1f).OnComplete(OnFallIntoViewComplete);

		MasterAudio.PlaySoundAndForget("gift_earned", 1f, 1f, 0.7f);
	}

	void OnFallIntoViewComplete()
	{
		// Endless loops: Y swings between 0.65 and 0.55 and X between 0.65 and 0.75.
		transform.DOScaleY(-0.1f, 0.4f).SetRelative(true).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
		transform.DOScaleX(0.1f, 0.4f).SetRelative(true).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
		Utils.DelayedCall(transform, 0.5f, delegate() {
			OnboardingManager.Singleton.OnEvent("GiftReady");
		});
	}

	public void Hide()
	{
		// Only makes the sprite transparent; the object and its click handler remain.
		GetComponent<tk2dSprite>().color = Color.clear;
	}

	void OpenGift()
	{
		if (!openGiftStarted)
		{
			MasterAudio.PlaySoundAndForget("gift_opened", 1f, 1f, 0.4f);
			// Speeds up every tween on this transform fourfold while the request runs.
			var tweens = DOTween.TweensByTarget(transform);
			if (tweens != null)
			{
				foreach (Tweener tween in tweens)
					tween.timeScale = 4f;
			}

			// Kept off until ShowOpenGift turns them back on two seconds after the answer, outside
			// roulette.
			UIManager.Instance.DisableAutomaticUIUpdates();
			UIManager.Instance.currentPlayerBar.defenseScore.autoUpdateDefenseRating = false;

			Singleton<NetworkManager>.Instance.OpenGift(OpenGiftCompleted);
			openGiftStarted = true;

			GameOpsUtils.ReportEvent("button_clicked", "button", "open_gift");
		}
	}

	void OpenGiftCompleted(NetworkResponse response)
	{
		ShowOpenGift(response);
    }

    public bool ShowOpenGift(NetworkResponse response, bool roulette = false, Action closeCallback = null)
    {
		openGiftStarted = false;
		var receivePrize = false;
		// The bobbing sped up by the tap goes back to its speed, whatever the answer.
		var tweens = DOTween.TweensByTarget(transform);
		if (tweens != null) {
			foreach (Tweener tween in tweens)
				tween.timeScale = 1.0f;
		}
		if (response.IsSuccessful)
		{
			JSONObject gift = response.ResponseData.GetObject("gift");
			// The prize type comes by name from the response; a name PrizeType lacks makes
			// Enum.Parse throw.
			PrizeType prizeType = (PrizeType)Enum.Parse(typeof(PrizeType), gift.GetString("prizeType"));
			int prizeAmount = gift.GetInt("prizeAmount");

			Color? labelColor = null;
			if (roulette)
			    labelColor = new Color(1f, 151f / 255f, 0f);
			
			// In roulette, labels are orange (red 1, green 151/255, blue 0) and start 0.3 screen
			// heights above the center.
			Vector3 startPos = roulette ? 0.3f * tk2dCamera.Instance.ScreenExtents.height * Vector3.up : Vector3.zero;
			switch (prizeType)
			{
				case PrizeType.Gold:
				case PrizeType.Spins:
				case PrizeType.XP:
				case PrizeType.Energy:
				case PrizeType.Gems:
				{
					Utils.BounceAndFadeLabel(string.Format("+{0} {1}", Utils.NumberToShortString(prizeAmount), prizeType.ToString()), 
						startPos, 1f, labelColor);
					// Converted by name, so each of these five prize names must also exist in
					// ResourceType.
					ResourceType resourceType = (ResourceType)Enum.Parse(typeof(ResourceType), prizeType.ToString());
					Vector3 resourceTarget = UIManager.Instance.GetResourceDefaultTargetPosition(resourceType);
					if (roulette)
					{
					    if (prizeType == PrizeType.Spins || prizeType == PrizeType.XP)
					        resourceTarget = tk2dCamera.Instance.ScreenExtents.height * Vector3.up;
					}
					// The particle count is clamped to 1 through 10, e.g. 250 gold spawns 10
					// particles.
					ResourceParticleSpawner.SpawnResourceParticles(resourceType, Mathf.Clamp(prizeAmount, 1, 10), transform.position, resourceTarget);

					bool levelUp = response.ResponseData.GetBoolean("creatureLeveledUp");
					
					if (prizeType == PrizeType.Gold)
						MasterAudio.PlaySoundAndForget("CollectCoins");
					else if (prizeType == PrizeType.Gems)
						MasterAudio.PlaySoundAndForget("gem_spawn");
					
					if (!roulette)
					{
					    Utils.DelayedCall(transform.parent, 2f, () =>
					    {
						    UIManager.Instance.currentPlayerBar.xpBar.UpdateXpForLocalPlayer(levelUp);
					    });
					}
				} break;
				
				case PrizeType.DefenseRatingIncrement:
					Utils.BounceAndFadeLabel(string.Format("+{0} Defense", Utils.NumberToShortString(prizeAmount)), startPos, 1f, labelColor);
					Vector3 shieldTarget = roulette ? tk2dCamera.Instance.ScreenExtents.height * Vector3.up : UIManager.Instance.GetResourceDefaultTargetPosition(ResourceType.Shield);
					// Unlike resources, the shield particle count is the raw prize amount.
					ResourceParticleSpawner.SpawnResourceParticles(ResourceType.Shield, prizeAmount, transform.position, shieldTarget);
					break;

				case PrizeType.StealBonusBuff:
				case PrizeType.DefensiveBonusBuff:
				case PrizeType.RouletteMultiplierBuff:
				case PrizeType.XpMultiplierBuff:
				case PrizeType.AttackRatingIncrementBuff:
				case PrizeType.DefenseRatingNoDecayBuff:
				case PrizeType.GoldBalanceMultiplierBuff:
					// Buff prizes are the only case that returns true, and the popup is given
					// closeCallback.
					receivePrize = true;
					GiftPrizeReceivedPopup popup = ((GameObject)Instantiate(Resources.Load("UI/GiftPrizeReceivedPopup"))).GetComponent<GiftPrizeReceivedPopup>();
					popup.OnCloseCallback = closeCallback;
					popup.Show(gift, roulette);
					break;
			}

			// Destroy takes effect at the end of the frame; the delayed calls below run on the
			// parent, not on this object.
			Destroy(gameObject);
			
			if (!roulette)
			{
			    GameManager.Instance.islandView.OnGiftOpenComplete();
			    
			    GameOpsUtils.ReportEvent("open_gift", "prize_type", prizeType.ToString(),
			                             "prize_amount", prizeAmount);
			}
		}
		else
		{
			// On failure the gift stays, and openGiftStarted is already false, so it can be tapped
			// again.
			ErrorMessage.Display("Oops", "An error has occurred, please try again.", "OK");
		}

		if (!roulette)
		{
		    Utils.DelayedCall(transform.parent, 2f, () =>
		    {
			    UIManager.Instance.EnableAutomaticUIUpdates();
			    UIManager.Instance.currentPlayerBar.defenseScore.autoUpdateDefenseRating = true;
		    });
		}

		return receivePrize;
    }
}

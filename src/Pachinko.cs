/*
 * Runs one round of the pachinko popup. Show slides it in, and ShowStartAnimation starts the round
 * after 2.2 s: score and three balls are reset, a ball is spawned, and pegs are built from a
 * random layout texture. OnBallCaught spends a ball, or refunds it when the catch was a bucket.
 * OnGemCollected raises the score. When no balls remain, the score goes to the server. Success
 * leads to a collect sequence whose button spawns gem particles. Either way the popup then hides,
 * is destroyed, and the game returns to the island view.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;
using DG.Tweening;

public class Pachinko : MonoBehaviour {
	
	// temp
	private int ammoLeft = 3;


	private int score;
	private BasicTextLabel ammoText;
	private BasicTextLabel scoreLabel;
	private List<Peg> pegs;
	private Dropper dropper;
	private int targetScore;
	private int currentRewardIndex;
	private PachinkoLayout currentLayout;
	private List<PachinkoBulb> bulbsLeft;
	private List<PachinkoBulb> bulbsRight;
	private tk2dUIItem collectButton;
	private Transform pachinkoGift;
	private JSONObject giftData;
	private Transform giftWinLabel;

	private float[] rewardTargets = { 0, .7f, .9f, 1.0f };

	void Awake()
	{
		pegs = new List<Peg>();
		bulbsLeft = new List<PachinkoBulb>();
		bulbsRight = new List<PachinkoBulb>();
		ammoText = transform.Find("AmmoText").GetComponent<BasicTextLabel>();
		collectButton = transform.Find("CollectButton").GetComponent<tk2dUIItem>();
		// The handler is added once here and removed on the first click, so a later click collects
		// nothing.
		collectButton.OnClick += OnCollectGemsClicked;
		collectButton.gameObject.SetActive(false);
		
		// Create bulbs
		for (int i = 0; i < 10; i++)
		{
			// Ten bulbs per side are stacked 1.2 units apart, so the top one sits at 10.8. The
			// right-hand bulbs are mirrored with a negative x scale.
			PachinkoBulb bulb = (Instantiate(Resources.Load("Pachinko/Bulb")) as GameObject).GetComponent<PachinkoBulb>();
			bulb.transform.parent = transform.Find("BulbsLeft");
			bulbsLeft.Add(bulb);
			// left side
			bulb.transform.localPosition = new Vector3(0, i * 1.2f);
	
			bulb = (Instantiate(Resources.Load("Pachinko/Bulb")) as GameObject).GetComponent<PachinkoBulb>();
			bulb.transform.parent = transform.Find("BulbsRight");
			bulbsRight.Add(bulb);
			// right side
			bulb.transform.localPosition = new Vector3(0, i * 1.2f);
			// flip scale
			Vector3 scale = bulb.transform.localScale;
			scale.x *= -1f;
			bulb.transform.localScale = scale;
		}

		scoreLabel = transform.Find("RewardContainer/GemReward").GetComponent<BasicTextLabel>(); 
		scoreLabel.UpdateText("0");

		giftWinLabel = transform.Find("GiftWinLabel");
		giftWinLabel.gameObject.SetActive(false);

		// Gem rotation
		Sequence seq = DOTween.Sequence();
		// The loop repeats forever. Incremental looping adds another -360° on top of each finished
		// turn. One cycle is a 0.9 s spin plus a 1.5 s pause.
		seq.SetLoops(-1, LoopType.Incremental);
		seq.Append(transform.Find("Machine/Gem").DORotate(new Vector3(0, 0, -360), .9f, RotateMode.LocalAxisAdd).SetEase(Ease.OutBack));
		seq.AppendInterval(1.5f);
		seq.Play();

		// The shine fades to transparent and back, with a random start delay between 0 and 1 s.
		transform.Find("Machine/Gem/GemShine").GetComponent<SpriteRenderer>().DOColor(new Color(0,0,0,0), .5f).
			SetLoops(-1, LoopType.Yoyo).SetDelay(Random.value);
	}

	// Use this for initialization
	void Start () {
		dropper = GetComponentInChildren<Dropper>();
	}

	public void OnBallCaught(PachinkoBall ball, bool bucket)
	{
		// A bucket catch subtracts a ball and then adds it back, so the count is unchanged. With
		// one ball left, a floor catch ends the game, while a bucket catch spawns another ball.
		ammoLeft--;
		MasterAudio.PlaySound("pachinko_lose_ball");
		Destroy(ball.gameObject);

		// refund the ball
		if (bucket)
		{
			ammoLeft++;
			PlayBulbAnimation(2);

			UpdateScoreLabel();
		}

		UpdateScoreLabel();
		if (ammoLeft > 0)
		{
			dropper.CreateNewBall();
		}
		else
		{
			// Automatic UI updates stay off while the result is pending. They come back on in the
			// failure path or 1.4 s after collecting.
			UIManager.Instance.DisableAutomaticUIUpdates();
			Singleton<NetworkManager>.Instance.CompletePachinkoGame(score, OnCompletePachinkoGame);
		}

		if (bucket)
		{
			MasterAudio.PlaySoundAndForget("pachinko_free_ball");
		}
	}

	private void OnCompletePachinkoGame(NetworkResponse response)
	{
		// Pegs shrink away and the bucket centers whatever the server answers. The reported reason
		// is empty on success.
		Dictionary<string, object> eventDetails = new Dictionary<string, object>();

		DestroyPegs();

		Bucket bucket = GetComponentInChildren<Bucket>();
		bucket.MoveToCenter();

		if (response.IsSuccessful)
		{
			Utils.DelayedCall(transform, 1.0f, ShowCollectSequence);
		}
		else
		{
			UIManager.Instance.EnableAutomaticUIUpdates();
			Hide();
		}

		eventDetails["success"] = response.IsSuccessful;
		eventDetails["reason"] = response.IsSuccessful ? string.Empty : response.FailureReason;

		GameOpsUtils.ReportEvent("pachinko_complete", eventDetails);
	}

	private void ShowCollectSequence()
	{
		// The label scales in over 1.3 s, then loops its bounce, move and tilt after delays. The
		// collect button grows in after 2 s.
		PlayBulbAnimation(4);
		MasterAudio.PlaySoundAndForget("pachinko_end");

		giftWinLabel.gameObject.SetActive(true);
		giftWinLabel.localScale = Vector3.zero;
		giftWinLabel.DOScale(Vector3.one, 1.3f).SetEase(Ease.OutBack);
		// Colors.gray has a dificult A
		giftWinLabel.Find("GiftWinLabelAdd").GetComponent<SpriteRenderer>()
			.DOColor(new Color(.25f, .25f, .25f, 0f),.5f).SetLoops(-1, LoopType.Yoyo);
		
		// Bounce in place animation
		giftWinLabel.DOScale(Vector3.one * 2f, 2.7f).SetEase(UIManager.Instance.animationCurves.minorShakeCurve).
			SetLoops(-1, LoopType.Yoyo).SetDelay(.4f);
		giftWinLabel.DOLocalMoveY(.7f, 2.3f).SetEase(UIManager.Instance.animationCurves.minorShakeCurve).SetRelative().
			SetLoops(-1, LoopType.Yoyo).SetDelay(.4f);
		giftWinLabel.DOLocalRotate(new Vector3(0, 0, -3), 1.2f).SetEase(UIManager.Instance.animationCurves.minorShakeCurve).SetRelative().
			SetLoops(-1, LoopType.Yoyo).SetDelay(1.4f);
		Utils.JellyTween(giftWinLabel.transform, 0.1f, .5f, 3.5f);

		scoreLabel.transform.DOMove(new Vector3(0, .4f, 0), .5f).SetEase(Ease.InOutBack, 2);
		scoreLabel.transform.DOScale(Vector3.one * 2f, .6f).SetEase(Ease.OutBack, 2);

		collectButton.gameObject.SetActive(true);
		collectButton.transform.localScale = Vector3.zero;
		collectButton.transform.DOScale(Vector3.one * 1.1f, .4f).SetEase(Ease.OutBack).SetDelay(2.0f);
		Utils.JellyTween(collectButton.transform, .05f, .4f, 2.1f);
	}

	private void OnCollectGemsClicked()
	{
		Utils.TweenButtonClicked(collectButton.transform);
		collectButton.OnClick -= OnCollectGemsClicked;
		MasterAudio.PlaySoundAndForget("collect_button_click");
		MasterAudio.PlaySoundAndForget("gem_spawn");
		Utils.ShowSparklesPS(new Vector3(0, -.12f), collectButton.transform);
		// The particles carry the round's score as their gem amount.
		ResourceParticleSpawner.SpawnResourceParticles(ResourceType.Gems, score, collectButton.transform.position,
		                                               UIManager.Instance.GetResourceDefaultTargetPosition(ResourceType.Gems));
		
		// enable UI
		UIManager.Instance.ShowResourceBars();
		// UI updates return at 1.4 s and the popup hides at 1.5 s, so updates resume before the
		// screen changes.
		Utils.DelayedCall(transform, 1.4f, UIManager.Instance.EnableAutomaticUIUpdates);

		Utils.DelayedCall(transform, 1.5f, Hide);
	}

	private void UpdateScoreLabel()
	{
		// One ball gets the singular wording.
		if (ammoLeft == 1)
		{
			ammoText.UpdateText(string.Format("1 ball left"));
		}
		else
		{
			ammoText.UpdateText(string.Format("{0} balls left", ammoLeft));
		}
		scoreLabel.UpdateText(score.ToString());
	}

	public void Show()
	{
		UIManager.Instance.ShowPopupUnderlay();
		// The popup is first shifted a full screen width to the left. After 0.5 s it tweens back
		// to its original spot, then the start animation plays.
		Vector3 finalPos = transform.localPosition;
		transform.Translate(tk2dCamera.Instance.ScreenExtents.width * -1, 0, 0);
		transform.DOLocalMove(finalPos, .5f).SetEase(Ease.OutBack).SetDelay(.5f).OnComplete(ShowStartAnimation);
	}

	private void StartGame()
	{
		score = 0;
		ammoLeft = 3;
		dropper.CreateNewBall();
		currentRewardIndex = -1;
		CreatePegs();
		UpdateScoreLabel();
	}

	private void ShowStartAnimation()
	{
		Utils.DelayedCall(transform, 2.2f, StartGame);
		// This needs at least one particle component among the children, inactive ones included.
		// The first one found is switched on.
		transform.GetComponentsInChildren<ParticlePlayground.PlaygroundParticlesC>(true)[0].gameObject.SetActive(true);
		PlayBulbAnimation(4);
		Singleton<SoundManager>.Instance.FadeBackgroundMusic(0, .3f);
		MasterAudio.PlaySoundAndForget("pachinko_start");
		Utils.DelayedCall(transform, 2.0f, ( () => { Singleton<SoundManager>.Instance.FadeBackgroundMusic(1, .3f); } ) );
	}

	/// <summary>
	/// A light bounces back and forth through both columns at once. There are (10 − 1) × times
	/// steps, each 0.08 s after the last. With times = 2 the indices run 0 to 9 and then 8 down to
	/// 1, which is 18 flashes over 1.36 s.
	/// </summary>
	private void PlayBulbAnimation(int times)
	{
		int delta = 1;
		float offsetTime = 0;
		int index = 0;
		for (int i = 0; i < (bulbsLeft.Count - 1) * times; i++)
		{
			Utils.DelayedCall(transform, offsetTime, bulbsLeft[index].Flash);
			Utils.DelayedCall(transform, offsetTime, bulbsRight[index].Flash);
			
			if (index + delta == bulbsLeft.Count || index + delta < 0)
			{
				delta *= -1;
			}
			index += delta;
			offsetTime += 0.08f;
		}

	}

	// Hide only tween the machine
	private void Hide()
	{
		UIManager.Instance.HidePopupUnderlay();
		// The popup slides one screen width left over 0.5 s. The screen changes at 0.6 s and the
		// object is destroyed at 1.5 s.
		transform.DOLocalMove(new Vector3(-tk2dCamera.Instance.ScreenExtents.width, 0, 0), .5f).SetRelative().SetEase(Ease.InBack);
		Destroy(gameObject, 1.5f);
		Utils.DelayedCall(transform, .6f, () => { GameManager.Instance.GoToScreen(ScreenType.IslandView); } );
	}

	private void CreatePegs()
	{
		// A random layout's texture is read from the Resources folder under its name. Each pixel
		// that is not white becomes a peg on a 0.6 grid offset by (-3, -5.2), so pixel (5, 10)
		// lands at (0, 0.8). Cyan pixels become bumpers, and every other peg counts toward
		// targetScore.
		currentLayout = GameConfig.Instance.pachinkoLayouts[Random.Range(0, GameConfig.Instance.pachinkoLayouts.Count)];
		Texture2D tex = Resources.Load<Texture2D>("Pachinko/" + currentLayout.name);
		targetScore = 0;

		for (int x = 0; x < tex.width; x++)
		{
			for (int y = 0; y < tex.height; y++)
			{
				Color color = tex.GetPixel(x, y);
				if (color != Color.white)
				{
					Peg peg = (Instantiate(Resources.Load("Pachinko/Peg")) as GameObject).GetComponent<Peg>();
					pegs.Add(peg);
					peg.bumper = color == Color.cyan;
					peg.SetColor(color);
					peg.transform.parent = transform.Find("Peg").transform;
					peg.transform.localPosition = new Vector3(x * .6f - 3, y * .6f - 5.2f);

					// The spawn delay grows with distance from the texture's center, which uses
					// integer halves. In an 11×11 texture, pixel (0,0) is 5 and 5 away, about
					// 7.07, so its delay is about 0.35 s.
					float dx = Mathf.Abs(tex.width / 2 - x);
					float dy = Mathf.Abs(tex.height / 2 - y);
					float distance = Mathf.Sqrt(dx * dx + dy * dy);
					peg.SpawnAnimation(distance * .05f);

					if (!peg.bumper)
					{
						targetScore++;
					}
				}
			}
		}
	}

	private void DestroyPegs()
	{
		for (int i = 0; i < pegs.Count; i++)
		{
			// Each peg's shrink starts 0.015 s after the one before. The list is emptied at once
			// while the tweens are still running.
			pegs[i].transform.DOScale(Vector3.zero, .1f).SetEase(Ease.InBack).SetDelay(i * .015f);
		}
		pegs.Clear();
	}

	public void OnBallDropped()
	{
		UpdateScoreLabel();
	}

	public void OnPegDestroyed()
	{
	}

	public void OnGemCollected(Peg gemPeg)
	{
		// The score rises at once, but the label only changes when the peg reaches it after 0.6 s.
		// At that point the peg leaves the list and is destroyed.
		score++;
		gemPeg.transform.DOScale(Vector3.one * 1.4f, 1.4f).SetEase(Ease.OutElastic, 0.2f, 0.6f);
		gemPeg.transform.DORotate(new Vector3(0, 0, 45 * Utils.GetRandomDirection()), .5f).SetEase(Ease.OutBack, 1.4f);
		MasterAudio.PlaySoundAndForget("swish", 1f, 1f, 0.25f);
		gemPeg.transform.DOMove(scoreLabel.transform.position, .6f).SetEase(Ease.InBack, 1.5f).OnComplete( () => {
			scoreLabel.UpdateText(score.ToString());
			pegs.Remove(gemPeg);
			
			Destroy(gemPeg.gameObject);
		});
	}
}

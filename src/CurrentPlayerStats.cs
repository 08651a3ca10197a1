/*
 * Shows the local player's name, XP bar and defense score, each with an info bubble. Awake finds
 * the child widgets, subscribes to their clicks and hides both bubbles by scaling them to zero.
 * Clicking one widget shrinks the other bubble, pops the clicked one open with an elastic scale
 * and shrinks it again four seconds later.
 */
using UnityEngine;

public class CurrentPlayerStats : MonoBehaviour 
{
	public XpStatus xpBar;
	public BasicTextLabel userNameText;
	public DefenseScoreUI defenseScore;

	Transform xpBubble;
	Transform defenseBubble;

	void Awake()
	{
		// Assigned here from children, so any inspector values for these fields are replaced.
		userNameText = transform.Find("UserNameText").GetComponent<BasicTextLabel>();
		xpBar = GetComponentInChildren<XpStatus>();
		defenseScore = GetComponentInChildren<DefenseScoreUI>();

		xpBar.GetComponentInChildren<tk2dUIItem>().OnClick += OnXpClicked;
		defenseScore.GetComponentInChildren<tk2dUIItem>().OnClick += OnDefenseClicked;

		xpBubble = transform.Find("XpBar/Bubble");
		defenseBubble = transform.Find("DefenseScore/Bubble");

		xpBubble.localScale = Vector3.zero;
		defenseBubble.localScale = Vector3.zero;
	}

	void Start()
	{
		xpBar.UpdateXpForLocalPlayer(false);
	}

	void Update()
	{
		// Checked every frame; the label is rewritten only when the name differs.
		if (userNameText.FrontText.text != UserState.CurrentPlayer.userName)
			userNameText.UpdateText(UserState.CurrentPlayer.userName);
	}

	void OnXpClicked()
	{
		// While a level-up is pending, XP clicks do nothing.
		if (UserState.CurrentPlayer.pendingLevelUp)
			return;
		
		// Killing both first drops any delayed shrink from an earlier click, so repeated clicks
		// restart the four-second timer.
		Holoville.HOTween.HOTween.Kill(xpBubble);
		Holoville.HOTween.HOTween.Kill(defenseBubble);

		Holoville.HOTween.HOTween.To(defenseBubble, 0.2f,
		                             new Holoville.HOTween.TweenParms()
		                             .Prop("localScale", Vector3.zero)
		                             .Ease(Holoville.HOTween.EaseType.EaseOutCubic));

		// Fills in the bar's current numbers, e.g. "120/500 XP to next level".
		xpBubble.GetComponentInChildren<tk2dTextMesh>().text =
			string.Format("This is your XP bar. Gain XP and level up by attacking other players and building your island.\n{0}/{1} XP to next level", xpBar.xpGainedThisLevel, xpBar.xpForNewLevel);
		Holoville.HOTween.HOTween.To(xpBubble, 0.5f,
		                             new Holoville.HOTween.TweenParms()
		                             .Prop("localScale", Vector3.one)
		                             .Ease(Holoville.HOTween.EaseType.EaseOutElastic, 0.6f, 0.3f));

		// Created together with the show tween, but Delay(4) starts it four seconds later, after
		// the 0.5 second pop has ended.
		Holoville.HOTween.HOTween.To(xpBubble, 0.2f,
		                             new Holoville.HOTween.TweenParms()
		                             .Prop("localScale", Vector3.zero)
		                             .Ease(Holoville.HOTween.EaseType.EaseOutCubic)
		                             .Delay(4));
	}

	/// <summary>
	/// Mirrors OnXpClicked for the defense bubble, without the pending level-up check.
	/// </summary>
	void OnDefenseClicked()
	{
		Holoville.HOTween.HOTween.Kill(xpBubble);
		Holoville.HOTween.HOTween.Kill(defenseBubble);

		Holoville.HOTween.HOTween.To(xpBubble, 0.2f,
		                             new Holoville.HOTween.TweenParms()
		                             .Prop("localScale", Vector3.zero)
		                             .Ease(Holoville.HOTween.EaseType.EaseOutCubic));
		
		Holoville.HOTween.HOTween.To(defenseBubble, 0.5f,
		                             new Holoville.HOTween.TweenParms()
		                             .Prop("localScale", Vector3.one)
		                             .Ease(Holoville.HOTween.EaseType.EaseOutElastic, 0.6f, 0.3f));	
		
		Holoville.HOTween.HOTween.To(defenseBubble, 0.2f,
		                             new Holoville.HOTween.TweenParms()
		                             .Prop("localScale", Vector3.zero)
		                             .Ease(Holoville.HOTween.EaseType.EaseOutCubic)
		                             .Delay(4));
	}
}

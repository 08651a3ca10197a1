/*
 * Lists the creature's upgrades and lets the player spend skill points on them. SkillsBox creates
 * one CreatureUpgradeItem per upgrade config. Each item redraws its stars, description and assign
 * button every frame from the player's levels. An assign click raises the level locally, animates
 * the new star and sends the request. A failed reply lowers the level again. The flag on SkillsBox
 * allows only one assignment in flight across all the items.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Holoville.HOTween;

public class CreatureUpgradeItem : MonoBehaviour
{
	/// <summary>
	/// Update indexes stars 0 to 4, and the click animation indexes level minus 1, so the list
	/// needs at least five entries.
	/// </summary>
	public List<tk2dSprite> starSprites;

	UpgradeType upgradeType;
	private tk2dUIItem upgradeButton;
	SkillsBox skillsBox;
	
	void Start()
	{
		upgradeButton = transform.Find("UpgradeButton").GetComponent<tk2dUIItem>();
		upgradeButton.OnClick += OnAssignClicked;
	}
		
	void Update()
	{
		// update stars
		int thisUpgradesLevel = UserState.CurrentPlayer.upgradeLevels[upgradeType];
		// The last entry in the level list is the maximum. With 6 entries, level 5 or higher
		// counts as maxed.
		bool atMaxUpgrades = thisUpgradesLevel >= GameConfig.Instance.upgradeConfigs[upgradeType].upgradeLevels.Count - 1;
	
		// update description
		var config = GameConfig.Instance.upgradeConfigs[upgradeType];
		// At level 0, the level-1 value is described, so an untouched upgrade still shows a
		// number.
		var valueLevel = Mathf.Max(1, thisUpgradesLevel);
		var currentValue = GameConfig.Instance.GetUpgradeValue(upgradeType, valueLevel); 
		if (upgradeType == UpgradeType.RouletteMultiplier)
			currentValue -= 1f;
		int currentValueInt = Mathf.RoundToInt(currentValue * 100);
		// The configured description is a format string that receives the percentage as {0}.
		string description = string.Format(config.description, currentValueInt);
		if (UserState.CurrentPlayer.UnassignedSkillPoints > 0 && !atMaxUpgrades)
		{			
			upgradeButton.gameObject.SetActive(true);

			// The next-upgrade line is left out at level 0, because the text already shows the
			// level-1 value.
			if (UserState.CurrentPlayer.upgradeLevels[upgradeType] > 0)
			{
				var nextLevelValue = GameConfig.Instance.GetUpgradeValue(upgradeType, thisUpgradesLevel + 1);
				if (upgradeType == UpgradeType.RouletteMultiplier)
					nextLevelValue -= 1f;
				int nextLevelValueInt = Mathf.RoundToInt(nextLevelValue * 100);
				description += "\nNext Upgrade: " + nextLevelValueInt + "%";
			}
		}
		else
		{
			upgradeButton.gameObject.SetActive(false);
			
		}
		transform.Find("UpgradeText").GetComponent<BasicTextLabel>().UpdateText(description);

		// Fills stars with an index below the level, so level 3 fills stars 0, 1 and 2.
		for (int i = 0; i < 5; i++)
			starSprites[i].SetSprite(thisUpgradesLevel > i ? "UpgradeStarFull" : "UpgradeStarEmpty");
	}
	
	public void Init(UpgradeType upgradeType, SkillsBox skillsBox)
	{
		this.upgradeType = upgradeType;
		this.skillsBox = skillsBox;
		
		// load icon
		
		var icons = transform.Find("UpgradeIcon");
		for (int i = 0; i < icons.childCount; i++)
		{
			// Shows only the icon child named after the upgrade enum.
			icons.GetChild(i).gameObject.SetActive(icons.GetChild(i).name == upgradeType.ToString());
		}

	}
	
	private void OnAssignClicked()
	{
		// Clicks are ignored while any item's assignment is waiting for a reply.
		if (!skillsBox.assignmentWaitingForConfirmation)
		{
			Utils.TweenButtonClicked(upgradeButton.transform);
			
			skillsBox.assignmentWaitingForConfirmation = true;
			// The level goes up locally before the request (and back down if it fails), so the star
			// to animate is at index newLevel - 1.
			UserState.CurrentPlayer.upgradeLevels[upgradeType]++;
			int newLevel = UserState.CurrentPlayer.upgradeLevels[upgradeType];
		
			// play star animation
			HOTween.To(starSprites[newLevel - 1].transform, 0.2f, new TweenParms().Prop("localScale", Vector3.one * 1.25f).Ease(EaseType.EaseInOutSine, 2).Loops(2, Holoville.HOTween.LoopType.YoyoInverse));
			HOTween.To(starSprites[newLevel - 1].transform, 0.6f, new TweenParms()
				.Prop("rotation", new Vector3(0, 0, -360), true)
				.Ease(EaseType.EaseOutBack, 2, 0.4f));
			

			
			Singleton<NetworkManager>.Instance.AssignSkillPoint(upgradeType, OnAssignComplete);
						
			GameOpsUtils.ReportEvent("button_clicked", "button", "skill_assign", "upgrade_type", upgradeType.ToString());
		}
	}
	
	void OnAssignComplete(NetworkResponse response)
	{
		var eventParams = new Dictionary<string, object>();
		eventParams["success"] = response.IsSuccessful;
		eventParams["reason"] = response.IsSuccessful ? string.Empty : response.FailureReason;
		eventParams["upgrade_type"] = upgradeType.ToString();
		GameOpsUtils.ReportEvent("skill_assign", eventParams);
		
		// Undoes the local increment made at click time.
		if (!response.IsSuccessful)
			UserState.CurrentPlayer.upgradeLevels[upgradeType]--;
		
		// Cleared after every reply so that any item can assign again.
		skillsBox.assignmentWaitingForConfirmation = false;
		
	}
}


public class SkillsBox : MonoBehaviour 
{
	tk2dUILayoutContainer layoutContainer;
	public bool assignmentWaitingForConfirmation;
	
	void Awake()
	{
		layoutContainer = transform.Find("UpgradeItems").GetComponent<tk2dUILayoutContainer>();
		assignmentWaitingForConfirmation = false;
		
		// Creates one item per upgrade config key, in the dictionary's enumeration order. The
		// layout is refreshed after each item is added.
		foreach (var upgradeType in GameConfig.Instance.upgradeConfigs.Keys)
		{
			tk2dUILayout layout = ((GameObject) Instantiate(Resources.Load("UI/CreatureStats/CreatureUpgradeItem"))).GetComponent<tk2dUILayout>();
			layout.name = "CreatureUpgradeItem_" + upgradeType.ToString();
			layout.GetComponent<CreatureUpgradeItem>().Init(upgradeType, this);
			
			layoutContainer.AddLayout(layout, tk2dUILayoutItem.FixedSizeLayoutItem());
			layoutContainer.Refresh();
		}
	}
	
	void Update()
	{
		
	}
}

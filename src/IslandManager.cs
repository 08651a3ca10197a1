/*
 * Builds and animates one island loaded by name from Resources. Awake finds the inner "Island"
 * object and the four zone transforms that the other methods rely on. Init starts the bobbing,
 * optionally adds a creature and activates the buildings that match each zone's upgrade level.
 * Selecting a zone pauses the bobbing, greys the island and creature except the chosen zone, and
 * zooms and pans to it; deselecting restores scale, position, colors and bobbing. UpgradeZone
 * reveals buildings level by level and returns the longest animation delay.
 */
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using UnityEngine;

public class IslandManager : MonoBehaviour
{
	/// <summary>
	/// Null means no zone is selected; it is changed only through SetSelectedZone.
	/// </summary>
	public ZoneType? selectedZone;

	/// <summary>
	/// The inner island carries the bobbing, zoom and pan tweens, the sprites, the creature and the
	/// gift.
	/// </summary>
	GameObject island;
	Vector3 originalIslandScale;

	public Creature creature;
	public IslandViewManager islandView;
	public Gift gift;

	public IslandName islandName;

	public Dictionary<ZoneType, Transform> zones;

	void Awake()
	{
		selectedZone = null;
		island = transform.Find("Island").gameObject;
		// Stores the inner island's scale, which deselecting restores.
		originalIslandScale = island.transform.localScale;

		zones = new Dictionary<ZoneType, Transform>();
		// Only these four zones are mapped; an upgrade level for any other zone type throws in
		// Init or UpgradeZone.
		zones[ZoneType.Attack]          = island.transform.Find("Zones/Attack");
		zones[ZoneType.Defense]         = island.transform.Find("Zones/Defense");
		zones[ZoneType.GoldProduction]  = island.transform.Find("Zones/GoldProduction");
		zones[ZoneType.HQ]              = island.transform.Find("Zones/HQ");
	}

	public void Dismiss()
	{
		UIManager.Instance.EnableUIInteractions();
	}

	void Start()
	{
		islandView = transform.parent.GetComponent<IslandViewManager>();
	}

	public static GameObject CreateIsland(IslandState islandState, bool hasCreature, UserState userState = null)
	{
		var go = (GameObject)Instantiate(Resources.Load("Islands/" + islandState.name));
		go.GetComponent<IslandManager>().Init(islandState, hasCreature, userState);
		return go;
	}

	/// <summary>
	/// Starts a relative 0.16 bob up and back every 2.3 seconds after a one-second delay; this is
	/// the tween that zone selection pauses.
	/// </summary>
	public void Init(IslandState islandState, bool hasCreature, UserState userState = null)
	{
		// make the island swim
		island.transform.DOLocalMoveY(0.16f, 2.3f)
			.SetRelative().SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetDelay(1f);

		islandName = islandState.name;

		// Without both flags, the creature field keeps its previous value; SetSelectedZone and
		// UpgradeZone use it.
		if (hasCreature && userState != null)
		{
			creature = ((GameObject)Instantiate(Resources.Load("Creature/Red"))).GetComponent<Creature>();
			creature.Init(userState);
			SetCreature(creature);
		}

		foreach (KeyValuePair<ZoneType, int> upgradeLevel in islandState.upgradeLevels)
		{
			int zoneLevel = upgradeLevel.Value;

			Transform zoneTransform = zones[upgradeLevel.Key];

			var zoneSpriteInfo = zoneTransform.GetComponent<ZoneSpriteInfo>();
			foreach (var upgradeSpriteInfo in zoneSpriteInfo.upgradeSpriteInfo)
			{
				var go = upgradeSpriteInfo.upgradeGameObject;

				// The range is inclusive: with minLevel 2 and maxLevel 4, levels 2 to 4 show the
				// object and level 5 hides it.
				if ((zoneLevel >= upgradeSpriteInfo.minLevel) && (zoneLevel <= upgradeSpriteInfo.maxLevel))
				{
					go.SetActive(true);
					var idleAnimation = go.GetComponent<BuildingIdleAnimation>();
					if(idleAnimation) idleAnimation.InitSequence();
				}
				else
				{
					go.SetActive(false);
				}
			}
		}

		// Background buildings start their idle sequences whatever the zone levels are.
		var animBuildings = island.transform.Find("BG").GetComponentsInChildren<BuildingIdleAnimation>();
		for(int i = 0; i < animBuildings.Length; i++)
		{
			animBuildings[i].InitSequence();
		}
	}

	public void SpawnGift(bool fallDown = true)
	{
		// Only one gift at a time; while one exists, the call does nothing.
		if (gift == null)
		{
			gift = ((GameObject)Instantiate(Resources.Load("UI/Gift"))).GetComponent<Gift>();
			gift.transform.parent = island.transform;
			if(fallDown == false)
			{
				gift.transform.position = GiftHotspot.position;
			}
			gift.Show();
		}
	}

	public void SetSelectedZone(ZoneType? zone)
	{
		if (zone != null)
		{
			selectedZone = zone;

			// Pauses the bobbing on the inner island and kills tweens on the root.
			island.transform.DOPause();
			transform.DOKill();
			Transform selectedZoneTransform = zones[selectedZone.Value];

			foreach (var islandSprite in island.GetComponentsInChildren<tk2dBaseSprite>(true))
			{
				// Each island sprite fades to grey (180/255) over half a second, while the
				// creature is greyed at once.
				islandSprite.DOColor(new Color(180f / 255f, 180f / 255f, 180f / 255f), 0.5f);
			}
			creature.Color = new Color(180f / 255f, 180f / 255f, 180f / 255f);

			foreach (var selectedZoneSprite in selectedZoneTransform.GetComponentsInChildren<tk2dBaseSprite>(true))
			{
				// The fade just started on the chosen zone's sprites is killed and they are set
				// back to white, so only that zone stays bright.
				selectedZoneSprite.DOKill(false);
				selectedZoneSprite.color = Color.white;
			}
			island.transform.DOScale(new Vector3(1.3f*1.0f, 1.3f*1.0f), 1.0f).SetEase(Ease.OutExpo);

			// Example: root at the origin and zone at local (3, 1) gives (-3, -4), which clamps to
			// (-2, 0).
			Vector3 pos = transform.position - selectedZoneTransform.transform.localPosition + Vector3.down*3f;
			pos = new Vector3(Mathf.Clamp(pos.x, -2f, 2f), Mathf.Clamp(pos.y, 0f, 2f), pos.z);
			island.transform.DOLocalMove(pos, 1.0f).SetEase(Ease.OutExpo);
		}
		else if (selectedZone != null)
		{
			// Deselecting only acts if a zone was selected; it stops the fades and restores full
			// color.
			foreach (var islandSprite in island.GetComponentsInChildren<tk2dBaseSprite>(true))
			{
				islandSprite.DOKill(false);
				islandSprite.color = Color.white;
			}
			creature.Color = Color.white;


			transform.DOKill();

			var islandObject = transform.Find("Island").gameObject;
			islandObject.transform.DOScale(originalIslandScale, 1.0f).SetEase(Ease.OutExpo);
			// The bobbing paused on selection resumes once the island is back in place.
			islandObject.transform.DOLocalMove(Vector3.zero, 1.0f).SetEase(Ease.OutExpo).OnComplete(ResumeEnviromentalTweens);

			selectedZone = null;
		}
	}

	void ResumeEnviromentalTweens()
	{
		island.transform.DOPlay();
	}

	public float UpgradeZone(ZoneType zoneToUpgrade, int? originalZoneLevel = null)
	{
		// The new level is read from the current player's island, so that state must already hold
		// the upgraded level.
		int newZoneLevel = UserState.CurrentPlayer.currIsland.upgradeLevels[zoneToUpgrade];
		if (originalZoneLevel == null)
			originalZoneLevel = newZoneLevel - 1;

		var zoneSpriteInfo = zones[zoneToUpgrade].GetComponent<ZoneSpriteInfo>();

		float maximumDelay = 0;
		// Walks each gained level, e.g. from 2 to 4 it visits 3 and 4, showing objects whose
		// minLevel equals the level and removing those whose maxLevel is below it.
		for (int i = (originalZoneLevel.Value+1); i <= newZoneLevel; i++)
		{
			foreach (var upgradeSpriteInfo in zoneSpriteInfo.upgradeSpriteInfo)
			{
				if (i == upgradeSpriteInfo.minLevel)
				{
					var building = upgradeSpriteInfo.upgradeGameObject;
					var upgradeAnimation = building.GetComponent<UpgradeAnimationInfo>();
					if (upgradeAnimation == null)
					{
						building.SetActive(true);
					}
					else
					{
						upgradeAnimation.Upgrade();
						// Returns the longest upgrade animation delay, or 0 when none played.
						maximumDelay = Mathf.Max(maximumDelay, upgradeAnimation.delay);
					}
				}

				if (i > upgradeSpriteInfo.maxLevel)
				{
					RemoveBuildingUpgrade(upgradeSpriteInfo.upgradeGameObject);
				}
			}
		}

		creature.Nod();
		return maximumDelay;
	}

	void RemoveBuildingUpgrade(GameObject building)
	{
		// Inactive buildings are skipped.
		if (!building.activeSelf)
		{
			return;
		}

		if(building.GetComponent<UpgradeAnimationInfo>())
		{
			building.GetComponent<UpgradeAnimationInfo>().Disappear(false);
		}
		else
		{
			// Without an upgrade animation, the building is hidden after one second.
			Utils.DelayedCall(transform, 1f, () =>
			{
				building.SetActive(false);
			});
		}
	}

	public void SetCreature(Creature creature)
	{
		this.creature = creature;

		// Draws the creature on the "PlanetCenter3" layer at order 10 and parents it to the inner
		// island at the creature hotspot.
		creature.GetComponent<Renderer>().sortingLayerName = "PlanetCenter3";
		creature.GetComponent<Renderer>().sortingOrder = 10;
		creature.transform.parent = island.transform;
		creature.transform.localPosition = CreatureHotspot.localPosition;
	}

	public Transform CreatureHotspot
	{
		// Searched again on each access.
		get { return island.transform.Find("CreatureHotspot"); }
	}

	public Transform GiftHotspot
	{
		get { return island.transform.Find("GiftHotspot"); }
	}
}

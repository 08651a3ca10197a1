/*
 * Drives one pachinko peg that reacts to collisions in one of three ways chosen by its flags. A
 * bumper punches its scale and sets the ball's speed to 12. A gem reports to the Pachinko
 * component and turns off its collider. A plain peg reports its destruction, hides itself and
 * spawns particles tinted by its sprite name. SetColor picks the sprite from an exact colour key
 * and sets the gem flag, and Respawn brings back hidden plain pegs.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Collections.Generic;
using System;
using DG.Tweening;
using LoopType = DG.Tweening.LoopType;

public class Peg : MonoBehaviour {
	private const float pegScale = 0.8f;
	public bool bumper;
	public bool gem;

	GameObject sprite;
	Pachinko pachinko;
	Color pegColor;

	/// <summary>
	/// Colour keys must match exactly, so a lookup only succeeds for these component values. The
	/// Color32 entry becomes a green channel of 125/255.
	/// </summary>
	Dictionary<Color, string> pegNames = new Dictionary<Color, string> {
		{Color.black, "PegGray"},
		{new Color(1, 1, 0, 1), "PegYellow"},
		{Color.red, "PegRed"},
		{Color.green, "PegGreen"},
		{new Color(1, 0, 1, 1), "PegPurple"},
		{Color.blue, "PegBlue"},
		{Color.cyan, "PegBumper"},
		{new Color32(255, 125, 0, 255), "PegGem"}
	};

	Dictionary<string, Color> particleColors = new Dictionary<string, Color> {
		{"PegGray", Color.white},
		{"PegYellow", new Color(1, 1, 0, 1)},
		{"PegRed", (Color)Utils.ColorFromHex(0xb00038)},
		{"PegGreen", (Color)Utils.ColorFromHex(0x43e201)},
		{"PegPurple", (Color)Utils.ColorFromHex(0xb438f2)},
		{"PegBlue", (Color)Utils.ColorFromHex(0x46a1f1)},
		{"PegBumper", (Color)Utils.ColorFromHex(0xffffff)},
		{"PegGem", (Color)Utils.ColorFromHex(0xb438f2)}
	};

	void Awake() {
		sprite = transform.FindChild("Sprite").gameObject;
	}

	void Start() {
		// The Pachinko component is expected on the grandparent, so pegs must sit two levels under
		// the board.
		pachinko = transform.parent.parent.GetComponent<Pachinko>();
		if (bumper) {
			GetComponent<CircleCollider2D>().sharedMaterial = 
				Resources.Load<PhysicsMaterial2D>("Pachinko/Bumper");
			GetComponent<CircleCollider2D>().radius = 0.46f;
		}
	}

	public void Hit() {
		sprite.SetActive(false);
	}

	void OnCollisionEnter2D(Collision2D collision) {
		if (bumper) {
			// Kills running tweens and resets the scale so repeated hits restart the punch from
			// the rest size instead of stacking.
			DOTween.Kill(transform, false);
			transform.localScale = Vector3.one * pegScale;
			transform.DOPunchScale(Vector3.one, 0.5f, 10, 1f);
			MasterAudio.PlaySoundAndForget("pachinko_bumper_hit");
			// Keeps the ball's direction but fixes its speed at 12.
			collision.collider.attachedRigidbody.velocity = 
				collision.collider.attachedRigidbody.velocity.normalized * 12f;
		} else if (gem) {
			pachinko.OnGemCollected(this);
			sprite.GetComponent<tk2dSprite>().SortingOrder = 35;
			GetComponent<CircleCollider2D>().enabled = false;
			MasterAudio.PlaySoundAndForget("gem_hit");
		} else {
			pachinko.OnPegDestroyed();
			GetComponent<CircleCollider2D>().enabled = false;
			gameObject.SetActive(false);
			GameObject obj = Resources.Load("Pachinko/PegParticles") as GameObject;
			obj = Instantiate(obj) as GameObject;
			obj.transform.position = transform.position;
			obj.GetComponent<ParticleSystem>().startColor = 
				particleColors[sprite.GetComponent<tk2dSprite>().CurrentSprite.name];
			// The particle object is removed once its emission duration has passed.
			Destroy(obj, obj.GetComponent<ParticleSystem>().duration);
			MasterAudio.PlaySoundAndForget("pachinko_peg_hit");
		}
	}

	public void Respawn(float delay) {
		// Bumpers and pegs that are still active are left alone.
		if (!bumper && !gameObject.activeSelf) {
			gameObject.SetActive(true);
			GetComponent<CircleCollider2D>().enabled = true;
			sprite.SetActive(true);
			transform.localScale = Vector3.zero;
			transform.DOScale(Vector3.one * pegScale, 1f).SetEase(Ease.OutElastic)
				.SetDelay(delay);
		}
	}

	public void SpawnAnimation(float delay) {
		float time = 0.5f;
		transform.localScale = Vector3.zero;
		transform.DOScale(Vector3.one * pegScale, time).SetEase(Ease.OutBack)
			.SetDelay(delay);
	}

	public void SetColor(Color color) {
		pegColor = color;
		// If the colour has no entry, the exception is logged and the sprite and gem flag stay
		// unchanged, though pegColor has already been stored.
		try {
			string colorString = pegNames[color];
			sprite.GetComponent<tk2dSprite>().SetSprite(colorString);
			if (colorString == "PegGem") {
				gem = true;
				sprite.transform.localScale = Vector3.one * 0.75f;
				sprite.transform.JellyTween(0.05f, 0.6f, 1f + UnityEngine.Random.value);
				sprite.transform.Find("PegGemShine").GetComponent<SpriteRenderer>()
					.DOColor(new Color(0, 0, 0, 0), 0.5f).SetLoops(-1, LoopType.Yoyo)
					.SetDelay(UnityEngine.Random.value);
			} else {
				sprite.transform.Find("PegGemShine").gameObject.SetActive(false);
				gem = false;
			}
		} catch (Exception e) {
			Debug.Log("Can't find color " + color.ToString() + ": " + e.ToString());
		}
	}
}

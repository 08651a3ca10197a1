using System;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Small helpers shared by the screens: delayed calls, button and label animations, and number and
/// time formats.
/// </summary>
public static class Utils {
	/// <summary>
	/// Runs the action after delay seconds of game time, unless the owner has been destroyed by
	/// then. A null owner always runs it.
	/// </summary>
	public static void DelayedCall(this Transform owner, float delay, Action action) {
		bool hasOwner = owner != null;
		DOTween.Sequence().AppendInterval(delay).AppendCallback(() => {
			if (!hasOwner || owner != null) {
				action();
			}
		});
	}

	/// <summary>
	/// A jelly wobble: the object squashes and stretches by strength, for duration seconds, every
	/// interval seconds.
	/// </summary>
	public static void JellyTween(this Transform target, float strength, float duration, float interval) {
		Sequence jelly = DOTween.Sequence();
		jelly.AppendInterval(interval);
		jelly.Append(target.DOPunchScale(new Vector3(strength, -strength, 0), duration, 4, 0.5f));
		jelly.SetLoops(-1);
	}

	public static void TweenButtonClicked(Transform button) {
		button.DOPunchScale(Vector3.one * -0.1f, 0.2f, 2, 0.5f);
	}

	/// <summary>
	/// Numbers of up to maxDigits digits are written in full; larger ones in thousands (K), millions
	/// (M) or billions (B) with one decimal, e.g. 12500 with 4 digits gives "12.5K".
	/// </summary>
	public static string NumberToShortString(int value, int maxDigits = 4) {
		if (Math.Abs((long)value).ToString().Length <= maxDigits) {
			return value.ToString();
		}
		string[] suffixes = { "K", "M", "B" };
		double shortValue = value;
		int i = -1;
		do {
			shortValue /= 1000;
			i++;
		} while (Math.Abs(shortValue) >= 1000 && i < suffixes.Length - 1);
		return (Math.Floor(shortValue * 10) / 10).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + suffixes[i];
	}

	/// <summary>
	/// Clock form, "1:05:09" or "5:09"; the long form spells the units, "1h 05m 09s" or "5m 09s".
	/// Negative seconds count as zero.
	/// </summary>
	public static string SecondsToTimerString(int seconds, bool longFormat = false) {
		TimeSpan time = TimeSpan.FromSeconds(Math.Max(0, seconds));
		int hours = (int)time.TotalHours;
		if (longFormat) {
			return hours > 0 ? string.Format("{0}h {1:00}m {2:00}s", hours, time.Minutes, time.Seconds) : string.Format("{0}m {1:00}s", time.Minutes, time.Seconds);
		}
		return hours > 0 ? string.Format("{0}:{1:00}:{2:00}", hours, time.Minutes, time.Seconds) : string.Format("{0}:{1:00}", time.Minutes, time.Seconds);
	}

	/// <summary>
	/// The two largest units only, "2h 10m", "5m 3s" or "12s".
	/// </summary>
	public static string SecondsToTimerString2(int seconds) {
		TimeSpan time = TimeSpan.FromSeconds(Math.Max(0, seconds));
		if (time.TotalHours >= 1) {
			return string.Format("{0}h {1}m", (int)time.TotalHours, time.Minutes);
		}
		return time.Minutes > 0 ? string.Format("{0}m {1}s", time.Minutes, time.Seconds) : string.Format("{0}s", time.Seconds);
	}

	/// <summary>
	/// How long ago a server timestamp was, e.g. "5 minutes ago".
	/// </summary>
	public static string GetTimePassedString(int timestamp) {
		int seconds = Math.Max(0, GameState.Instance.EstimatedServerTime - timestamp);
		if (seconds < 60) {
			return "just now";
		}
		string[] units = { "minute", "hour", "day" };
		int[] sizes = { 60, 60 * 60, 24 * 60 * 60 };
		int i = seconds >= sizes[2] ? 2 : seconds >= sizes[1] ? 1 : 0;
		int count = seconds / sizes[i];
		return count + " " + units[i] + (count == 1 ? "" : "s") + " ago";
	}

	/// <summary>
	/// A label that pops up at position, rises and fades away, then is destroyed.
	/// </summary>
	public static void BounceAndFadeLabel(string text, Vector3 position, float scale, Color? color = null, Color? color2 = null,
	                                      float delay = 0, float duration = 1.5f) {
		BasicTextLabel label = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("UI/GenericLabel"))).GetComponent<BasicTextLabel>();
		label.UpdateText(text);
		if (color != null) {
			label.FrontText.color = color.Value;
			label.FrontText.color2 = color2 ?? color.Value;
		}
		label.transform.position = position;
		label.transform.localScale = Vector3.zero;
		label.transform.DOScale(Vector3.one * scale, 0.4f).SetDelay(delay).SetEase(Ease.OutBack);
		label.transform.DOMove(position + Vector3.up, duration).SetDelay(delay).SetEase(Ease.OutSine);
		label.FadeOut(0.3f, delay + duration - 0.3f);
		UnityEngine.Object.Destroy(label.gameObject, delay + duration);
	}

	public static void ShowSparklesPS(Vector3 localOffset, Transform parent) {
		GameObject sparkles = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Particles/SparklesPS"));
		sparkles.transform.parent = parent;
		sparkles.transform.localPosition = localOffset;
		UnityEngine.Object.Destroy(sparkles, sparkles.GetComponent<ParticleSystem>().duration);
	}

	/// <summary>
	/// -1 or 1, at random.
	/// </summary>
	public static int GetRandomDirection() {
		return UnityEngine.Random.value < 0.5f ? -1 : 1;
	}

	public static Color32 ColorFromHex(int hex) {
		return new Color32((byte)(hex >> 16 & 0xff), (byte)(hex >> 8 & 0xff), (byte)(hex & 0xff), 255);
	}

	public static void Log(string message) {
		Debug.Log(message);
	}

	public static void Log(string tag, string message) {
		Debug.Log("[" + tag + "] " + message);
	}

	/// <summary>
	/// Counts the label's number from one value to another; with bounce the label pops when it
	/// gets there.
	/// </summary>
	public static void TweenText(BasicTextLabel label, int from, int to, float duration, bool bounce, float delay) {
		TweenNumber(label.transform, value => label.UpdateText(NumberToShortString(value, 5)), from, to, duration, bounce, delay);
	}

	public static void TweenText(tk2dTextMesh textMesh, int from, int to, float duration, bool bounce, float delay) {
		TweenNumber(textMesh.transform, value => textMesh.text = NumberToShortString(value, 5), from, to, duration, bounce, delay);
	}

	private static void TweenNumber(Transform target, Action<int> show, int from, int to, float duration, bool bounce, float delay) {
		int value = from;
		show(from);
		DOTween.To(() => value, x => { value = x; show(x); }, to, duration).SetDelay(delay).SetEase(Ease.OutCubic).OnComplete(() => {
			if (bounce) {
				target.DOPunchScale(Vector3.one * 0.3f, 0.4f, 4, 0.5f);
			}
		});
	}
}

using UnityEngine;
using DG.Tweening;

/// <summary>
/// The background music's volume: faded down for effects and while the game waits to restart.
/// </summary>
public class SoundManager : Singleton<SoundManager> {
	public float backgroundMusicVolume = 1f;

	public void FadeBackgroundMusic(float targetVolume, float duration) {
		DOTween.Kill(this);
		DOTween.To(() => backgroundMusicVolume, x => backgroundMusicVolume = x, targetVolume, duration).SetId(this).SetUpdate(true);
	}

	public void WaitForReboot() {
		FadeBackgroundMusic(0f, 0.5f);
	}

	public void Reboot() {
		FadeBackgroundMusic(1f, 0.5f);
	}
}

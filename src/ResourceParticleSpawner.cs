using UnityEngine;
using DG.Tweening;

/// <summary>
/// Flies resource icons from a point to where that resource is shown, such as its bar on the HUD.
/// </summary>
public static class ResourceParticleSpawner {
	/// <summary>
	/// The icons leave 0.05 s apart after delay, each of the given scale and taking duration
	/// seconds to arrive, where it is destroyed.
	/// </summary>
	public static void SpawnResourceParticles(ResourceType type, int count, Vector3 from, Vector3 to, float delay = 0f, float scale = 1f, float duration = 1f) {
		for (int i = 0; i < count; i++) {
			GameObject icon = new GameObject(type + "Particle");
			icon.AddComponent<tk2dSprite>().SetSprite(UIManager.GetResourceIcon(type));
			icon.transform.position = from + new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(-0.3f, 0.3f));
			icon.transform.localScale = Vector3.zero;
			icon.transform.DOScale(Vector3.one * scale, 0.2f).SetDelay(delay + i * 0.05f).SetEase(Ease.OutBack);
			icon.transform.DOMove(to, duration).SetDelay(delay + i * 0.05f + 0.2f).SetEase(Ease.InBack)
				.OnComplete(() => Object.Destroy(icon));
		}
	}
}

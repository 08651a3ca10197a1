using UnityEngine;

/// <summary>
/// A condition placed on a tutorial object; a subclass tells whether it holds.
/// </summary>
public abstract class OnboardingCondition : MonoBehaviour {
	protected abstract bool Check();
}

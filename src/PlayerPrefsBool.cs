/*
 * Onboarding check that passes when the PlayerPrefs int under prefKey, read as true only when it
 * is 1, equals passIfValueIs; a key never saved reads as 0, so as false.
 */
using UnityEngine;

public class PlayerPrefsBool : OnboardingCondition
{
    [SerializeField]
    private string prefKey;

    [SerializeField]
    private bool passIfValueIs;

    protected override bool Check()
    {
        bool val = PlayerPrefs.GetInt(prefKey) == 1;

        return val == passIfValueIs;
    }
}

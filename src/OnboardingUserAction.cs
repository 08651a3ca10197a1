/// <summary>
/// The user action for a tutorial step: none, a click or a button.
/// </summary>
public enum OnboardingUserAction {
	None,
	Click,
	Button
}

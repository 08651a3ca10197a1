using UnityEngine;

/// <summary>
/// Where this build takes its asset bundles from, and the platform folder names the bundle server
/// and this build use.
/// </summary>
public class PlatformSetup : Singleton<PlatformSetup> {
	public enum AssetBundlesSetup {
		None,
		BackupServer
	}

	public AssetBundlesSetup AssetBundlesSetupType = AssetBundlesSetup.None;

	public string CustomPlatformString {
		get { return Application.platform.ToString(); }
	}

	public string ServerPlatformString {
		get {
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				return "ios";
			} else if (Application.platform == RuntimePlatform.Android) {
				return "android";
			}
			return "desktop";
		}
	}
}

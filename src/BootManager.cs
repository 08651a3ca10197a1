using UnityEngine;

/// <summary>
/// The boot scene's one object: logs in to the game server, takes the game config from the reply,
/// starts the store and the asset bundles, then loads the planet scene. A failed log-in shows an
/// error and tries again when it is closed.
/// </summary>
public class BootManager : MonoBehaviour {
	void Start() {
		Singleton<AppStateManager>.Instance.Init();
		LogIn();
	}

	void LogIn() {
		// This device has no remote push service, so there is no push token to send.
		Singleton<NetworkManager>.Instance.Initialize(UserState.CurrentPlayer.userName, null, SystemInfo.deviceUniqueIdentifier, OnInitialized);
	}

	void OnInitialized(NetworkResponse response) {
		if (!response.IsSuccessful) {
			ErrorMessage.Display("Connection error", "Couldn't reach the game server (" + response.FailureReason + ").", "Retry").OnComplete(LogIn);
			return;
		}
		GameConfig.Instance.Init(response.ResponseData.GetObject("config"));
		IAPManager.Init();
		Singleton<IAPManager>.Instance.GetProducts();

		AssetBundlesManager assetBundles = gameObject.AddComponent<AssetBundlesManager>();
		assetBundles.OnReady = () => Application.LoadLevel("Planet");
		assetBundles.Download();
	}
}

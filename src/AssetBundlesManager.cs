/*
 * Downloads versioned asset bundle files into a local directory and loads them back from disk.
 * Download fetches manifest.json from remoteRootURL and copies each listed file's version into
 * fileVersions. It then either reports the files as cached or starts one DownloadWWW coroutine per
 * missing "<folder>/<folder>_v<version>.assetbundle", counting them in pendingDownloads.
 * OnFilesReady restarts Download if any file is missing or empty; otherwise it sets Ready, fires
 * OnReady, clears both callbacks and stores each version in PlayerPrefs. LoadAsset builds the same
 * path, so fileVersions must already hold the folder's version before it is called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using System;
using System.IO;

public class AssetBundlesManager : MonoBehaviour
{
	public enum State
	{
		Idle,
		Downloading,
		Downloaded,
		Ready,
		Cached,
		Disabled,
	}
	
	[HideInInspector]
	public string directory;
	
	[HideInInspector]
	public string remoteRootURL;
	
	/// <summary>
	/// Maps folder name to bundle version and is filled from the manifest. Entries from earlier
	/// manifests stay, and a name listed again is overwritten.
	/// </summary>
	[HideInInspector]
	public Dictionary<string, int> fileVersions = new Dictionary<string, int>();
	
	private State state;
	public State CurrentState
	{
		get
		{
			return state;
		}
	}
	private Dictionary<string, int> remoteFileVersions;
	/// <summary>
	/// Number of DownloadWWW coroutines not yet finished; the one that brings it to zero calls
	/// OnFilesReady.
	/// </summary>
	private int pendingDownloads;
	
	private static AssetBundlesManager instance;
	public static AssetBundlesManager Instance
	{
		get
		{
			return instance;
		}
	}
	
	public void Awake()
	{
		// Instance refers to whichever manager ran Awake last, and is null before any has.
		instance = this;

		// Starting Disabled makes the first Download call only switch to Ready and fire OnReady;
		// only calls after that fetch the manifest.
		state = State.Disabled;
	}
	
	public bool IsCached
	{
		get
		{
            return true;
		}
	}
	
	public AssetBundle LoadAsset(string folderName)
	{
        Debug.Log("folderName: "+folderName);
        Debug.Log(fileVersions[folderName]);
        // A folder with no version throws outside the try block, at the lookup above.
        string folderPath = Path.Combine(directory, folderName);
        // Example: folderName "Ships" at version 3 gives directory/Ships/Ships_v3.assetbundle.
        string filename = Path.Combine(folderPath, folderName + "_v" + fileVersions[folderName] + ".assetbundle");
        filename = filename.Replace("\\", "/");
        Debug.Log(filename);

        try
        {
            WWW www = new WWW("file://" + filename);

            while(!www.isDone)
            {
                Debug.Log("loading ab");
            }
            AssetBundle bundle = www.assetBundle;
            www.Dispose();



            return bundle;
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
        // Null is returned when creating or reading the request throws.
        return null;
    }
	
	public void Download()
	{
		if (state == State.Disabled)
		{
			state = State.Ready;
			if (OnReady != null)
			{
				OnReady();
			}
			return;
		}
		state = State.Downloading;
		Directory.CreateDirectory(directory);
		
		// The network manager's useBackupRootURL flag is on whenever the platform's asset bundle
		// setup type is anything but None.
		NetworkManager.Instance.useBackupRootURL 
			= PlatformSetup.Instance.AssetBundlesSetupType != PlatformSetup.AssetBundlesSetup.None;
		NetworkManager.Instance.SmartDownload(
			remoteRootURL + "manifest.json",
			(www) =>
			{
				JSONObject manifestJSON = JSONObject.Parse(www.text);
				string remotePlatformString = manifestJSON.GetString("ActiveBundle");
				// The bundles lie under the manifest's active bundle name; the root URL itself is kept
				// for the next download.
				string bundlesRootURL = (remoteRootURL + remotePlatformString + "/").Replace(
					PlatformSetup.Instance.CustomPlatformString.ToLower(),
					PlatformSetup.Instance.ServerPlatformString.ToLower());
				Debug.Log("Assets remote root: " + bundlesRootURL);
				JSONArray remoteFiles = manifestJSON.GetArray("Files");
				for (int i = 0; i < remoteFiles.Length; i++)
				{
					JSONObject file = remoteFiles[i].Obj;
					string name = file.GetString("Name");
					// Manifest versions are numbers truncated to int, so 3.0 becomes 3.
					int version = (int)file.GetNumber("Version");
					fileVersions[name] = version;
				}
				
				// check first if all files are cached
				if (IsCached)
				{
					Debug.Log("All AssetBundles are cached");
					state = State.Cached;
					if (OnCached != null)
					{
						OnCached();
					}
					OnFilesReady();
				}
				else
				{
					// Every subfolder of persistentDataPath/Assets is deleted, with its contents,
					// before new files are fetched.
					string dir = Path.Combine(Application.persistentDataPath, "Assets");
					if (Directory.Exists(dir))
					{
						foreach (string subDir in Directory.GetDirectories(dir))
						{
							Directory.Delete(subDir, true);
						}
					}
						
					state = State.Downloaded;
					
					foreach (string folder in fileVersions.Keys)
					{
						string folderPath 
							= Path.Combine(directory, folder);
						string filename = Path.Combine(folderPath, folder + "_v" + fileVersions[folder] + ".assetbundle");

                        Debug.Log(folderPath);
                        Debug.Log(filename);

                        // One coroutine is started per missing file; the last one to finish calls
                        // OnFilesReady, whether or not it succeeded.
                        if (!System.IO.File.Exists(filename))
						{
							Directory.CreateDirectory(folderPath);
							pendingDownloads++;
							// The remote URL mirrors the local layout, for example bundlesRootURL
							// + "Ships/Ships_v3.assetbundle".
							StartCoroutine(DownloadWWW(bundlesRootURL + folder + "/" + folder + "_v" + fileVersions[folder] + ".assetbundle", filename));  
						}
					}
				}
			},
			null,
			error => ErrorMessage.Display("Download failed", error));
	}
	
	/// <summary>
	/// Polls the request once per frame. Bytes are written only when there is no error, so a failed
	/// file stays missing and is caught by the check in OnFilesReady.
	/// </summary>
	private IEnumerator DownloadWWW(string url, string toFilename)
	{
		WWW www = new WWW(url);
		while (!www.isDone)
		{
			yield return null;
		}
		if (string.IsNullOrEmpty(www.error))
		{
			System.IO.File.WriteAllBytes(toFilename, www.bytes);
		}
		if (--pendingDownloads == 0)
		{
			OnFilesReady();
		}
	}
	
	/// <summary>
	/// Any missing or zero-length file restarts Download from the manifest, so this repeats until
	/// every listed file is present with content.
	/// </summary>
	private void OnFilesReady()
	{
		foreach (string folder in fileVersions.Keys)
		{
			string folderPath = Path.Combine(directory, folder);
			string filename = Path.Combine(folderPath, folder + "_v" + fileVersions[folder] + ".assetbundle");
			if (File.Exists(filename))
			{
				FileInfo fileInfo = new FileInfo(filename);
				if (fileInfo.Length == 0)
				{
					Debug.Log("Retrying...");
					Download();
					return;
				}
			}
			else
			{
				Debug.Log("Retrying...");
				Download();
				return;
			}
		}

		state = State.Ready;
		if (OnReady != null)
		{
			OnReady();
		}
		// Both callbacks are cleared, so a listener must register again to hear the next
		// completion.
		OnReady = null;
		OnCached = null;
		
		foreach (string folder in fileVersions.Keys)
		{
			// Each version is saved under the key "<folder>_Version".
			PlayerPrefs.SetInt(folder + "_Version", fileVersions[folder]);
		}
	}
	
	public Action OnReady;
	public Action OnCached;
}

/*
 * Restarts the game by reloading the boot scene when the app resumes after a long pause, and can
 * freeze play until that restart. OnApplicationPause stores the pause time and later measures the
 * gap on resume. Reboot and WaitForReboot share the waitingForReboot flag and the global time
 * scale. IAPManager clears rebootOnResume while a store purchase is open.
 */
using UnityEngine;
using Holoville.HOTween;

public class AppStateManager: Singleton<AppStateManager>
{
    public bool waitingForReboot = false;
    public bool rebootOnResume = true;

    /// <summary>
    /// Realtime clock value taken at the last pause; read on resume to measure how long the app was
    /// away.
    /// </summary>
    float sessionEndTimestamp;

    void OnApplicationPause(bool pause)
    {
        Debug.Log("PAUSE CHANGED " + pause + ", " + sessionEndTimestamp + ", " + Time.realtimeSinceStartup);

        if (pause) {
            sessionEndTimestamp = Time.realtimeSinceStartup;
        }
        else {
            OnResume();
        }
    }

    public void Init()
    {

    }

    void OnResume()
    {
        Debug.Log("TIME PASSED " + (Time.realtimeSinceStartup - sessionEndTimestamp));

        // Reboots only when allowed and more than 20 seconds passed, e.g. paused at 100 and
        // resumed at 125 gives 25, which reboots, while 115 gives 15, which does not.
        if ( rebootOnResume && (Time.realtimeSinceStartup - sessionEndTimestamp) > 20 ) {
            Reboot();
        }

        // Runs on every resume, rebooted or not, passing 86400 seconds (24 * 60 * 60) for the
        // "comeBack24h" notification.
        PushNotifications.Instance.overwriteLocalNotification(24 * 60 * 60, "Your island needs you, come back and build it!", "comeBack24h", 1);
    }

    public void Reboot()
    {
        // Skips the reload when the boot scene is already loaded, so repeated calls do nothing
        // there.
        if (!IsInBootScreen) {
            waitingForReboot = false;
            // Undoes the zero time scale that WaitForReboot sets, so the reloaded scene does not
            // start frozen.
            Time.timeScale = 1;
            HOTween.Kill();
            Application.LoadLevel("boot");
            SoundManager.Instance.Reboot();
        }
    }

    public bool IsInBootScreen
    {
        get {
            return Application.loadedLevelName == "boot";
        }
    }

    public void WaitForReboot()
    {
        waitingForReboot = true;
        // A time scale of 0 halts scaled time until Reboot sets it back to 1.
        Time.timeScale = 0;
        SoundManager.Instance.WaitForReboot();
    }
}

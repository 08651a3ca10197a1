using UnityEngine;

/// <summary>
/// Reports a caught error with its stack trace to the log.
/// </summary>
public static class ErrorHandler {
	public static void HandleLog(string message, string stackTrace, LogType type) {
		if (type == LogType.Error || type == LogType.Exception) {
			Debug.LogError(type + ": " + message + "\n" + stackTrace);
		} else {
			Debug.Log(type + ": " + message);
		}
	}
}

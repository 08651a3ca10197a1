using System.Collections.Generic;

/// <summary>
/// The game's analytics calls: an event name with its parameters, given as a dictionary or as
/// key/value pairs, handed on to the GameOps SDK.
/// </summary>
public static class GameOpsUtils {
	public static void ReportEvent(string eventName) {
		ReportEvent(eventName, new Dictionary<string, object>());
	}

	public static void ReportEvent(string eventName, params object[] keyValuePairs) {
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		for (int i = 0; i + 1 < keyValuePairs.Length; i += 2) {
			parameters[keyValuePairs[i].ToString()] = keyValuePairs[i + 1];
		}
		ReportEvent(eventName, parameters);
	}

	public static void ReportEvent(string eventName, Dictionary<string, object> parameters) {
		GameOps.ReportEvent(eventName, parameters);
	}
}

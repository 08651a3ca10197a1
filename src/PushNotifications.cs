/*
 * Holds scheduled notifications in a dictionary on the Singleton instance; scheduling records and
 * logs an entry, and cancelling removes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The device's local notifications: one scheduled notification per id, replaced when the id is
/// scheduled again.
/// </summary>
public class PushNotifications : Singleton<PushNotifications> {
	public class LocalNotification {
		public string id;
		public string message;
		public int badge;
		public DateTime fireDate;
	}

	public Dictionary<string, LocalNotification> scheduled = new Dictionary<string, LocalNotification>();

	public void overwriteLocalNotification(int secondsFromNow, string message, string id, int badge) {
		LocalNotification notification = new LocalNotification();
		notification.id = id;
		notification.message = message;
		notification.badge = badge;
		// The fire time is the local clock plus the delay, so a negative delay gives a time
		// already past.
		notification.fireDate = DateTime.Now.AddSeconds(secondsFromNow);
		scheduled[id] = notification;
		Debug.Log("Local notification " + id + " scheduled in " + secondsFromNow + " s: " + message);
	}

	public void cancelLocalNotification(string id) {
		// An unknown id is not in the dictionary, so cancelling it does nothing and logs nothing.
		if (scheduled.Remove(id)) {
			Debug.Log("Local notification " + id + " cancelled");
		}
	}
}

// Stand-in for the Facebook SDK: a sign-in service is not here; the login and the friends come from
// this stand-in's own data file (facebook.json), and an app request answers with no one invited.
// Replies come on the engine's frame thread, as the SDK's do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;

public delegate void FacebookDelegate(FBResult result);
public delegate void InitDelegate();

public enum HttpMethod { GET, POST }

public class FBResult {
	public string Text { get; private set; }
	public string Error { get; private set; }
	public FBResult(string text, string error) { Text = text; Error = error; }
}

public static class FB {
	static JsonObject account;
	static bool cancelNextLogin;

	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get; private set; }
	public static string UserId { get; private set; }
	public static string AccessToken { get; private set; }

	// A new game (Engine.Reset) starts logged out.
	static FB() {
		Engine.Cleared += () => IsInitialized = IsLoggedIn = cancelNextLogin = false;
	}

	// For tests: the player cancels the next login.
	public static void CancelNextLogin() { cancelNextLogin = true; }

	public static void Init(InitDelegate onInitComplete) {
		using (Stream data = Assembly.GetExecutingAssembly().GetManifestResourceStream("facebook.json")) {
			account = JsonNode.Parse(data).AsObject();
		}
		IsInitialized = true;
		Engine.Post(() => onInitComplete());
	}

	public static void Login(string scope, FacebookDelegate callback) {
		bool cancelled = cancelNextLogin;
		cancelNextLogin = false;
		IsLoggedIn = !cancelled;
		UserId = cancelled ? null : (string)account["user"]["id"];
		AccessToken = cancelled ? null : (string)account["accessToken"];
		Engine.Post(() => callback(new FBResult(cancelled ? "{\"cancelled\":true}" : "{\"user_id\":\"" + UserId + "\"}", null)));
	}

	// Only the friends list is served: {"data":[{"id","name"}, ...]}.
	public static void API(string query, HttpMethod method, FacebookDelegate callback) {
		FBResult result = IsLoggedIn && query == "/me/friends"
			? new FBResult(new JsonObject { ["data"] = account["friends"].DeepClone() }.ToJsonString(), null)
			: new FBResult(null, "Not available: " + query);
		Engine.Post(() => callback(result));
	}

	public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback) {
		Engine.Post(() => callback(new FBResult("{\"to\":[]}", null)));
	}
}

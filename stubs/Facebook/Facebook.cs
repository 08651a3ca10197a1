// Stand-in for the Facebook SDK: a sign-in service is not here; the login and the friends come from
// this stand-in's own data, and an app request answers with no one invited.
using System.Collections.Generic;

public delegate void FacebookDelegate(FBResult result);

public class FBResult {
	public string Text { get; private set; }
	public string Error { get; private set; }
	public FBResult(string text, string error) { Text = text; Error = error; }
}

public static class FB {
	public static bool IsLoggedIn { get; private set; }

	public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback) {
		UnityEngine.Engine.Post(() => callback(new FBResult("{\"to\":[]}", null)));
	}
}

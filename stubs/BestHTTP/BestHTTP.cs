// Replacement for BestHTTP, over HttpClient: a POST of the form fields added; the callback runs on
// the engine's frame thread, with a null response when the request could not be made. HttpClient
// takes the standard proxy setting (http_proxy), which points the game's server at this machine.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP {
	public enum HTTPMethods { Get, Post }

	public enum HTTPRequestStates { Initial, Processing, Finished, Error }

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPResponse {
		public string DataAsText { get; private set; }
		public HTTPResponse(string text) { DataAsText = text; }
	}

	public class HTTPRequest {
		// The server's listener drops a kept-alive connection after 15 s idle: none is reused that late.
		static HttpClient client = new HttpClient(new SocketsHttpHandler { PooledConnectionIdleTimeout = TimeSpan.FromSeconds(10) });
		Uri uri;
		HTTPMethods method;
		OnRequestFinishedDelegate callback;
		List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public object Tag { get; set; }
		public HTTPRequestStates State { get; private set; }
		public Exception Exception { get; private set; }

		public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback) {
			this.uri = uri;
			this.method = method;
			this.callback = callback;
		}

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

		public HTTPRequest Send() {
			State = HTTPRequestStates.Processing;
			Engine.BeginAsync();
			Task.Run(async () => {
				HTTPResponse response = null;
				try {
					HttpResponseMessage reply = method == HTTPMethods.Post
						? await client.PostAsync(uri, new FormUrlEncodedContent(fields))
						: await client.GetAsync(uri);
					response = new HTTPResponse(await reply.Content.ReadAsStringAsync());
					State = HTTPRequestStates.Finished;
				} catch (Exception e) {
					Exception = e;
					State = HTTPRequestStates.Error;
				}
				Engine.Post(() => callback(this, response));
				Engine.EndAsync();
			});
			return this;
		}

		public override string ToString() { return method + " " + uri; }
	}
}

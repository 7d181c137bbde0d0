// Stand-in for the Unity engine: WWW, WWWForm, UnityWebRequest (real HTTP via HttpClient; env UNITY_WEB_HOST redirects every request).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		public byte[] data => new FormUrlEncodedContent(fields).ReadAsByteArrayAsync().Result;
	}

	// One HTTP exchange on a background task; the frame loop waits for it (see Engine.Frame).
	internal sealed class WebCall
	{
		/// <summary>
		/// Every request here shares a fixed 10-second timeout, whereas Unity's UnityWebRequest has
		/// no timeout by default (timeout 0).
		/// </summary>
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		public volatile bool done;
		public string error; public byte[] body = new byte[0]; public long code;

		public WebCall(string url, WWWForm form, string method = null)
		{
			var host = Environment.GetEnvironmentVariable("UNITY_WEB_HOST");
			Task.Run(async () =>
			{
				try
				{
					var uri = new Uri(url);
					if (!string.IsNullOrEmpty(host)) uri = new Uri("http://" + host + uri.PathAndQuery);
					var req = new HttpRequestMessage(new HttpMethod(method ?? (form != null ? "POST" : "GET")), uri);
					if (form != null) req.Content = new FormUrlEncodedContent(form.fields);
					using var res = await client.SendAsync(req);
					code = (int)res.StatusCode;
					body = await res.Content.ReadAsByteArrayAsync();
					if (!res.IsSuccessStatusCode) error = code + " " + res.ReasonPhrase;
				}
				catch (TaskCanceledException) { error = "Request timeout"; }
				catch (Exception e) { error = e.InnerException?.Message ?? e.Message; }
				finally { done = true; }
			});
			Engine.webWaits.Add(() => done);
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly WebCall call;
		public string url { get; }
		public WWW(string url) { this.url = url; call = new WebCall(url, null); }
		public WWW(string url, WWWForm form) { this.url = url; call = new WebCall(url, form); }
		public bool isDone => call.done;
		/// <summary>
		/// Unity's WWW reports progress rising between 0 and 1 as data arrives; this stub reports 0
		/// until the call is done and then 1.
		/// </summary>
		public float progress => call.done ? 1 : 0;
		public string error => call.done ? call.error : null;
		public byte[] bytes => call.done ? call.body : new byte[0];
		public string text => call.done ? System.Text.Encoding.UTF8.GetString(call.body) : "";
		public override bool keepWaiting => !call.done;
		public void Dispose() { }
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler { internal WebCall call; public byte[] data => call?.body; public string text => call == null ? null : System.Text.Encoding.UTF8.GetString(call.body); }
	public class UnityWebRequestAsyncOperation : AsyncOperation { public UnityWebRequest webRequest { get; internal set; } }

	public class UnityWebRequest : IDisposable
	{
		WebCall call; readonly WWWForm form;
		public string url, method;
		public DownloadHandler downloadHandler = new DownloadHandler();
		public UnityWebRequest(string url, string method = "GET", WWWForm form = null) { this.url = url; this.method = method; this.form = form; }
		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);
		public static UnityWebRequest Post(string uri, WWWForm form) => new UnityWebRequest(uri, "POST", form);
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			call = new WebCall(url, form, method);
			downloadHandler.call = call;
			var op = new UnityWebRequestAsyncOperation { webRequest = this };
			Engine.webWaits.Add(() => { if (call.done && !op.isDone) op.Finish(); return call.done; });
			return op;
		}
		public bool isDone => call != null && call.done;
		public string error => isDone ? call.error : null;
		public long responseCode => isDone ? call.code : 0;
		public bool isNetworkError => isDone && call.error != null && call.code == 0;
		public bool isHttpError => isDone && call.code >= 400;
		public void Dispose() { }
	}
}

// Stand-in for Unity's WWW and WWWForm: real HTTP through System.Net.Http.HttpClient, done in the
// background and polled with isDone. Where the host gives a server address (Engine.ServerAddress,
// from GAME_SERVER), every request goes there, the original host becoming the first path segment.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, byte[]>> fields = new List<KeyValuePair<string, byte[]>>();
		readonly List<string[]> files = new List<string[]>();
		public Dictionary<string, string> headers
		{
			// Always the url-encoded type in this stub. Unity's WWWForm gives a multipart type
			// once binary data has been added.
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}
		public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, byte[]>(name, Encoding.UTF8.GetBytes(value ?? ""))); }
		public void AddField(string name, int value) { AddField(name, value.ToString()); }
		/// <summary>
		/// fileName and mimeType are ignored, and the bytes become one more url-encoded field.
		/// Unity's WWWForm builds a multipart form instead.
		/// </summary>
		public void AddBinaryData(string name, byte[] data, string fileName = null, string mimeType = null)
		{
			fields.Add(new KeyValuePair<string, byte[]>(name, data ?? new byte[0]));
		}
		public byte[] data
		{
			get
			{
				string body = string.Join("&", fields.Select(f => WWW.EscapeURL(f.Key) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.Value))).ToArray());
				return Encoding.UTF8.GetBytes(body);
			}
		}
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = true });
		readonly Task task;
		byte[] body = new byte[0];
		string errorText;
		Dictionary<string, string> headersIn = new Dictionary<string, string>();
		volatile bool done;
		public string url { get; private set; }

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			task = Task.Run(() => Fetch(url, postData, headers));
		}

		/// <summary>Where the request goes: the host's server address, the original host as the first path segment.</summary>
		public static string Route(string url)
		{
			if (string.IsNullOrEmpty(Engine.ServerAddress) || !(url.StartsWith("http://") || url.StartsWith("https://"))) return url;
			Uri u = new Uri(url);
			return Engine.ServerAddress.TrimEnd('/') + "/" + u.Host + u.PathAndQuery;
		}

		async Task Fetch(string target, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (target.StartsWith("file://") || (!target.Contains("://") && File.Exists(target)))
				{
					string path = target.StartsWith("file://") ? new Uri(target).LocalPath : target;
					if (File.Exists(path)) body = File.ReadAllBytes(path);
					else errorText = "Couldn't open file " + path;
					return;
				}
				HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, Route(target));
				if (postData != null)
				{
					req.Content = new ByteArrayContent(postData);
					req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
					foreach (KeyValuePair<string, string> h in headers)
						if (h.Key != "Content-Type") req.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using (HttpResponseMessage res = await client.SendAsync(req).ConfigureAwait(false))
				{
					body = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					Dictionary<string, string> got = new Dictionary<string, string>();
					got["STATUS"] = "HTTP/1.1 " + (int)res.StatusCode + " " + res.ReasonPhrase;
					foreach (KeyValuePair<string, IEnumerable<string>> h in res.Headers.Concat(res.Content.Headers))
						got[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value.ToArray());
					headersIn = got;
					if (!res.IsSuccessStatusCode) errorText = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				Exception inner = e.InnerException ?? e;
				errorText = inner.Message;
			}
			finally { done = true; }
		}

		public bool isDone { get { return done; } }
		/// <summary>
		/// Only 0 or 1 here. Unity's progress rises as the download goes on.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public string error { get { return done ? errorText : null; } }
		public byte[] bytes { get { return done ? body : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Dictionary<string, string> responseHeaders { get { return done ? headersIn : new Dictionary<string, string>(); } }
		public Texture2D texture
		{
			get { Texture2D t = new Texture2D(2, 2); t.LoadImage(bytes); return t; }
		}
		public AssetBundle assetBundle { get { return AssetBundle.Read(bytes); } }
		/// <summary>
		/// Does nothing in this stub. In Unity, Dispose aborts a request that is still running.
		/// </summary>
		public void Dispose() { }

		public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
		public static string EscapeURL(string s, Encoding e)
		{
			if (s == null) return null;
			StringBuilder b = new StringBuilder();
			foreach (byte c in e.GetBytes(s))
			{
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.') b.Append((char)c);
				else if (c == ' ') b.Append('+');
				else b.Append('%').Append(c.ToString("x2"));
			}
			return b.ToString();
		}
		public static string UnEscapeURL(string s) { return UnEscapeURL(s, Encoding.UTF8); }
		public static string UnEscapeURL(string s, Encoding e)
		{
			if (s == null) return null;
			if (s.IndexOf('%') < 0 && s.IndexOf('+') < 0) return s;
			List<byte> bytes = new List<byte>();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '+') bytes.Add((byte)' ');
				else if (s[i] == '%' && i + 2 < s.Length + 0 && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2])) { bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16)); i += 2; }
				else bytes.AddRange(e.GetBytes(s[i].ToString()));
			}
			return e.GetString(bytes.ToArray());
		}
	}
}

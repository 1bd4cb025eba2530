// Stand-in for UnityEngine (Unity 4.x): WWW over real HTTP. A coroutine that yields a WWW resumes once
// the request has finished (the frame loop waits for it, so a request takes one frame of game time).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task _task;
		byte[] _bytes = new byte[0];
		string _error;

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			_task = Send(url, postData, headers);
		}

		public bool isDone { get { return _task.IsCompleted; } }
		public string error { get { return isDone ? _error : null; } }
		public byte[] bytes { get { return isDone ? _bytes : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null)
				{
					req.Content = new ByteArrayContent(postData);
					if (headers != null)
						foreach (KeyValuePair<string, string> h in headers)
							if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value))
								req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
				HttpResponseMessage res = await _client.SendAsync(req).ConfigureAwait(false);
				_bytes = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				if (!res.IsSuccessStatusCode) _error = (int)res.StatusCode + " " + res.ReasonPhrase;
			}
			catch (Exception e)
			{
				_error = e.Message;
			}
		}

		internal bool Wait()
		{
			_task.Wait();
			return true;
		}
	}
}

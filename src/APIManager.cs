using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Game-server client. Each request is posted to CTSGlobals.API_URL + path and answered through the
/// callback on a later frame. Without a URL, or when the reply is not a JSON object, the answer is
/// "HTTP Error".
/// </summary>
public class APIManager : MonoBehaviour
{
	public delegate void ResponseCallback(APIResponse r);

	// Requests sent since the last ResetDux (the session handshake); the next one carries _dux + 1.
	private int _dux;

	public string Offset;

	public void ResetDux()
	{
		_dux = 0;
	}

	public void SendRequest(string path, Dictionary<string, object> data, ResponseCallback callback, object context = null)
	{
		StartCoroutine(DoRequest(path, data, callback, context));
	}

	private IEnumerator DoRequest(string path, Dictionary<string, object> data, ResponseCallback callback, object context)
	{
		APIResponse r = new APIResponse();
		r.Context = context;
		Dictionary<string, object> req = new Dictionary<string, object>();
		req.Add("path", path);
		req.Add("data", data);
		r.Request = req;

		IDictionary reply = null;
		if (string.IsNullOrEmpty(CTSGlobals.API_URL))
		{
			yield return null;
		}
		else
		{
			// Wire: POST UTF-8 JSON of data; headers Dux: n, Dux-Sign: GetBase64dux(MD5(Offset+path+n+body)); reply 200 + JSON object.
			string body = MiniJSONSS.Json.Serialize(data);
			string dux = (++_dux).ToString();
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add("Content-Type", "application/json");
			headers.Add("Dux", dux);
			headers.Add("Dux-Sign", SSTools.GetBase64dux(SSTools.GetMD5(Offset + path + dux + body)));
			WWW www = new WWW(CTSGlobals.API_URL + path, Encoding.UTF8.GetBytes(body), headers);
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				reply = MiniJSONSS.Json.Deserialize(www.text) as IDictionary;
			}
		}

		if (reply == null)
		{
			r.Error = "HTTP Error";
			r.Dict = new Dictionary<string, object>();
		}
		else
		{
			r.Error = SSTools.GetDictString("error", reply) ?? string.Empty;
			r.Dict = reply;
			r.Data = reply.Contains("data") ? reply["data"] : null;
		}
		callback(r);
	}
}

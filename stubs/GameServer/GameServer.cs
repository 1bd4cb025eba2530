// Stand-in for the game's server, on HttpListener at 127.0.0.1, state in memory. Wire as APIManager sends it: POST of a
// JSON object; reply a JSON object, "error" absent on success.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Server
{
	public class GameServer : IDisposable
	{
		public const int AdValue = 70;
		static readonly string[] Paths = { "/save/", "/introduce/", "/getsave/", "/putsave/", "/rate/", "/stats/", "/iap/", "/restore/" };
		public readonly List<Account> Accounts = new List<Account>();
		public readonly string Url;
		readonly HttpListener _listener = new HttpListener();
		string _offset;

		// Port 0 takes a free one.
		public static GameServer Start(int port)
		{
			if (port == 0)
			{
				TcpListener free = new TcpListener(IPAddress.Loopback, 0);
				free.Start();
				port = ((IPEndPoint)free.LocalEndpoint).Port;
				free.Stop();
			}
			return new GameServer(port);
		}

		GameServer(int port)
		{
			Url = "http://127.0.0.1:" + port;
			_listener.Prefixes.Add(Url + "/");
			_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			_listener.Close();
		}

		void Serve()
		{
			while (true)
			{
				HttpListenerContext c;
				try { c = _listener.GetContext(); }
				catch (Exception) { return; }
				string path = c.Request.Url.AbsolutePath;
				string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
				Dictionary<string, object> reply = Answer(path, body);
				Console.Error.WriteLine(path + " " + (reply.ContainsKey("error") ? reply["error"] : "ok"));
				byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(reply);
				c.Response.ContentType = "application/json";
				c.Response.OutputStream.Write(bytes, 0, bytes.Length);
				c.Response.Close();
			}
		}

		Dictionary<string, object> Answer(string path, string body)
		{
			_offset = Environment.GetEnvironmentVariable("API_OFFSET") ?? string.Empty;
			Dictionary<string, JsonElement> q = null;
			try { q = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(body); }
			catch (JsonException) { }
			if (q == null || Array.IndexOf(Paths, path) < 0)
				return Fail("errSystem");
			if (path == "/save/") return Save(q);
			Account a;
			string key = path == "/introduce/" ? "uniqueid" : path == "/rate/" || path == "/iap/" || path == "/restore/" ? "token" : null;
			string error = Check(q, key, out a);
			if (error != null) return Fail(error);
			switch (path)
			{
				case "/introduce/": return Introduce(a);
				case "/getsave/": return WithSave(Reply("savekey", a.SaveKey, "flags", 0), a);
				case "/putsave/": return PutSave(a, Str(q, "save"), Str(q, "ss"));
				case "/rate/": return Rate(a);
				case "/stats/": return Stats(a, q);
				// Garage: /iap/ {id, token, iapid, receipt} -> errIAPReceipt {iapid}; /restore/ {id, token} -> {} (nothing bought).
				case "/iap/": return Reply("error", "errIAPReceipt", "iapid", Str(q, "iapid"));
			}
			return Reply();
		}

		// {uniqueid?, name?, password?, device?, description, id?}: registers (no id), renames, sets the password, or logs
		// in to the profile with this name and password; the profile errors carry the caller's profile.
		Dictionary<string, object> Save(Dictionary<string, JsonElement> q)
		{
			string name = Str(q, "name"), password = Str(q, "password");
			Account me = null;
			string error = Int(q, "id") > 0 ? Check(q, "uniqueid", out me) : null;
			if (error != null) return Fail(error);
			Account other = Accounts.Find(a => a != me && a.Name == name);
			if (other != null && other.Password != null && password == other.Password)
				return WithSave(Fields(other, "savekey", other.SaveKey), other);
			if (me == null) me = Create(other == null ? name : null);
			if (other != null)
				return Fields(me, "error", other.Password == null ? "errNameNotAvailable" : password == null ? "errNoPassword" : "errNoAccess");
			if (name != null) me.Name = name;
			if (password != null) me.Password = password;
			return Fields(me, "savekey", me.SaveKey);
		}

		// {id, uniqueid, device, description, platform}: a new session token.
		Dictionary<string, object> Introduce(Account a)
		{
			a.Token = NewKey();
			return Reply("funds", a.Funds, "jobs", a.Jobs, "fuelprice", 1, "advalue", AdValue, "token", a.Token,
				"statserial", a.StatSerial, "secure", a.Password != null, "savekey", a.SaveKey);
		}

		// {save, ss, id}: ss is made with the current save key; the save is kept with its serial and a new key.
		Dictionary<string, object> PutSave(Account a, string save, string ss)
		{
			if (string.IsNullOrEmpty(save)) return Fail("errNotAvailable");
			if (ss != Hash(_offset + a.SaveKey + save + _offset)) return Fail("errSaveSerial");
			a.Save = save;
			a.SaveSerial = Hash(_offset + "SS" + save + _offset);
			a.SaveKey = NewKey();
			return Reply();
		}

		// {id, token}: pays three ad values, once.
		Dictionary<string, object> Rate(Account a)
		{
			if (a.Rated) return Fail("errRated");
			a.Rated = true;
			a.Funds += 3 * AdValue;
			return Reply("funds", a.Funds);
		}

		// {id, serial, stats}: a batch must carry the current serial; each (a session played) counts as a job.
		Dictionary<string, object> Stats(Account a, Dictionary<string, JsonElement> q)
		{
			JsonElement stats;
			if (Int(q, "serial") != a.StatSerial || !q.TryGetValue("stats", out stats) || stats.ValueKind != JsonValueKind.Object)
				return Fail("errStat");
			a.Jobs++;
			a.Stats.Add(stats.GetRawText());
			return Reply("serial", ++a.StatSerial);
		}

		// errNoProfile for an unknown id, else errNoAccess or errToken when the unique id or token (key) differs.
		string Check(Dictionary<string, JsonElement> q, string key, out Account a)
		{
			int id = Int(q, "id");
			a = Accounts.Find(x => x.Id == id);
			if (a == null) return "errNoProfile";
			if (key == null || Str(q, key) == (key == "token" ? a.Token : a.UniqueId)) return null;
			return key == "token" ? "errToken" : "errNoAccess";
		}

		Account Create(string name)
		{
			Account a = new Account { Id = Accounts.Count + 1, UniqueId = NewKey(), SaveKey = NewKey() };
			a.Name = name ?? "Company " + a.Id;
			Accounts.Add(a);
			return a;
		}

		Dictionary<string, object> WithSave(Dictionary<string, object> r, Account a)
		{
			if (a.Save == null) return r;
			r["save"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(a.Save));
			r["ss"] = a.SaveSerial;
			return r;
		}

		static Dictionary<string, object> Fields(Account a, params object[] more)
		{
			Dictionary<string, object> r = Reply(more);
			r["id"] = a.Id;
			r["name"] = a.Name;
			r["uniqueid"] = a.UniqueId;
			return r;
		}

		static Dictionary<string, object> Fail(string error)
		{
			return Reply("error", error);
		}

		static Dictionary<string, object> Reply(params object[] pairs)
		{
			Dictionary<string, object> r = new Dictionary<string, object>();
			for (int i = 0; i < pairs.Length; i += 2) r[(string)pairs[i]] = pairs[i + 1];
			return r;
		}

		static string Hash(string s) { return Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(s))); }
		static string NewKey() { return Guid.NewGuid().ToString("N"); }

		static string Str(Dictionary<string, JsonElement> q, string key)
		{
			return q.ContainsKey(key) && q[key].ValueKind == JsonValueKind.String ? q[key].GetString() : null;
		}

		static int Int(Dictionary<string, JsonElement> q, string key)
		{
			int n;
			return q.ContainsKey(key) && q[key].ValueKind == JsonValueKind.Number && q[key].TryGetInt32(out n) ? n : 0;
		}
	}
}

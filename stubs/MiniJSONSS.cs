// Stand-in for MiniJSON (namespace MiniJSONSS), on System.Text.Json: objects are Dictionary<string,object>, arrays List<object>,
// whole numbers long, other numbers double; Deserialize returns null on invalid JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace MiniJSONSS
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			// Nesting deeper than 64 levels makes JsonDocument throw, so such input gives null
			// here, whereas MiniJSON's own recursive parser has no depth limit.
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
					return Read(doc.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> d = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
						d[p.Name] = Read(p.Value);
					return d;
				case JsonValueKind.Array:
					List<object> l = new List<object>();
					foreach (JsonElement i in e.EnumerateArray())
						l.Add(Read(i));
					return l;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long n;
					return e.TryGetInt64(out n) ? n : (object)e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		public static string Serialize(object obj)
		{
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms))
					Write(w, obj);
				return System.Text.Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object obj)
		{
			if (obj == null)
				w.WriteNullValue();
			else if (obj is string)
				w.WriteStringValue((string)obj);
			else if (obj is bool)
				w.WriteBooleanValue((bool)obj);
			else if (obj is IDictionary)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry de in (IDictionary)obj)
				{
					w.WritePropertyName(de.Key.ToString());
					Write(w, de.Value);
				}
				w.WriteEndObject();
			}
			else if (obj is IList)
			{
				w.WriteStartArray();
				foreach (object o in (IList)obj)
					Write(w, o);
				w.WriteEndArray();
			}
			else if (obj is float)
				w.WriteRawValue(((float)obj).ToString("R", CultureInfo.InvariantCulture));
			else if (obj is double)
				w.WriteRawValue(((double)obj).ToString("R", CultureInfo.InvariantCulture));
			else if (obj is decimal)
				w.WriteNumberValue((decimal)obj);
			else if (obj is ulong)
				w.WriteNumberValue((ulong)obj);
			else if (obj is sbyte || obj is byte || obj is short || obj is ushort || obj is int || obj is uint || obj is long)
				w.WriteNumberValue(Convert.ToInt64(obj));
			else
				w.WriteStringValue(obj.ToString());
		}
	}
}

// Stand-in for the MiniJSON library (MiniJSON.Json and the copy the Facebook SDK ships as
// Facebook.MiniJSON.Json): a plain replacement that hands on to System.Text.Json. Deserialize
// builds exactly Dictionary<string,object>, List<object>, long (integers), double, string, bool
// and null, and gives null for text that is not JSON; Serialize writes dictionaries, lists,
// strings, numbers, bools and null (anything else as its ToString()).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					return Read(doc.RootElement);
				}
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
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
					{
						dict[p.Name] = Read(p.Value);
					}
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray())
					{
						list.Add(Read(item));
					}
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long l;
					if (e.TryGetInt64(out l))
					{
						return l;
					}
					return e.GetDouble();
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
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				{
					Write(writer, obj);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object obj)
		{
			if (obj == null)
			{
				w.WriteNullValue();
			}
			else if (obj is string || obj is char || obj is Enum)
			{
				w.WriteStringValue(obj.ToString());
			}
			else if (obj is bool)
			{
				w.WriteBooleanValue((bool)obj);
			}
			else if (obj is IDictionary)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)obj)
				{
					w.WritePropertyName(entry.Key.ToString());
					Write(w, entry.Value);
				}
				w.WriteEndObject();
			}
			else if (obj is IList)
			{
				w.WriteStartArray();
				foreach (object item in (IList)obj)
				{
					Write(w, item);
				}
				w.WriteEndArray();
			}
			else if (obj is float)
			{
				w.WriteNumberValue((float)obj);
			}
			else if (obj is double)
			{
				w.WriteNumberValue((double)obj);
			}
			else if (obj is decimal)
			{
				w.WriteNumberValue((decimal)obj);
			}
			else if (obj is ulong)
			{
				w.WriteNumberValue((ulong)obj);
			}
			else if (obj is IConvertible && obj.GetType().IsPrimitive)
			{
				w.WriteNumberValue(Convert.ToInt64(obj));
			}
			else
			{
				w.WriteStringValue(obj.ToString());
			}
		}
	}
}

namespace Facebook.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			return global::MiniJSON.Json.Deserialize(json);
		}

		public static string Serialize(object obj)
		{
			return global::MiniJSON.Json.Serialize(obj);
		}
	}
}

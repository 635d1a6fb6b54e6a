// Stand-in for MiniJSON: Json.Serialize / Json.Deserialize in MiniJSON's shapes, the parsing and
// writing done by System.Text.Json.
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
		/// <summary>
		/// Objects as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, whole
		/// numbers as long, other numbers as double; null for text that is not JSON.
		/// </summary>
		public static object Deserialize(string a_json)
		{
			if (a_json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument document = JsonDocument.Parse(a_json))
				{
					return Read(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object Read(JsonElement a_element)
		{
			switch (a_element.ValueKind)
			{
			case JsonValueKind.Object:
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				foreach (JsonProperty property in a_element.EnumerateObject())
				{
					dictionary[property.Name] = Read(property.Value);
				}
				return dictionary;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in a_element.EnumerateArray())
				{
					list.Add(Read(item));
				}
				return list;
			case JsonValueKind.String:
				return a_element.GetString();
			case JsonValueKind.Number:
				return a_element.TryGetInt64(out long whole) ? (object)whole : a_element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		/// <summary>
		/// Dictionaries as objects, lists and arrays as arrays, numbers, booleans and strings as
		/// themselves, anything else (enums, chars, dates...) as its ToString().
		/// </summary>
		public static string Serialize(object a_value)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				{
					Write(writer, a_value);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter a_writer, object a_value)
		{
			switch (a_value)
			{
			case null:
				a_writer.WriteNullValue();
				break;
			case string text:
				a_writer.WriteStringValue(text);
				break;
			case bool flag:
				a_writer.WriteBooleanValue(flag);
				break;
			case IDictionary dictionary:
				a_writer.WriteStartObject();
				foreach (DictionaryEntry entry in dictionary)
				{
					a_writer.WritePropertyName(entry.Key.ToString());
					Write(a_writer, entry.Value);
				}
				a_writer.WriteEndObject();
				break;
			case IList list:
				a_writer.WriteStartArray();
				foreach (object item in list)
				{
					Write(a_writer, item);
				}
				a_writer.WriteEndArray();
				break;
			case float single:
				a_writer.WriteNumberValue(single);
				break;
			case double real:
				a_writer.WriteNumberValue(real);
				break;
			case decimal exact:
				a_writer.WriteNumberValue(exact);
				break;
			case ulong large:
				a_writer.WriteNumberValue(large);
				break;
			case sbyte _:
			case byte _:
			case short _:
			case ushort _:
			case int _:
			case uint _:
			case long _:
				a_writer.WriteNumberValue(Convert.ToInt64(a_value));
				break;
			default:
				a_writer.WriteStringValue(a_value.ToString());
				break;
			}
		}
	}
}

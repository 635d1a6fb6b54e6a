// Stand-in for NGUI's Localization: each language's text is the TextAsset named after it
// (Resources.Load("English")), one "key = value" line a key, "\n" in a value for a line break.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Localization
{
	public static readonly Localization instance = new Localization();

	/// <summary>
	/// The languages that have a text, by the codes that the cloud service keys messages with.
	/// </summary>
	public static readonly Dictionary<string, string> isoMap = new Dictionary<string, string> { { "en", "English" } };

	static readonly Dictionary<string, Dictionary<string, string>> s_tables = new Dictionary<string, Dictionary<string, string>>();
	string m_language = "English";

	/// <summary>
	/// A language with no text leaves the current one.
	/// </summary>
	public string currentLanguage
	{
		get { return m_language; }
		set
		{
			if (Table(value) != null)
			{
				m_language = value;
			}
		}
	}

	public string currentISOLanguage
	{
		get { return isoMap.FirstOrDefault(pair => pair.Value == m_language).Key; }
	}

	public static string Localize(string a_key)
	{
		return Localize(a_key, null);
	}

	/// <summary>
	/// The key's text in a_language (null: the current one), or the key itself where there is no
	/// line for it; null for a language with no text.
	/// </summary>
	public static string Localize(string a_key, string a_language)
	{
		Dictionary<string, string> table = Table(a_language ?? instance.m_language);
		if (table == null && a_language != null)
		{
			return null;
		}
		return (table != null && table.TryGetValue(a_key, out string text)) ? text : a_key;
	}

	public static bool Exists(string a_key)
	{
		Dictionary<string, string> table = Table(instance.m_language);
		return table != null && table.ContainsKey(a_key);
	}

	static Dictionary<string, string> Table(string a_language)
	{
		if (!s_tables.TryGetValue(a_language, out Dictionary<string, string> table))
		{
			TextAsset asset = Resources.Load(a_language) as TextAsset;
			if (asset == null)
			{
				return null;
			}
			table = new Dictionary<string, string>();
			foreach (string line in asset.text.Split('\n'))
			{
				int equals = line.IndexOf('=');
				if (equals > 0)
				{
					table[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim().Replace("\\n", "\n");
				}
			}
			s_tables[a_language] = table;
		}
		return table;
	}
}

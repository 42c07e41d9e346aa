/*
 * Loads one tab-separated dictionary for each eLanguage value from Resources and returns text in
 * the language stored in the save data, falling back to the key itself. LoadDictionary has to run
 * before Get, or every lookup misses and logs a warning. LC is a thin wrapper: it passes plain
 * keys through and adds the Common_ prefix for shared words.
 */
using UnityEngine;
using System.Collections.Generic;

// ローカライズ辞書: Localization/Text/<言語>/Dictionary に 1行「キー<TAB>テキスト」、テキスト中の \n は改行
public static class MyLocalize
{
	private static Dictionary<eLanguage, Dictionary<string, string>> mDics = new Dictionary<eLanguage, Dictionary<string, string>>();

	// 全言語を読む (セーブ読込前に呼ばれるので Global.gi() は呼ばない)
	public static bool LoadDictionary()
	{
		mDics.Clear();
		foreach (eLanguage lang in System.Enum.GetValues(typeof(eLanguage)))
		{
			var asset = Resources.Load<TextAsset>("Localization/Text/" + GetLangStr(lang) + "/Dictionary");
			if (asset == null)
			{
				// A missing file returns at once, so languages later in the enum stay unloaded and
				// Get answers their keys unchanged.
				return false;
			}
			var dic = new Dictionary<string, string>();
			foreach (var raw in asset.text.Split('\n'))
			{
				var line = raw.TrimEnd('\r');
				int tab = line.IndexOf('\t');
				// tab > 0 skips lines that have an empty key, and a repeated key overwrites the
				// earlier line's text.
				if (tab > 0)
				{
					dic[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n");
				}
				else if (line.Length > 0)
				{
					Debug.LogWarningFormat("Localize: no tab in line \"{0}\"", line);
				}
			}
			mDics[lang] = dic;
			Debug.LogFormat("Localize: {0} keys loaded ({1})", dic.Count, lang);
		}
		return true;
	}

	// 言語のフォルダ名
	public static string GetLangStr(eLanguage lang)
	{
		return lang.ToString();
	}

	// セーブの言語でのテキスト、無ければキーそのもの
	public static string Get(string key)
	{
		Dictionary<string, string> dic;
		string text;
		if (mDics.TryGetValue(Global.gi().saveData.mLanguage, out dic) && dic.TryGetValue(key, out text))
		{
			return text;
		}
		Debug.LogWarningFormat("Localize: no text for key \"{0}\"", key);
		return key;
	}
}

public static class LC
{
	public static string Label(string key)
	{
		return MyLocalize.Get(key);
	}

	// 共通語 (Yes, No, OK)
	public static string Common(string word)
	{
		return MyLocalize.Get("Common_" + word);
	}
}

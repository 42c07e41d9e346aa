using System;
using System.Collections.Generic;
using UnityEngine;

public class ScriptReader
{
	private string filePath;

	private List<string> script;

	private UnityEngine.TextAsset text;

	private int lineNumber = -1;

	public ScriptReader(string file)
	{
		string languageStr = Global.gi().saveData.GetLanguageStr();
		// Resources path per language, without a file extension.
		file = string.Format("Localization/Text/{0}/NovelScript/{1}", languageStr, file);
		this.lineNumber = -1;
		this.text = (UnityEngine.TextAsset)UnityEngine.Resources.Load(file, typeof(UnityEngine.TextAsset));
		if (this.text != null)
		{
			this.filePath = file;
			// Split on \n only, so lines from CRLF files keep a trailing \r.
			string[] lines = this.text.text.Split(new char[]
			{
				"\n"[0]
			});
			this.script = new List<string>(lines);
		}
	}

	public bool IsValid()
	{
		return this.text != null;
	}

	public string getNextLine()
	{
		this.lineNumber++;
		return this.getLine(this.lineNumber);
	}

	public string getLine(int num)
	{
		string result;
		if (this.checkCorrectLine(num))
		{
			result = this.script[num];
		}
		else
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Past the end, or with no loaded file, getLine gives null; num must not be negative.
	/// </summary>
	private bool checkCorrectLine(int num)
	{
		return this.script != null && this.script.Count > num;
	}

	public string GetFilePath()
	{
		return this.filePath;
	}
}

/*
 * Runs the message window's typewriter text: script tags push lines and inline label tags into a
 * TextWindow, OwnUpdate reveals them a fraction of a character per call while a looping sound
 * plays, and ShowLog rebuilds the UILabel from the visible part. init must run before the other
 * calls, since it finds the label and creates the window. Tag handlers change the shared state:
 * doCm clears the text, doDelay sets the reveal speed, doMessagese the sound and doCurrent the
 * window being written. InsertReturn is a standalone helper that wraps a string at a fixed width.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// NovelEngine メッセージウィンドウの表示を管理する
/// </summary>
public class MessageManager : MonoBehaviour
{
	/// <summary>
	/// mCurrent selects the window that pushMessage and pushLabelTag write to.
	/// </summary>
	private List<TextWindow> mTexts = new List<TextWindow>();
		private int mCurrent;
		
		/// <summary>
		/// Looping sound from the AudioSource on this object, played while text is being revealed.
		/// </summary>
		private AudioSource mPi;

		
	private bool mIsAddMessage;			//テキスト文字の追加が止まっているかどうか
		private bool mIsNowait;					//nowaitをオンにしているか
		private bool mIsWindowVisible;
	
		private UILabel mTargetLabel;
		private NGUIPanelManager mWindowPanel;

		/// <summary>
		/// Characters revealed per OwnUpdate call; fractions carry over in each window's logStack.
		/// </summary>
		private float mLogSpeed = 0.3f;

		
	public Transform GetWindowTrans()
	{
		return mWindowPanel.transform;
	}

		public void Awake()
		{
				// Without an AudioSource on the same GameObject, mPi is null and the next line
				// throws.
				mPi = gameObject.GetComponent<AudioSource>();
				mPi.loop		= true;
				mPi.volume	= 0.5f;
		}
		
	/// <summary>
	/// メッセージシステムを初期化する
	/// </summary>
			public void init(NGUIPanelManager windwPanel ) 
	{
				mWindowPanel = windwPanel;

				mTargetLabel = mWindowPanel.transform.Find("Label").GetComponent<UILabel>();
				mIsWindowVisible = false;


				mTexts.Add(new TextWindow());
				mCurrent = 0;

				// The first window starts with 24 characters counted as shown; doCm resets this to
				// 0.
				mTexts[mCurrent].logLength = 24;
				// Because the flag starts true, isAddMessage reports text still arriving until the
				// first OwnUpdate.
				mIsAddMessage = true;
				mIsNowait    = false;
		}
		

	/// <summary>
	/// メッセージウィンドウの可視設定読み込み
	/// </summary>
	public IEnumerator SetWindowVisible(bool visible) 
	{
			// 表示する

			if (!mIsWindowVisible && visible != false)
			{
			// Acts only on a change of state, so a repeated show or hide returns without waiting;
			// otherwise it waits for the panel's easing to finish.
			mWindowPanel.SetVisible(visible);

				mIsWindowVisible = true;

				yield return mWindowPanel.WaitForEased();
			}
			// 消去する
			else if (mIsWindowVisible && !visible )
			{
						
				mWindowPanel.SetVisible(visible);

				mIsWindowVisible = false;
				yield return mWindowPanel.WaitForEased();
			}
	}

	/// <summary>
	/// メッセージ内容をステップ実行で表示する
	/// </summary>
			public void OwnUpdate( bool isSkipMode)
			{
				// The flag is recomputed on each call and ends true only if some window still has
				// unrevealed characters.
				mIsAddMessage = false;
				
				for(int i = 0; i < mTexts.Count; ++i)
				{
					int len = 0;
					
					List<string> array = mTexts[i].lines;	//デコレイションが付いている文字数はカウントしないようにする
					for(int j = 0; j < array.Count; j++)
						len += array[j].Length;
				
					if(mTexts[i].logLength < len)
					{
						mIsAddMessage = true;
						// Fractional speed accumulates: at 0.3 the stack reads 0.3, 0.6, 0.9, 1.2,
						// so the fourth call reveals one character and keeps 0.2, and the count
						// never passes the text length.
						mTexts[i].logStack += mLogSpeed;
						int stackFloor = (int)Mathf.Floor(mTexts[i].logStack);
						mTexts[i].logLength = Mathf.Min(mTexts[i].logLength + stackFloor, len);
						mTexts[i].logStack -= stackFloor;
					}
				}
				
				if( mIsAddMessage && !isSkipMode )
				{
						if(!mPi.isPlaying)
						{
							mPi.loop = true;
							mPi.Play();
						}
				}
				else
				{
						// Turning off loop lets the clip finish its current play and stop, instead
						// of cutting it off.
						mPi.loop = false;
				}
				
				ShowLog();
		}

	/// <summary>
	/// メッセージを追加する
	/// </summary>
	public void pushMessage(string line, bool isKaigyo)
	{
		// With isKaigyo the text starts a new line entry; otherwise it is appended to the last
		// line, or becomes the first line.
		List<string> array = mTexts[mCurrent].lines;
		if(isKaigyo)
		{
			array.Add(line);
		}
		else
		{
			if(array.Count == 0)
			{
				array.Add(line);
			}
			else
			{
					array[array.Count-1] += line;
			}
		}
	}

	/// <summary>
	/// 現在の行の末尾にラベルタグを追加する
	/// </summary>
		public void pushLabelTag(string tag)
		{
			List<string> array = mTexts[mCurrent].lines;
			Dictionary<int, Dictionary<int, string>> _labelTag = mTexts[mCurrent].labelTag;
			
			int lineNum = Mathf.Clamp(array.Count - 1, 0, array.Count - 1);
	
			if(!_labelTag.ContainsKey(lineNum))
			_labelTag.Add(lineNum, new Dictionary<int, string>());
			
			int tagOffsetPos = 0;
			if(array.Count > 0)
				tagOffsetPos = array[lineNum].Length;
			
			// 文字を挟まず続いたタグは同じ位置にまとめる
			string before;
			_labelTag[lineNum].TryGetValue(tagOffsetPos, out before);
			// Tags pushed with no text between them share an offset, so tag A then tag B are
			// stored as AB.
			_labelTag[lineNum][tagOffsetPos] = before + tag;
		}

#region Tag実装

	/// <summary>
	/// [windowvisible]タグの実装
	/// メッセージウィンドウの可視設定
	/// </summary>
	/// <param name='attributesM'>
	/// Attributes.
	/// </param>
			public void doWindowvisible(Dictionary<string, string> attributesM)
	{
		
		foreach(var val in attributesM)
		{
			if(val.Key == "visible")
			{
					// bool.Parse throws on anything other than true or false.
					StartCoroutine(SetWindowVisible(bool.Parse(val.Value)));
			}
		}
	}


	/// <summary>
	/// [cm]タグの実装
	/// テキストコマンド初期化
	/// </summary>
			public void doCm()
	{
				for(int i = 0; i < mTexts.Count; ++i)
				{
					// logStack is not reset, so a leftover fraction carries into the next text.
					mTexts[i].lines = new List<string>();
					mTexts[i].logLength = 0;				// Log表示を初期化
					mTexts[i].labelTag = new Dictionary<int, Dictionary<int, string>>();
				}
	}

	/// <summary>
	/// [messagese]タグの実装
	/// メッセージ表示中のSEを設定する
	/// </summary>
	/// <param name='attributesM'>
	/// Attributes.
	/// </param>
	public void doMessagese(Dictionary<string, string> attributesM)
	{
		foreach(var val in attributesM)
		{
			if(val.Key == "storage")
			{
				// An empty or non value clears the clip; a load that yields no AudioClip leaves
				// mPi.clip as it is.
				if(val.Value == string.Empty || val.Value == "non")
				{
					mPi.clip = null;
				}
				var clip = Resources.Load(val.Value) as AudioClip;
				if(clip)
				{
					mPi.clip = clip;
				}
			}
		}
	}

	/// <summary>
	/// [nowait]タグの実装
		/// メッセージ表示のnowaitを有効にする
	/// </summary>
			public void doNowait()
	{
				mIsNowait = true;
	}

		/// <summary>
		/// [endnowait]タグの実装
		/// メッセージ表示のnowaitを無効にする
		/// </summary>
		public void doEndnowait()
	{
				mIsNowait = false;
	}

		/// <summary>
		/// [delay]タグの実装
		/// 速度指定
		/// </summary>
		/// <param name='attributesM'>
		/// Attributes.
		/// </param>
	public void doDelay(Dictionary<string, string> attributesM)
	{
		foreach(var val in attributesM)
		{
			if(val.Key == "speed")
			{
				// Unparsable speeds are ignored; for example, 0.5 reveals one character every two
				// calls and 2 reveals two per call.
				float f;
				if (float.TryParse(val.Value, out f))
					mLogSpeed			= f;
			}
		}
	}

		/// <summary>
		/// [current]タグの実装
		/// メッセージレイヤーを指定
		/// </summary>
		/// <param name='attributesM'>
		/// Attributes.
		/// </param>
			public void doCurrent(Dictionary<string, string> attributesM)
	{
				int layer = -1;
		foreach(var val in attributesM)
		{
			if(val.Key == "layer"){
				layer = int.Parse(val.Value);
			}
		}
		
				// A missing layer or one outside the existing windows leaves the current window
				// unchanged; int.Parse throws on non-numeric values.
				if (layer >= 0 && layer < mTexts.Count)	//現在表示されているメッセージボックスの変更
				{
					mCurrent = layer;
				}
	}
		


		/// <summary>
		/// Isnowaits this instance.
		/// </summary>
		public bool isNowait()
	{
				return mIsNowait;
	}

	/// <summary>
	/// IsAddMessages this instance.
	/// </summary>
		public bool isAddMessage()
	{
		return mIsAddMessage;
	}
	
	/// <summary>
	/// [position]タグの実装
		/// 何もしない
	/// </summary>
	/// <param name='attributesM'>
	/// Attributes.
	/// </param>
			public void doPosition(Dictionary<string, string> attributesM)
	{
	}

		public void showAll()
		{
				for(int i = 0; i < mTexts.Count; ++i)
				{
					int len = 0;

					List<string> array = mTexts[i].lines;	//デコレイションが付いている文字数はカウントしないようにする
					for(int j = 0; j < array.Count; j++)
						len += array[j].Length;
					
					// Setting logLength to the full length makes the next ShowLog show everything,
					// and OwnUpdate then finds nothing left to reveal.
					mTexts[i].logLength = len;
				}
		}		

#endregion
	/// <summary>
	///  文字列進行にあわせて、Labelのテキストログを表示する
	/// </summary>
	public void ShowLog()
	{
		string total = string.Empty;

			for(int j = 0; j < mTexts.Count; ++j)
			{
				// logLength is a budget spent across the window's lines in order: lines abcde and
				// fgh with a budget of 6 show abcde and f.
				int logLength = mTexts[j].logLength;
				int labelTagCnt = 0;
			
				List<string> array = mTexts[j].lines;
				for(int i = 0; i < array.Count; i++)
				{
					string targetText = string.Copy(array[i]);
					
					int len;
					if(targetText.Length < logLength)
					{
						len = targetText.Length;
					}
					else
					{
						len = logLength;
					}
					targetText = targetText.Substring(0, len);
				
					//現在表示している文字列のAdj
					int offsetCnt = 0;
				
					Dictionary<int, string> _labelTagLine;
					if(mTexts[j].labelTag.TryGetValue(i, out _labelTagLine))
					{
						foreach(var labelTag in _labelTagLine)
						{
							// Offsets are shifted by the length of tags already inserted, and a
							// tag at or past the end of the visible text is left out.
							if(labelTag.Key + offsetCnt >= targetText.Length)
								continue;
							targetText = targetText.Insert(labelTag.Key + offsetCnt, labelTag.Value);
							offsetCnt += labelTag.Value.Length;
							
							labelTagCnt++;
						}
					}
					
					total = total + targetText + "\n\r";
					
					logLength = logLength - len;
				}
				
				// An odd number of inserted tags leaves one open, so a closing markup from
				// Util.EndLabelColorMarkup is appended.
				if(labelTagCnt % 2 == 1)
				{
					total += Util.EndLabelColorMarkup();
				}
				// total keeps growing across windows, so the last assignment carries all of them.
				mTargetLabel.text = total;
			}
	}

	/// <summary>
		/// 指定された場所で改行を挿入する
	/// </summary>
	/// <returns>The string.</returns>
	/// <param name="str">String.</param>
	/// <param name="length">Length.</param>
			public static string InsertReturn(string str, int length)
	{
				// Null input or a non-positive width logs an error, pauses the editor through
				// Debug.Break and returns an empty string.
				if( str == null ){
					Debug.LogError("error:InsertReturn");
						Debug.Break();
						return string.Empty;
				}
				if(length <= 0)
				{
					Debug.LogError("error:InsertReturn");
					Debug.Break();
					return string.Empty;
				}

				int bg = 0; //読んでいるトコ
				int ed = str.IndexOf("\n", bg);  //改行位置
				int cut = 0;  //追加した回数 

				// A trailing newline lets IndexOf find an end for the last line; past this point
				// the returned string always ends with a newline.
				if (str.Length == 0 || str[str.Length - 1] != '\n')
					str += "\n";

				// Trace with abcdefg and width 3: a break goes in after abc, the loop resyncs at
				// that inserted newline, another break goes in after def, and the loop stops once
				// no more than 3 characters follow cut, returning abc, def and g on separate
				// lines.
				while (length < (str.Length - cut) )
				{
						ed = str.IndexOf("\n", bg);

						if (ed - bg > length)
						{
							str = str.Insert( cut + length, "\n");
							cut += length;
							bg += length - 1;

						} else 
						{
							cut = ed + 1;
							bg = ed + 1; 
						}
				}

				return str;      
		}
}

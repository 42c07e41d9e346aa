/*
 * Turns novel script sound commands, given as attribute dictionaries, into AudioManager calls, and
 * ignores keys it does not know. Script volumes run from 0 to 100 and are divided by VOL_MAX_SCR
 * into the 0 to 1 range. doPlaybgm just delegates to doFadeinbgm.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
	private const int SHITEI_N = -9999999;

	private const int VOL_MAX_SCR = 100;

	private const int VOL_MAX_KDX = 255;

	public void doPlaybgm(Dictionary<string, string> attributes)
	{
		this.doFadeinbgm(attributes);
	}

	public void doStopbgm(Dictionary<string, string> attributes)
	{
		AudioManager.gi().StopBGM();
	}

	public void doFadebgm(Dictionary<string, string> attributes)
	{
		// SHITEI_N marks an attribute as absent. It fails both range checks below, so the fade
		// runs only when both volume and time are given.
		int volume = SHITEI_N;
		int time = SHITEI_N;
		foreach (KeyValuePair<string, string> keyValuePair in attributes)
		{
			if (keyValuePair.Key == "volume")
			{
				volume = int.Parse(keyValuePair.Value);
			}
			else if (keyValuePair.Key == "time")
			{
				time = int.Parse(keyValuePair.Value);
			}
		}
		// An out-of-range volume or a time of zero or less skips the fade silently. For example,
		// volume 50 with time 1000 fades to 0.5.
		if (volume >= 0 && volume <= VOL_MAX_SCR && time > 0)
		{
			AudioManager.gi().FadeBGMVolume(time, (float)volume / VOL_MAX_SCR);
		}
	}

	public void doFadeinbgm(Dictionary<string, string> attributes)
	{
		string storage = string.Empty;
		int start = 0;
		int time = 0;
		// When attributes are absent, start and time are 0 and volume is 40, which is passed on as
		// 0.4.
		int volume = 40;
		foreach (KeyValuePair<string, string> keyValuePair in attributes)
		{
			if (keyValuePair.Key == "storage")
			{
				storage = keyValuePair.Value;
			}
			else if (keyValuePair.Key == "start")
			{
				start = int.Parse(keyValuePair.Value);
			}
			else if (keyValuePair.Key == "time")
			{
				time = int.Parse(keyValuePair.Value);
			}
			else if (keyValuePair.Key == "volume")
			{
				volume = int.Parse(keyValuePair.Value);
			}
		}
		AudioManager.gi().FadeInBGM(storage, start, time, (float)volume / VOL_MAX_SCR);
	}

	public void doPlayse(Dictionary<string, string> attributes)
	{
		string storage = string.Empty;
		float delay = 0f;
		float volume = 50f;
		foreach (KeyValuePair<string, string> keyValuePair in attributes)
		{
			if (keyValuePair.Key == "storage")
			{
				storage = keyValuePair.Value;
			}
			else if (keyValuePair.Key == "delay")
			{
				delay = Mathf.Max(float.Parse(keyValuePair.Value), 0f);
			}
			else if (keyValuePair.Key == "volume")
			{
				// Volume is clamped to 0 to 100 and delay to at least 0, so a volume of 150 plays
				// at 1.0.
				volume = Mathf.Clamp(float.Parse(keyValuePair.Value), 0f, VOL_MAX_SCR);
			}
		}
		AudioManager.gi().Play2DSE(storage, volume / VOL_MAX_SCR, delay);
	}
}

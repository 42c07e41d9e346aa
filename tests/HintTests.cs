/*
 * Checks the stage hint. The first test copies the build's Resources into the save directory and
 * adds a serialized StageHint for ballblock_easy. It then points HostHook at that tree and opens
 * the hint in the save. Pressing HintButton then spawns one TrailHintMover per recorded trail, and
 * a second press fades those movers and starts new ones.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

public class HintTests : GameTest
{
	/// <summary>
	/// All points of a trail share one start frame; each x becomes a point at y 10, z 0.
	/// </summary>
	static HintTrail[] Trail(int frame, params float[] xs)
	{
		return xs.Select(x => new HintTrail { frame = frame, position = new V3f(new Vector3(x, 10f, 0f)) }).ToArray();
	}

	static TrailHintMover[] Movers()
	{
		return Object.FindObjectsOfType<TrailHintMover>();
	}

	[Fact]
	public void TheHintButtonPlaysTheRecordedTrailsAndRestartsThem()
	{
		// Resources with a recorded hint for the stage
		string res = Path.Combine(mSaveDir, "Resources");
		// Each file keeps its path relative to Resources, so the copied tree has the same layout
		// as the build's.
		foreach (string f in Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "Resources"), "*", SearchOption.AllDirectories))
		{
			string to = Path.Combine(res, Path.GetRelativePath(Path.Combine(System.AppContext.BaseDirectory, "Resources"), f));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		Directory.CreateDirectory(Path.Combine(res, "StageHint"));
		using (var fs = File.Create(Path.Combine(res, "StageHint", "ballblock_easy.bytes")))
#pragma warning disable SYSLIB0011
			new BinaryFormatter().Serialize(fs, new StageHint { mHintTrail = new List<HintTrail[]> { Trail(0, 0, 10, 20, 30), Trail(2, 5, 15) } });
#pragma warning restore SYSLIB0011
		HostHook.Reset(res, mSaveDir);
		Global.gi().saveData.OpenHint("ballblock_easy");
		var root = FieldTests.Stage("ballblock_easy", Vector3.zero);
		FieldTests.Ground(root, 0, 0, 0, 0);
		root.SetActive(true);
		Frames(2);
		var hint = GameObject.Find("HintButton");
		Assert.NotNull(hint);
		Press(hint);
		Frames(4);
		var first = Movers();
		Assert.Equal(2, first.Length);
		// After four frames, the frame-0 trail is expected at x 20 and the frame-2 trail at x 5.
		Assert.Contains(first, m => m.transform.position == new Vector3(20f, 10f, 0f));
		Assert.Contains(first, m => m.transform.position == new Vector3(5f, 10f, 0f));
		// The second press narrows the old trails below width 3 and removes those movers within
		// eight frames. It also starts two new movers, which are gone 20 frames later.
		Press(hint);
		Frames(2);
		Assert.All(first, m => Assert.True(m.GetComponent<TrailRenderer>().startWidth < 3f));
		Frames(6);
		Assert.All(first, m => Assert.True(m == null));
		Assert.Equal(2, Movers().Length);
		Frames(20);
		Assert.Empty(Movers());
		Assert.Empty(Errors());
	}

	[Fact]
	public void WithoutARecordedHintTheButtonIsHiddenAndAHintOnlyWarns()
	{
		var root = FieldTests.Stage("ballblock_easy", Vector3.zero);
		FieldTests.Ground(root, 0, 0, 0, 0);
		root.SetActive(true);
		Frames(2);
		Assert.Null(GameObject.Find("HintButton"));
		StageManager.gi().ActivateHint();
		Assert.Contains("Warning: Hint is not recorded.", HostHook.LogLines);
		Assert.Empty(Movers());
	}
}

/*
 * Calls the Soldanex helper classes directly with worked inputs: modular math and angle snapping,
 * quaternion snapping, string trimming, hex and HSV colors, eased moves and key frames on legacy
 * Animation, and loading of serialized files and resources.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

public class LibraryTests : GameTest
{
	[Fact]
	public void MathSnapsToTheGridAndWrapsNegativesIntoTheModule()
	{
		// Worked: -5 = -2 × 4 + 3, so the result is 3 where C#'s % would give -1; likewise -2.5 +
		// 4 = 1.5.
		Assert.Equal(3, SoldanexMath.Mod(-5, 4));
		Assert.Equal(1.5f, SoldanexMath.Mod(-2.5f, 4f));
		// Angles snap to the nearest multiple of 90: 80 to 90, -50 to -90, -40 to 0.
		Assert.Equal(90f, SoldanexMath.GetNearNormalEulerAngle(80f));
		Assert.Equal(-90f, SoldanexMath.GetNearNormalEulerAngle(-50f));
		Assert.Equal(0f, SoldanexMath.GetNearNormalEulerAngle(-40f));
		Assert.Equal(0.5f, SoldanexMath.GetIpRate(0.5f, eIPType.eLinear, 0f));
		Assert.Equal(0f, SoldanexMath.GetIpRate(0.5f, eIPType.eConstant, 0f));
		Assert.Equal(1f, SoldanexMath.GetIpRate(1f, eIPType.eParabola, 1f));
		// A rate of 0 is expected to give a finite -80 dB, not the negative infinity of a plain
		// logarithm.
		Assert.Equal(-80f, SoldanexMath.RateToDecibel(0f));
		Assert.Equal(1f, SoldanexMath.CalcSinWave(Mathf.PI / 2, 0.6f, 1f), 5);
		Assert.True(SoldanexMath.NearEquals(1f, 1.00001f));
	}

	[Fact]
	public void QuaternionsSnapToTheNearestAxisAndCompareByAngle()
	{
		// Each Euler angle is expected to snap on its own: 10 to 0, 95 to 90, 178 to 180.
		Quaternion q = SoldanexQuat.GetNearAxisRotation(Quaternion.Euler(10f, 95f, 178f));
		Assert.True(SoldanexQuat.NearEquals(Quaternion.Euler(0f, 90f, 180f), q));
		Assert.False(SoldanexQuat.NearEquals(Quaternion.Euler(0f, 90f, 0f), q));
	}

	[Fact]
	public void StringsLoseDelimitersAndExtensionsAndSplitAPrefix()
	{
		Assert.Equal("ab", SoldanexStr.UnDelimeter("a\r\nb\n"));
		Assert.Equal("Kanban/Intro", SoldanexStr.UnExtension("Kanban/Intro.txt"));
		// The suffix is what follows the prefix; a string shorter than the prefix fails and leaves
		// an empty suffix.
		Assert.True(SoldanexStr.TryGetSuffix("Tutorial12", "Tutorial", out string suffix));
		Assert.Equal("12", suffix);
		Assert.False(SoldanexStr.TryGetSuffix("Tut", "Tutorial", out suffix));
		Assert.Equal("", suffix);
	}

	[Fact]
	public void ColorsComeFromHexAndGoThroughHsvAndBack()
	{
		// The 32-bit form is read as red, green, blue and alpha from the highest byte down; the
		// 24-bit form reads three bytes and gives alpha 0xFF.
		Assert.Equal(new Color32(0xF5, 0x80, 0x41, 0xFF), SoldanexColor.GetFromHex32(0xF58041FF));
		Assert.Equal(new Color32(0x19, 0xFF, 0x10, 0xFF), SoldanexColor.GetFromHex24(0x19FF10));
		var c = new Color(0.2f, 0.6f, 0.4f);
		SoldanexColor.RGBtoHSV(c, out float h, out float s, out float v);
		// Worked: the max 0.6 is green, the min is 0.2 and the delta 0.4, so hue = 60 × ((0.4 -
		// 0.2) / 0.4 + 2) = 150.
		Assert.Equal(150f, h, 3);
		Color back = SoldanexColor.HSVtoRGB(h, s, v);
		Assert.Equal((c.r, c.g, c.b), (back.r, back.g, back.b), new ColorNear());
		Assert.Equal(0.3f, SoldanexColor.GetColorWithAlpha(Color.red, new Color(0, 0, 0, 0.3f)).a);

		// two channels at the top, and red on top with blue over green, keep their hue in 0..360
		SoldanexColor.RGBtoHSV(new Color(1f, 1f, 0f), out h, out s, out v);
		Assert.Equal(60f, h, 3);
		SoldanexColor.RGBtoHSV(new Color(1f, 0f, 0.5f), out h, out s, out v);
		// With red highest, 60 × (0 - 0.5) / 1 = -30, which wraps to 330; hue 360 maps back to
		// pure red, like 0.
		Assert.Equal(330f, h, 3);
		back = SoldanexColor.HSVtoRGB(360f, 1f, 1f);
		Assert.Equal((1f, 0f, 0f), (back.r, back.g, back.b), new ColorNear());
	}

	class ColorNear : System.Collections.Generic.IEqualityComparer<(float, float, float)>
	{
		/// <summary>
		/// Sums the absolute channel differences and compares the total to 1e-4; the constant hash
		/// makes tuples that compare equal also hash alike.
		/// </summary>
		public bool Equals((float, float, float) a, (float, float, float) b) { return Mathf.Abs(a.Item1 - b.Item1) + Mathf.Abs(a.Item2 - b.Item2) + Mathf.Abs(a.Item3 - b.Item3) < 1e-4f; }
		public int GetHashCode((float, float, float) a) { return 0; }
	}

	[Fact]
	public void AnimationsEaseAnObjectToItsNextPlaceAndKeyFramesLinkLinearly()
	{
		var go = new GameObject("Mover");
		SoldanexAnim.SetNextPos(go, new Vector3(30, 0, 0), 1f);
		Frames(15);
		// With a 1-second move at 30 frames a second, frame 15 falls mid-way, and 35 frames is
		// past the end.
		Assert.InRange(go.transform.localPosition.x, 5f, 25f);
		Frames(20);
		Assert.Equal(new Vector3(30, 0, 0), go.transform.localPosition);

		var curve = new AnimationCurve();
		SoldanexAnim.AddKeyFrame(curve, 0f, 0f, eIPType.eLinear);
		SoldanexAnim.AddKeyFrame(curve, 1f, 10f, eIPType.eLinear);
		Assert.Equal(5f, curve.Evaluate(0.5f), 3);
		SoldanexAnim.AddKeyFrame(curve, 3f, 20f, eIPType.eParabola, 0.5f);
		Assert.Equal(13.75f, curve.Evaluate(2f), 3);

		SoldanexAnim.PlayClip(go, new AnimationClip { name = "Hop" });
		SoldanexAnim.PlayClip(go, new AnimationClip { name = "Hop" });
		Assert.Equal("Hop", SoldanexAnim.GetClip(go.GetComponent<Animation>(), 1).name);
		// Playing a second clip named Hop adds a copy renamed with the current frame count, so
		// both clips stay in the Animation.
		Assert.Equal("Hop" + Time.frameCount, SoldanexAnim.GetClip(go.GetComponent<Animation>(), 2).name);

		// the hop and the loop scale play on the legacy Animation
		var hop = new GameObject("Hop");
		SoldanexAnim.PlayClip(hop, SoldanexAnim.GetHopClip(hop));
		var pulse = new GameObject("Pulse");
		SoldanexAnim.PlayClip(pulse, SoldanexAnim.GetLoopScale(pulse.transform, 2f, 1f));
		Frames(15);
		Assert.Equal(10f, hop.transform.localPosition.y);
		Assert.Equal(2f, pulse.transform.localScale.x, 3);
		Assert.Empty(Errors());
	}

	[Fact]
	public void SerializedDataLoadsFromAFileAndAMissingResourceIsNull()
	{
		string path = Path.Combine(mSaveDir, "data.bin");
		Directory.CreateDirectory(mSaveDir);
		using (var fs = File.Create(path)) new BinaryFormatter().Serialize(fs, new[] { 1, 2, 3 });
		Assert.Equal(new[] { 1, 2, 3 }, (int[])SoldanexAst.LoadSerializeFile(path));
		using (var fs = File.Create(path)) new BinaryFormatter().Serialize(fs, new System.Collections.ArrayList { 1 });
		Assert.Throws<System.Runtime.Serialization.SerializationException>(() => SoldanexAst.LoadSerializeFile(path));
		Assert.Null(SoldanexAst.TryLoadSerializeResource<StageHint>("StageHint/None"));
		Assert.Equal("Credit", SoldanexAst.SafeLoad<TextAsset>("Localization/Text/Common/Credit").name);
	}
}

// Stand-in for Unity's asset types, which cannot run here: what Resources read from the file (text and bytes, PNG size); nothing is drawn or played.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] mBytes = new byte[0];
		public string text { get { return System.Text.Encoding.UTF8.GetString(mBytes).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return mBytes; } }
	}

	public class Texture : Object
	{
		internal int mWidth, mHeight;
		public virtual int width { get { return mWidth; } set { mWidth = value; } }
		public virtual int height { get { return mHeight; } set { mHeight = value; } }
	}

	public class Texture2D : Texture
	{
		/// <summary>
		/// Internal here, but Unity's Texture2D constructor is public.
		/// </summary>
		internal Texture2D(int width, int height)
		{
			mWidth = width;
			mHeight = height;
		}
	}

	public class AudioClip : Object { }
}

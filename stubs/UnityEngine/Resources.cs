// Stand-in for Unity's Resources, which cannot run here: reads the files under the folder HostHook.Reset names, ignoring case; .prefab files are the plain text of DESIGN.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		internal static string sRoot = "Resources";
		internal static Dictionary<string, Object> sCache = new Dictionary<string, Object>();
		static readonly string[] sTexts = { ".txt", ".json", ".bytes" };

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string[] parts = path.Replace('\\', '/').Trim('/').Split('/');
			string dir = sRoot;
			for (int i = 0; i < parts.Length - 1 && dir != null; i++)
				dir = Directory.Exists(dir) ? Directory.GetDirectories(dir).FirstOrDefault(d => Path.GetFileName(d).Equals(parts[i], StringComparison.OrdinalIgnoreCase)) : null;
			if (dir == null || !Directory.Exists(dir)) return null;
			foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
			{
				if (!Path.GetFileNameWithoutExtension(file).Equals(parts[parts.Length - 1], StringComparison.OrdinalIgnoreCase)) continue;
				string ext = Path.GetExtension(file).ToLowerInvariant();
				Type kind = sTexts.Contains(ext) ? typeof(TextAsset) : ext == ".png" ? typeof(Texture2D) : ext == ".wav" ? typeof(AudioClip) : ext == ".prefab" ? typeof(GameObject) : null;
				if (kind == null || !systemTypeInstance.IsAssignableFrom(kind)) continue;
				if (!sCache.TryGetValue(file, out Object o))
				{
					o = Read(file, kind);
					o.name = Path.GetFileNameWithoutExtension(file);
					sCache[file] = o;
				}
				return o;
			}
			return null;
		}

		static Object Read(string file, Type kind)
		{
			if (kind == typeof(GameObject)) return Prefab.Parse(File.ReadAllLines(file));
			byte[] b = File.ReadAllBytes(file);
			if (kind == typeof(TextAsset)) return new TextAsset { mBytes = b };
			if (kind == typeof(Texture2D))
				return new Texture2D(b.Length >= 24 ? BE(b, 16) : 0, b.Length >= 24 ? BE(b, 20) : 0);
			return new AudioClip();
		}

		static int BE(byte[] b, int i) { return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3]; }
	}
}

// Stand-in for Unity's renderers, materials and meshes, which cannot run here: holders that keep what is set; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Dictionary<string, Color> mColors = new Dictionary<string, Color>();

		public Texture mainTexture;

		public Material() { }
		public Material(Material source) { mColors = new Dictionary<string, Color>(source.mColors); mainTexture = source.mainTexture; name = source.name; }

		public void SetColor(string name, Color color) { mColors[name] = color; }
	}

	public class Mesh : Object { }

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Renderer : Component
	{
		Material mShared, mOwn;

		public bool enabled = true;

		// Never null here: a renderer holds one material.
		public Material sharedMaterial
		{
			get { return mShared ?? (mShared = new Material()); }
			set { mShared = value; mOwn = null; }
		}
		// As Unity: the first read makes the renderer's own copy of the shared material.
		public Material material
		{
			get
			{
				if (mOwn == null) mShared = mOwn = new Material(sharedMaterial);
				return mOwn;
			}
			set { mShared = mOwn = value; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	public class TrailRenderer : Renderer
	{
		public float startWidth = 1f;
	}

	public class Light : Behaviour
	{
		public LightShadows shadows;
		public Color color = Color.white;
		public float intensity = 1f;
	}
}

// Stand-in for Unity's AudioSource, ParticleSystem, Rigidbody and Gizmos, which cannot run here: holders that keep what is set; nothing is played, simulated or drawn.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float spatialBlend;
		public bool loop;
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void PlayDelayed(float delay) { isPlaying = true; }
		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; }
	}

	public class ParticleSystem : Component
	{
		bool mEmission = true, mPaused;

		// Nothing simulates: it plays until Pause or Stop; stopped until first played.
		public bool isPlaying { get; private set; }
		public bool isStopped { get { return !isPlaying && !mPaused; } }

		public void Play() { isPlaying = true; mPaused = false; }
		public void Pause() { mPaused = isPlaying || mPaused; isPlaying = false; }
		public void Stop() { isPlaying = mPaused = false; }

		public EmissionModule emission { get { return new EmissionModule(this); } }

		// As Unity's module: a copy that writes through to its particle system.
		public struct EmissionModule
		{
			ParticleSystem mOwner;

			internal EmissionModule(ParticleSystem owner) { mOwner = owner; }

			public bool enabled { get { return mOwner.mEmission; } set { mOwner.mEmission = value; } }
		}
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
	}
}

namespace UnityEngine
{
	// Draws nothing here.
	public static class Gizmos
	{
		public static Color color;

		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}

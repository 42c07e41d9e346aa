// Stand-in for Unity's physics queries and trigger messages, which cannot run here: each collider is an axis-aligned box at its transform's position, its lossy scale the size (a BoxCollider's centre and size scaled by it); nothing moves or collides.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Behaviour
	{
		public bool isTrigger;

		/// <summary>
		/// Every collider that is not a BoxCollider is a box sized by the transform's scale, and
		/// rotation is always ignored, unlike Unity, which uses each collider's own shape and turns
		/// it with the transform.
		/// </summary>
		internal void Box(out Vector3 min, out Vector3 max)
		{
			var box = this as BoxCollider;
			Vector3 p = box != null ? transform.TransformPoint(box.center) : transform.position;
			Vector3 s = box != null ? Vector3.Scale(transform.lossyScale, box.size) : transform.lossyScale;
			var h = new Vector3(Math.Abs(s.x) / 2f, Math.Abs(s.y) / 2f, Math.Abs(s.z) / 2f);
			min = p - h;
			max = p + h;
		}
	}

	// 中心と大きさはローカル座標 (拡大を掛ける)
	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
	}

	/// <summary>
	/// Collider2D derives from Collider here, so the 3D queries must skip it; in Unity the two are
	/// separate types.
	/// </summary>
	public class Collider2D : Collider { }

	public class BoxCollider2D : Collider2D { }

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider?.transform; } }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
	}

	public static class Physics
	{
		public const int AllLayers = -1;
		public const int DefaultRaycastLayers = ~(1 << 2);

		internal static List<T> Colliders<T>(int layerMask, QueryTriggerInteraction q) where T : Collider
		{
			var l = new List<T>();
			foreach (GameObject go in World.sObjects)
				if ((layerMask & (1 << go.layer)) != 0 && go.activeInHierarchy)
					foreach (Component c in go.mComps)
						if (c is T col && col.mEnabled && !(col.isTrigger && q == QueryTriggerInteraction.Ignore)) l.Add(col);
			return l;
		}

		static float At(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

		// 重なっているトリガーの組 (面が触れているだけのものは含まない)
		static HashSet<(Collider, Collider)> sOverlaps = new HashSet<(Collider, Collider)>();

		static bool HasRigidbody(Collider c)
		{
			for (Transform t = c.transform; t != null; t = t.parent) if (t.GetComponent<Rigidbody>() != null) return true;
			return false;
		}

		static bool Overlap(Collider a, Collider b)
		{
			a.Box(out Vector3 amin, out Vector3 amax);
			b.Box(out Vector3 bmin, out Vector3 bmax);
			for (int i = 0; i < 3; i++) if (At(amin, i) >= At(bmax, i) || At(bmin, i) >= At(amax, i)) return false;
			return true;
		}

		// 物理ステップ毎: 重なり始めた組に OnTriggerEnter、離れた組に OnTriggerExit (無効・破棄になったものには送らない)
		internal static void SendTriggers()
		{
			List<Collider> live = Colliders<Collider>(AllLayers, QueryTriggerInteraction.Collide).FindAll(c => !(c is Collider2D));
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++)
				{
					Collider a = live[i], b = live[j];
					if ((a.isTrigger || b.isTrigger) && (HasRigidbody(a) || HasRigidbody(b)) && Overlap(a, b)) now.Add((a, b));
				}
			// No OnTriggerStay is sent and 2D pairs get no messages, unlike Unity.
			foreach (var p in now)
				if (!sOverlaps.Contains(p)) Send(p, "OnTriggerEnter");
			foreach (var p in sOverlaps)
				if (!now.Contains(p) && live.Contains(p.Item1) && live.Contains(p.Item2)) Send(p, "OnTriggerExit");
			sOverlaps = now;
		}

		static void Send((Collider a, Collider b) p, string message)
		{
			p.a.gameObject.SendMessage(message, p.b, SendMessageOptions.DontRequireReceiver);
			p.b.gameObject.SendMessage(message, p.a, SendMessageOptions.DontRequireReceiver);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit[] all = RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
			hitInfo = all.Length > 0 ? all[0] : default(RaycastHit);
			return all.Length > 0;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			var hits = new List<RaycastHit>();
			Vector3 o = ray.origin, d = ray.direction;
			foreach (Collider c in Colliders<Collider>(layerMask, queryTriggerInteraction))
			{
				if (c is Collider2D) continue;
				c.Box(out Vector3 min, out Vector3 max);
				float t0 = float.NegativeInfinity, t1 = maxDistance;
				for (int i = 0; i < 3 && t0 <= t1; i++)
				{
					float oi = At(o, i), di = At(d, i);
					if (Math.Abs(di) < 1e-8f)
					{
						if (oi < At(min, i) || oi > At(max, i)) t1 = -1f;
						continue;
					}
					float a = (At(min, i) - oi) / di, b = (At(max, i) - oi) / di;
					t0 = Math.Max(t0, Math.Min(a, b));
					t1 = Math.Min(t1, Math.Max(a, b));
				}
				// 内側から出る光線、面から外へ向かう光線は当たらない (Unity と同じ)。面から内へ向かう光線は距離 0 で当たる
				if (t0 >= 0f && t0 <= t1) hits.Add(new RaycastHit { collider = c, point = o + d * t0, distance = t0 });
			}
			// Sorted nearest first here; Unity's RaycastAll gives no order.
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			var l = new List<Collider>();
			foreach (Collider c in Colliders<Collider>(layerMask, queryTriggerInteraction))
			{
				if (c is Collider2D) continue;
				c.Box(out Vector3 min, out Vector3 max);
				float dd = 0f;
				for (int i = 0; i < 3; i++)
				{
					float v = Math.Max(At(min, i), Math.Min(At(position, i), At(max, i))) - At(position, i);
					dd += v * v;
				}
				if (dd <= radius * radius) l.Add(c);
			}
			return l.ToArray();
		}
	}

	public static class Physics2D
	{
		public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = Physics.AllLayers)
		{
			var l = new List<Collider2D>();
			foreach (Collider2D c in Physics.Colliders<Collider2D>(layerMask, QueryTriggerInteraction.UseGlobal))
			{
				c.Box(out Vector3 min, out Vector3 max);
				if (point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y) l.Add(c);
			}
			return l.ToArray();
		}
	}
}

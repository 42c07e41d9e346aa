// Stand-in for Unity's Quaternion, which cannot run here: unit quaternions, computed for real (Euler order Z, X, Y as Unity).
using System;

namespace UnityEngine
{
	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 n = axis.normalized;
			double h = angle * Mathf.Deg2Rad * 0.5;
			float s = (float)Math.Sin(h);
			return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
		}

		// Rotates about z, then x, then y.
		public static Quaternion Euler(float x, float y, float z)
		{
			return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
		}
		public static Quaternion Euler(Vector3 e) { return Euler(e.x, e.y, e.z); }

		public Vector3 eulerAngles
		{
			get
			{
				float r02 = 2f * (x * z + w * y), r22 = 1f - 2f * (x * x + y * y);
				float r10 = 2f * (x * y + w * z), r11 = 1f - 2f * (x * x + z * z);
				float r12 = 2f * (y * z - w * x);
				float ex, ey, ez;
				if (Math.Abs(r12) < 0.99999f)
				{
					ex = (float)Math.Asin(-r12);
					ey = (float)Math.Atan2(r02, r22);
					ez = (float)Math.Atan2(r10, r11);
				}
				else
				{
					float r00 = 1f - 2f * (y * y + z * z), r20 = 2f * (x * z - w * y);
					ex = r12 < 0f ? (float)Math.PI / 2f : -(float)Math.PI / 2f;
					ey = (float)Math.Atan2(-r20, r00);
					ez = 0f;
				}
				return new Vector3(Deg360(ex), Deg360(ey), Deg360(ez));
			}
			set { this = Euler(value); }
		}

		static float Deg360(float rad)
		{
			float d = rad * Mathf.Rad2Deg % 360f;
			if (d < 0f) d += 360f;
			return d >= 359.9999f ? 0f : d + 0f;
		}

		public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 fz = forward.normalized;
			// A zero forward gives identity silently here; Unity also returns identity, but it
			// logs that the look rotation viewing vector is zero.
			if (fz == Vector3.zero) return identity;
			Vector3 fx = Vector3.Cross(upwards, fz);
			if (fx.sqrMagnitude < 1e-10f) fx = Vector3.Cross(Math.Abs(fz.y) < 0.9f ? Vector3.up : Vector3.forward, fz);
			fx = fx.normalized;
			Vector3 fy = Vector3.Cross(fz, fx);
			// From the rotation matrix whose columns are fx, fy, fz.
			float tr = fx.x + fy.y + fz.z;
			Quaternion q;
			if (tr > 0f)
			{
				float s = (float)Math.Sqrt(tr + 1f) * 2f;
				q = new Quaternion((fy.z - fz.y) / s, (fz.x - fx.z) / s, (fx.y - fy.x) / s, s / 4f);
			}
			else if (fx.x > fy.y && fx.x > fz.z)
			{
				float s = (float)Math.Sqrt(1f + fx.x - fy.y - fz.z) * 2f;
				q = new Quaternion(s / 4f, (fy.x + fx.y) / s, (fz.x + fx.z) / s, (fy.z - fz.y) / s);
			}
			else if (fy.y > fz.z)
			{
				float s = (float)Math.Sqrt(1f + fy.y - fx.x - fz.z) * 2f;
				q = new Quaternion((fy.x + fx.y) / s, s / 4f, (fz.y + fy.z) / s, (fz.x - fx.z) / s);
			}
			else
			{
				float s = (float)Math.Sqrt(1f + fz.z - fx.x - fy.y) * 2f;
				q = new Quaternion((fz.x + fx.z) / s, (fz.y + fy.z) / s, s / 4f, (fx.y - fy.x) / s);
			}
			return q;
		}

		public static float Angle(Quaternion a, Quaternion b)
		{
			float d = Math.Min(Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w), 1f);
			return d > 0.999999f ? 0f : (float)Math.Acos(d) * 2f * Mathf.Rad2Deg;
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			float d = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
			if (d < 0f) { d = -d; b = new Quaternion(-b.x, -b.y, -b.z, -b.w); }
			float wa = 1f - t, wb = t;
			if (d < 0.9995f)
			{
				double th = Math.Acos(d), sn = Math.Sin(th);
				wa = (float)(Math.Sin(wa * th) / sn);
				wb = (float)(Math.Sin(wb * th) / sn);
			}
			Quaternion q = new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
			float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
		}


		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = 2f * Vector3.Cross(u, v);
			return v + q.w * t + Vector3.Cross(u, t);
		}

		public override string ToString() { return string.Format("({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w); }
	}
}

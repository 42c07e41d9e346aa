// Stand-in for Unity's Camera, which cannot run here: screen points are mapped by a plain projection from its transform (Screen's size); nothing is drawn.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;

		public Vector3 ScreenToViewportPoint(Vector3 p)
		{
			return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
		}

		// The point's offset from the view's centre on a plane at distance 1 (perspective) or on the view plane (orthographic).
		Vector3 ViewOffset(Vector3 p)
		{
			float aspect = (float)Screen.width / Screen.height;
			float h = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector3((p.x / Screen.width * 2f - 1f) * h * aspect, (p.y / Screen.height * 2f - 1f) * h, 0f);
		}

		// p.z: the distance in front of the camera.
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 o = ViewOffset(p);
			Vector3 local = orthographic ? new Vector3(o.x, o.y, p.z) : new Vector3(o.x * p.z, o.y * p.z, p.z);
			return transform.position + transform.rotation * local;
		}

		public Ray ScreenPointToRay(Vector3 p)
		{
			Vector3 o = ViewOffset(p);
			if (orthographic) return new Ray(transform.position + transform.rotation * o, transform.rotation * Vector3.forward);
			return new Ray(transform.position, transform.rotation * new Vector3(o.x, o.y, 1f));
		}
	}
}

// Stand-in for Unity's enums and inspector attributes, which cannot run here: the names the game's files use.
using System;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		A = 97, G = 103, H = 104, Q = 113, R = 114, T = 116, U = 117,
		RightShift = 303, LeftShift = 304, LeftControl = 306,
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public enum WrapMode { Once = 1, Loop = 2, ClampForever = 8 }

	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	public enum LightShadows { None, Hard }

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }
}

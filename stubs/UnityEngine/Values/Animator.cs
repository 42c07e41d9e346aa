// Stand-in for Unity's Animator and state machine behaviours, which cannot run here: a holder that keeps the parameters set and gives them back; no state machine runs.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		Dictionary<int, float> mParams = new Dictionary<int, float>();

		public float speed = 1f;

		static int StringToHash(string name) { return name.GetHashCode(); }

		public void SetInteger(string name, int value) { mParams[StringToHash(name)] = value; }
		public void SetFloat(string name, float value) { mParams[StringToHash(name)] = value; }
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		/// <summary>
		/// A trigger stays at 1 here, since no state machine consumes it as Unity's does.
		/// </summary>
		public void SetTrigger(int id) { mParams[id] = 1f; }

		public int GetInteger(string name) { return (int)GetFloat(name); }
		public float GetFloat(string name)
		{
			float v;
			return mParams.TryGetValue(StringToHash(name), out v) ? v : 0f;
		}
	}

	public struct AnimatorStateInfo
	{
		public float normalizedTime;
	}

	public class StateMachineBehaviour : Object
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, Experimental.Director.AnimatorControllerPlayable controller) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, Experimental.Director.AnimatorControllerPlayable controller) { }
	}
}

namespace UnityEngine.Experimental.Director
{
	public struct AnimatorControllerPlayable { }
}

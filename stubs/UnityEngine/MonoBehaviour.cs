// Stand-in for the Unity engine: MonoBehaviour with coroutines and Invoke, the yield instructions, plain state the game's code runs on.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, enabledCalled, started;

		public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			object r = EngineHost.CallMessageResult(this, methodName, value, out bool found);
			return r is IEnumerator e ? EngineHost.StartCoroutine(this, e, methodName) : null;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in EngineHost.coroutines) if (c.owner == this && c.routine == routine) c.done = true; }
		public void StopCoroutine(string methodName) { foreach (Coroutine c in EngineHost.coroutines) if (c.owner == this && c.method == methodName) c.done = true; }
		public void StopAllCoroutines() => EngineHost.StopCoroutines(this);

		public void Invoke(string methodName, float time) => EngineHost.invokes.Add(new EngineHost.Invocation { owner = this, method = methodName, time = Time.time + time, repeat = -1 });
		public void CancelInvoke() => EngineHost.invokes.RemoveAll(i => i.owner == this);
		public void CancelInvoke(string methodName) => EngineHost.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal int kind, stepped;   // kind: 0 next frame, 1 scaled wait, 2 realtime wait, 3 end of frame, 4 other coroutine
		internal float until;
		internal Coroutine waitFor;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public class WaitForSecondsRealtime
	{
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
	}
}

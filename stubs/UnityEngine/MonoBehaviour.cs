// Stand-in for the Unity engine: MonoBehaviour with coroutines (and CancelInvoke), the yield instructions, plain state the game's code runs on.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, enabledCalled, started;

		public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);

		// Nothing here schedules Invoke calls, so there is none to cancel.
		public void CancelInvoke() { }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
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

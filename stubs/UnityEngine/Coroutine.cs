// Stand-in for Unity's coroutine types (UnityEngine): Coroutine handles and the yield instructions the game waits on.
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction {}

	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		// Scaled seconds: a time scale of 0 holds the wait.
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForEndOfFrame : YieldInstruction {}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get { return true; } }
	}

	internal enum CoroutineWait { None, NextFrame, Seconds, EndOfFrame, Other }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal CoroutineWait wait;
		internal int frame;
		internal float until;
		internal Coroutine parent;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}

		internal void Stop() { done = true; wait = CoroutineWait.None; }
	}
}

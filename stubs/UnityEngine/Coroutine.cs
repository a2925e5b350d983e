// Stand-in for Unity's coroutines and yield instructions (engine stand-in: a plain replacement that lets the game's code run headless)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;

		public bool isDone
		{
			get { return done; }
		}

		public float progress
		{
			get { return done ? 1f : 0f; }
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal int kind;          // 0 next frame, 1 seconds, 2 end of frame, 3 nested coroutine, 4 async operation
		internal int frame;         // first frame it may resume in
		internal double until;
		internal AsyncOperation operation;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();
	}

	// Runs coroutines as Unity does: after Update (null, WaitForSeconds, AsyncOperation) and at the end of the frame (WaitForEndOfFrame).
	internal static class Coroutines
	{
		internal static List<Coroutine> running = new List<Coroutine>();
		internal static bool inEndOfFrame;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				return null;
			if (owner.destroyed || !owner.gameObject.InScene)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			running.Add(c);
			owner.routines.Add(c);
			Resume(c);
			return c;
		}

		internal static Coroutine Start(MonoBehaviour owner, string methodName, object value, bool hasValue)
		{
			MethodInfo m = Messages.Find(owner.GetType(), methodName, hasValue ? value : null, hasValue);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator e = Messages.Invoke(m, owner, value) as IEnumerator;
			return Start(owner, e, methodName);
		}

		internal static void Resume(Coroutine c)
		{
			if (c.done)
				return;
			object y;
			try
			{
				if (!c.routine.MoveNext())
				{
					Finish(c);
					return;
				}
				y = c.routine.Current;
			}
			catch (Exception e)
			{
				Engine.Report(e);
				Finish(c);
				return;
			}
			if (c.done)
				return;
			c.frame = Time.frameCount + 1;
			if (y is WaitForSeconds)
			{
				c.kind = 1;
				c.until = Engine.time + ((WaitForSeconds)y).seconds;
			}
			else if (y is WaitForEndOfFrame)
			{
				c.kind = 2;
				if (!inEndOfFrame)
					c.frame = Time.frameCount;
			}
			else if (y is Coroutine || y is IEnumerator)
			{
				Coroutine child = y as Coroutine ?? Start(c.owner, (IEnumerator)y, null);
				if (child == null || child.done)
					c.kind = 0;
				else
				{
					c.kind = 3;
					child.waiters.Add(c);
				}
			}
			else if (y is AsyncOperation)
			{
				c.kind = 4;
				c.operation = (AsyncOperation)y;
			}
			else
				c.kind = 0;
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			c.owner.routines.Remove(c);
			foreach (Coroutine w in c.waiters.ToArray())
				if (w.kind == 3)
					Resume(w);
			c.waiters.Clear();
		}

		internal static void Stop(Coroutine c)
		{
			c.done = true;
			c.owner.routines.Remove(c);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in owner.routines.ToArray())
				Stop(c);
		}

		// Resumes the coroutines whose wait is over in this phase of the frame.
		internal static void Run(bool endOfFrame)
		{
			inEndOfFrame = endOfFrame;
			int n = running.Count;
			for (int i = 0; i < n; i++)
			{
				Coroutine c = running[i];
				if (c.done || c.frame > Time.frameCount)
					continue;
				bool ready;
				if (endOfFrame)
					ready = c.kind == 2;
				else if (c.kind == 0)
					ready = true;
				else if (c.kind == 1)
					ready = Engine.time + 1e-5 >= c.until;
				else if (c.kind == 4)
					ready = c.operation.isDone;
				else
					ready = false;
				if (ready)
					Resume(c);
			}
			inEndOfFrame = false;
		}

		internal static void Compact()
		{
			running.RemoveAll(c => c.done);
		}
	}
}

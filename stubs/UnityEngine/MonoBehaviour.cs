// Stand-in for Unity's UnityEngine.MonoBehaviour (engine stand-in: a plain replacement that lets the game's code run headless)
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, deferred, live, started;
		internal readonly List<Coroutine> routines = new List<Coroutine>();

		internal override void EnabledChanged()
		{
			Engine.Refresh(this);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Coroutines.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return Coroutines.Start(this, methodName, null, false);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			return Coroutines.Start(this, methodName, value, true);
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in routines.ToArray())
				if (c.methodName == methodName)
					Coroutines.Stop(c);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == this)
				Coroutines.Stop(routine);
		}

		public void StopAllCoroutines()
		{
			Coroutines.StopAll(this);
		}

	}
}

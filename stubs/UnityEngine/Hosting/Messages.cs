// Part of the engine stand-in: finds and calls Unity messages by name through reflection, as Unity does
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Hosting;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

		// The methods named so with no parameter [0] and with one parameter [1], on the class or its bases (the most derived wins).
		static MethodInfo[] Lookup(Type type, string name)
		{
			MethodInfo[] found;
			if (cache.TryGetValue((type, name), out found))
				return found;
			found = new MethodInfo[2];
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
						continue;
					int n = m.GetParameters().Length;
					if (n < 2 && found[n] == null)
						found[n] = m;
				}
			}
			cache[(type, name)] = found;
			return found;
		}

		internal static MethodInfo Find0(Type type, string name)
		{
			return Lookup(type, name)[0];
		}

		// The receiver SendMessage picks: a one-parameter method that takes the value, else a method without parameters.
		internal static MethodInfo Find(Type type, string name, object value, bool hasValue)
		{
			MethodInfo[] found = Lookup(type, name);
			MethodInfo one = found[1];
			if (one != null)
			{
				Type p = one.GetParameters()[0].ParameterType;
				bool fits = value == null ? !p.IsValueType || !hasValue : p.IsInstanceOfType(value);
				if (fits && (hasValue || found[0] == null))
					return one;
			}
			return found[0];
		}

		internal static object Invoke(MethodInfo m, object target, object value)
		{
			object[] args = null;
			if (m.GetParameters().Length == 1)
			{
				Type p = m.GetParameters()[0].ParameterType;
				args = new object[] { value == null && p.IsValueType ? Activator.CreateInstance(p) : value };
			}
			try
			{
				return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Engine.Report(e);
				return null;
			}
		}

		// Sends a lifecycle message (Awake, Start, Update, ...); a Start that is a coroutine is started as one.
		internal static void Send(MonoBehaviour b, string name)
		{
			MethodInfo m = Lookup(b.GetType(), name)[0];
			if (m == null)
				return;
			object r = Invoke(m, b, null);
			if (r is IEnumerator && !b.destroyed)
				Coroutines.Start(b, (IEnumerator)r, name);
		}
	}
}

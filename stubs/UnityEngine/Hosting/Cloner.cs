// Part of the engine stand-in: Instantiate. Copies a hierarchy with its components as Unity's serializer does (public and
// [SerializeField] fields of serializable types), pointing references inside the copy at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Hosting;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
			{
				Debug.LogError("The Object you want to instantiate is null.");
				return null;
			}
			GameObject source = original as GameObject;
			if ((object)source == null && original is Component)
				source = ((Component)original).gameObject;
			if ((object)source == null)
			{
				Object copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
				CopyAll(original, copy, original.GetType());
				copy.id = ++Object.nextId;
				copy.destroyed = copy.dying = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			Engine.BeginDefer();
			try
			{
				GameObject root = CopyObjects(source, null, map);
				root.name = source.name + "(Clone)";
				foreach (KeyValuePair<Object, Object> pair in map)
					if (pair.Key is Component && !(pair.Key is Transform))
						CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
				if (position.HasValue)
					root.transform.position = position.Value;
				if (rotation.HasValue)
					root.transform.rotation = rotation.Value;
			}
			finally
			{
				Engine.EndDefer();
			}
			return map[original];
		}

		static GameObject CopyObjects(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.layer = source.layer;
			copy.tag = source.tag;
			copy.activeSelfValue = source.activeSelfValue;
			Transform t = copy.transform;
			if ((object)parent != null)
			{
				t.parentValue = parent;
				parent.children.Add(t);
			}
			t.localPosition = source.transform.localPosition;
			t.localRotation = source.transform.localRotation;
			t.localScale = source.transform.localScale;
			foreach (Component c in source.components.ToArray())
				if (!(c is Transform) && !c.destroyed)
					map[c] = Engine.AddComponent(copy, c.GetType());
			foreach (Transform child in source.transform.children.ToArray())
				CopyObjects(child.gameObject, t, map);
			return copy;
		}

		// The fields Unity would serialize: public or [SerializeField], not [NonSerialized]; on the engine's own classes, all.
		static List<FieldInfo> Fields(Type type)
		{
			List<FieldInfo> list;
			if (fieldCache.TryGetValue(type, out list))
				return list;
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				bool engine = t.Namespace == "UnityEngine" && t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(Flags))
				{
					if (f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (engine)
					{
						if (t == typeof(Component) || t == typeof(MonoBehaviour) || t == typeof(Transform))
							continue;
						list.Add(f);
					}
					else if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType, 0))
						list.Add(f);
				}
			}
			fieldCache[type] = list;
			return list;
		}

		static bool Serializable(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && depth == 0 && Serializable(t.GetElementType(), 1);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return depth == 0 && Serializable(t.GetGenericArguments()[0], 1);
			if (t.Namespace == "UnityEngine" && t.IsValueType)
				return true;
			return !t.IsAbstract && !t.IsInterface && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
				&& t.Assembly != typeof(object).Assembly && (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in Fields(type))
				f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, depth));
		}

		static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
		{
			if (typeof(Object).IsAssignableFrom(type))
			{
				Object o = value as Object;
				Object mapped;
				if (o != null && map.TryGetValue(o, out mapped))
					return mapped;
				return o == null ? null : o;
			}
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.Namespace == "UnityEngine" && type.IsValueType)
				return value;
			if (type.IsArray)
			{
				Type e = type.GetElementType();
				Array a = value as Array;
				Array copy = Array.CreateInstance(e, a == null ? 0 : a.Length);
				for (int i = 0; i < copy.Length; i++)
					copy.SetValue(CopyValue(a.GetValue(i), e, map, depth), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type e = type.GetGenericArguments()[0];
				IList copy = (IList)Activator.CreateInstance(type);
				if (value != null)
					foreach (object item in (IList)value)
						copy.Add(CopyValue(item, e, map, depth));
				return copy;
			}
			if (depth >= 7)
				return value;
			object result = value == null ? (type.IsValueType ? Activator.CreateInstance(type) : New(type)) : New(value.GetType());
			if (value != null)
				CopyFields(value, result, value.GetType(), map, depth + 1);
			return result;
		}

		static object New(Type type)
		{
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
		}

		static void CopyAll(object from, object to, Type type)
		{
			for (Type t = type; t != null; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Flags))
					if (!f.IsLiteral)
						f.SetValue(to, f.GetValue(from));
		}
	}
}

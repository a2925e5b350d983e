// Stand-in for Unity's Android JNI bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNI, AndroidJNIHelper, jvalue):
// takes the calls and does nothing but note the static calls in StaticCalls (engine stand-in: a plain replacement that lets the game's code run headless)
using System;

namespace UnityEngine
{
#pragma warning disable CS8981
	public struct jvalue
	{
		public IntPtr l;
	}
#pragma warning restore CS8981

	public class AndroidJavaObject : IDisposable
	{
		/// <summary>"class.method(string arguments)" of each static call without a result, in order.</summary>
		public static readonly System.Collections.Generic.List<string> StaticCalls = new System.Collections.Generic.List<string>();

		readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		public void Call(string methodName, params object[] args)
		{
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return Dummy<ReturnType>();
		}

		public void CallStatic(string methodName, params object[] args)
		{
			StaticCalls.Add(className + "." + methodName + "(" + string.Join(", ", Array.FindAll(args, a => a is string)) + ")");
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return Dummy<ReturnType>();
		}

		public FieldType Get<FieldType>(string fieldName)
		{
			return Dummy<FieldType>();
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			return Dummy<FieldType>();
		}

		public IntPtr GetRawObject()
		{
			return IntPtr.Zero;
		}

		public IntPtr GetRawClass()
		{
			return IntPtr.Zero;
		}

		public void Dispose()
		{
		}

		static T Dummy<T>()
		{
			if (typeof(T) == typeof(AndroidJavaObject))
				return (T)(object)new AndroidJavaObject("java.lang.Object");
			if (typeof(T) == typeof(AndroidJavaClass))
				return (T)(object)new AndroidJavaClass("java.lang.Object");
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}

	public static class AndroidJNI
	{
		public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
		{
			return IntPtr.Zero;
		}
	}

	public static class AndroidJNIHelper
	{
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature)
		{
			return IntPtr.Zero;
		}

		public static jvalue[] CreateJNIArgArray(object[] args)
		{
			return new jvalue[args == null ? 0 : args.Length];
		}
	}
}

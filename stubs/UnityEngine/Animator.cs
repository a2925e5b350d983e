// Stand-in for Unity's Animator: Play holds a state for half a second, then the animator goes to "Empty"
// (engine stand-in: a plain replacement that lets the game's code run headless)
using System.Collections.Generic;
using System.Text;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		internal const float StateLength = 0.5f;
		static readonly int EmptyHash = StringToHash("Empty");

		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;
		int stateHash = EmptyHash;
		double playedAt;
		internal readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
				h = (h ^ b) * 16777619;
			return (int)h;
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Play(StringToHash(stateName), layer, normalizedTime);
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			stateHash = stateNameHash;
			playedAt = Engine.time;
		}

		float Elapsed
		{
			get { return (float)(Engine.time - playedAt) * speed; }
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (stateHash != EmptyHash && Elapsed >= StateLength)
				stateHash = EmptyHash;
			float t = stateHash == EmptyHash ? 0f : Elapsed / StateLength;
			return new AnimatorStateInfo(stateHash, t);
		}

		public void SetTrigger(string name)
		{
			parameters[name] = true;
		}

		public void SetBool(string name, bool value)
		{
			parameters[name] = value;
		}

		public void SetInteger(string name, int value)
		{
			parameters[name] = value;
		}

		public void SetFloat(string name, float value)
		{
			parameters[name] = value;
		}
	}

	public struct AnimatorStateInfo
	{
		readonly int hash;
		readonly float time;

		internal AnimatorStateInfo(int hash, float time)
		{
			this.hash = hash;
			this.time = time;
		}

		public int nameHash
		{
			get { return hash; }
		}

		public float normalizedTime
		{
			get { return time; }
		}

		public float length
		{
			get { return Animator.StateLength; }
		}

		public bool IsName(string name)
		{
			return hash == Animator.StringToHash(name.StartsWith("Base Layer.") ? name.Substring(11) : name);
		}
	}
}

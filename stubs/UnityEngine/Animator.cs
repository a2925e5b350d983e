// Stand-in for Unity's Animator: Play holds a state for half a second, then the animator goes to "Empty"
// (engine stand-in: a plain replacement that lets the game's code run headless)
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
		[System.NonSerialized] int stateHash = EmptyHash;
		[System.NonSerialized] double playedAt;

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
			return new AnimatorStateInfo(stateHash);
		}

	}

	public struct AnimatorStateInfo
	{
		readonly int hash;

		internal AnimatorStateInfo(int hash)
		{
			this.hash = hash;
		}

		public int nameHash
		{
			get { return hash; }
		}

		public bool IsName(string name)
		{
			return hash == Animator.StringToHash(name.StartsWith("Base Layer.") ? name.Substring(11) : name);
		}
	}
}

// Stand-in for Unity's asset types: Texture, Texture2D, Sprite, AudioClip, TextAsset, Material, RuntimeAnimatorController
// (engine stand-in: a plain replacement that lets the game's code run headless)
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
		}
	}

	public class Sprite : Object
	{
		// A blank sprite is 100 pixels square at 100 pixels a unit.
		public Bounds bounds
		{
			get { return new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f)); }
		}
	}

	public class AudioClip : Object
	{
		internal float lengthValue = 1f;

		public float length
		{
			get { return lengthValue; }
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset() : this(new byte[0])
		{
		}

		public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? ""))
		{
		}

		public TextAsset(byte[] bytes)
		{
			data = bytes;
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(data); }
		}

		public byte[] bytes
		{
			get { return data; }
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Material()
		{
			colors["_Color"] = Color.white;
		}

		public Color color
		{
			get { return colors["_Color"]; }
			set { SetColor("_Color", value); }
		}

		public bool HasProperty(string property)
		{
			return property == "_MainTex" || colors.ContainsKey(property);
		}

		public void SetColor(string property, Color value)
		{
			colors[property] = value;
		}
	}

	public class RuntimeAnimatorController : Object
	{
	}
}

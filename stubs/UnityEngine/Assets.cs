// Stand-in for Unity's asset types: Texture, Texture2D, Sprite, AudioClip, TextAsset, Material, RuntimeAnimatorController
// (engine stand-in: a plain replacement that lets the game's code run headless)
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width = 2, height = 2;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture = new Texture2D(100, 100);
		public Rect rect = new Rect(0f, 0f, 100f, 100f);
		public float pixelsPerUnit = 100f;

		public Bounds bounds
		{
			get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); }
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
		public Texture mainTexture;

		public Material()
		{
			colors["_Color"] = Color.white;
		}

		public Material(Material source)
		{
			objectName = source.objectName;
			mainTexture = source.mainTexture;
			foreach (KeyValuePair<string, Color> c in source.colors)
				colors[c.Key] = c.Value;
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public bool HasProperty(string property)
		{
			return property == "_MainTex" || colors.ContainsKey(property);
		}

		public Color GetColor(string property)
		{
			Color c;
			return colors.TryGetValue(property, out c) ? c : Color.clear;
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

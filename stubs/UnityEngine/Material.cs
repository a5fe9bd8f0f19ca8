// Part of the stand-in for the Unity engine: Material, holding its colors and texture settings by property name.
// Like a diffuse material it has "_Color" (white) and "_MainTex" from the start; other names once set.
// The properties live in an array of structs so that Instantiate's asset copy does not share them.
using System;

namespace UnityEngine
{
	public class Material : Object
	{
		struct Prop
		{
			public string name;
			public Color color;
			public Texture texture;
			public Vector2 offset;
		}

		Prop[] props;

		public Material()
		{
			props = new Prop[0];
			SetColor("_Color", Color.white);
			SetTexture("_MainTex", null);
		}

		public Material(Material source)
		{
			name = source.name;
			props = (Prop[])source.props.Clone();
		}

		int Find(string propertyName, bool create)
		{
			for (int i = 0; i < props.Length; i++) { if (props[i].name == propertyName) return i; }
			if (!create) return -1;
			Array.Resize(ref props, props.Length + 1);
			props[props.Length - 1].name = propertyName;
			return props.Length - 1;
		}

		public bool HasProperty(string propertyName) { return Find(propertyName, false) >= 0; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return props[Find("_MainTex", true)].texture; } set { SetTexture("_MainTex", value); } }
		/// <summary>
		/// This stub only lets mainTextureOffset be set, while Unity's can also be read.
		/// </summary>
		public Vector2 mainTextureOffset { set { SetTextureOffset("_MainTex", value); } }

		// all zero for a property the material does not have
		public Color GetColor(string propertyName)
		{
			int i = Find(propertyName, false);
			return i >= 0 ? props[i].color : new Color(0f, 0f, 0f, 0f);
		}

		public void SetColor(string propertyName, Color color)
		{
			int i = Find(propertyName, true);
			props[i].color = color;
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			int i = Find(propertyName, true);
			props[i].texture = texture;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			int i = Find(propertyName, true);
			props[i].offset = offset;
		}
	}
}

// Part of the stand-in for the Unity engine: TextAsset, a text file of the project's data.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		string m_text;

		// stand-in only: the host gives the text
		public TextAsset(string name, string text)
		{
			this.name = name;
			m_text = text;
		}

		public string text { get { return m_text; } }
		public override string ToString() { return m_text; }
	}
}

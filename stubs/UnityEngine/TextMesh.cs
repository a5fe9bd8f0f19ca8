// Part of the stand-in for the Unity engine: TextMesh, holding its text.
namespace UnityEngine
{
	public class TextMesh : Component
	{
		string m_text = "";
		public string text { get { return m_text; } set { m_text = value; } }
	}
}

// Part of the stand-in for the Unity engine: SystemLanguage (Unity's values; English and the languages of the CIS).
namespace UnityEngine
{
	public enum SystemLanguage
	{
		Belarusian = 3,
		English = 10,
		Russian = 30,
		Ukrainian = 38,
	}
}

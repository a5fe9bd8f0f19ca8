// Part of the stand-in for the Unity engine: SystemLanguage (Unity's values; the languages of the CIS and a few more).
namespace UnityEngine
{
	public enum SystemLanguage
	{
		Belarusian = 3,
		Chinese = 6,
		English = 10,
		French = 14,
		German = 15,
		Italian = 21,
		Japanese = 22,
		Polish = 27,
		Portuguese = 28,
		Russian = 30,
		Spanish = 34,
		Ukrainian = 38,
		Unknown = 40,
	}
}

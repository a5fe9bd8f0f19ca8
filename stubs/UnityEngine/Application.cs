// Part of the stand-in for the Unity engine: Application. systemLanguage is the device's language: settable
// by the host (English by default; Engine.Reset puts it back).
namespace UnityEngine
{
	public sealed class Application
	{
		/// <summary>
		/// A settable field here, unlike Unity, where it is a read-only property.
		/// </summary>
		public static SystemLanguage systemLanguage = SystemLanguage.English;
	}
}

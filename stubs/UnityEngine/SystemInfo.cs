// Part of the stand-in for the Unity engine: SystemInfo, a fixed device.
namespace UnityEngine
{
	public sealed class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return "0123456789abcdef0123456789abcdef01234567"; } }
	}
}

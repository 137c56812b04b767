// Stand-in for Jotunn, the modding library: its GUID and the network compatibility attribute.
using System;

namespace Jotunn
{
	public class Main
	{
		public const string ModGuid = "com.jotunn.jotunn";
	}
}

namespace Jotunn.Utils
{
	public enum CompatibilityLevel
	{
		ClientMustHaveMod,
	}

	public enum VersionStrictness
	{
		Patch,
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class NetworkCompatibility(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion) : Attribute { }
}

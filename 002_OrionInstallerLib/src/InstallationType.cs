/*
 * Holds an installation type, built from an enum value or from its name. Parsing uses
 * Enum.TryParse, which is case-sensitive and also accepts numeric text, so "2" gives Poller; text
 * that isn't recognised makes IsContentValue return false.
 */
using OrionInstallerLib.Variables;

namespace OrionInstallerLib
{
	public sealed class InstallationType : VariableContent<InstallationType.InstallationEnumType>
	{
		public InstallationType(string installationType) : base(installationType)
		{
		}

		public InstallationType(InstallationEnumType installationEnumType) : base(installationEnumType)
		{
		}


		protected override bool IsContentValue(string installationTypeString, out InstallationEnumType installationType)
		{
			installationType = InstallationEnumType.Full;
			return System.Enum.TryParse(installationTypeString, out installationType);
		}

		public enum InstallationEnumType
		{
			Unknown = 0,
			Full,
			Poller,
			WebOnly,
			HotStandby,
			Free,
			NPMCP,
			NPMCP_NTA
		}
	}
}

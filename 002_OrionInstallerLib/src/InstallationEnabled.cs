/*
 * Holds a flag for whether an installation is enabled, built from a bool or from text. Text is
 * read with a default of true, and IsContentValue always reports success, so every string is
 * accepted.
 */
using OrionInstallerLib.Variables;

namespace OrionInstallerLib
{
	public sealed class InstallationEnabled : VariableContent<bool>
	{
		public InstallationEnabled(string installationEnabledString) : base(installationEnabledString)
		{
		}

		public InstallationEnabled(bool installationEnabled) : base(installationEnabled)
		{
		}

		protected override bool IsContentValue(string installationEnabledString, out bool installationEnabled)
		{
			installationEnabled = AttributeConverter.ParseBoolOrDefault(installationEnabledString, true);
			return true;
		}
	}
}

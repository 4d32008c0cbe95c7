/*
 * Writes one registry value as an install step. Type picks the value kind (REG_SZ, REG_DWORD or
 * REG_QWORD, matched case-insensitively), and only the action ADDORUPDATE performs a write. Other
 * types or actions are logged and skipped with exit code 0. Any exception gives -1, which becomes
 * 0 when IgnoreFailure is set.
 */
using System;
using System.Reflection;
using log4net;
using Microsoft.Win32;

namespace OrionInstallerLib
{
	public class InstallActionRegistry : InstallAction
	{
		private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public string Action { get; set; }
		public string Branch { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
		public string Data { get; set; }

		public override int Execute()
		{
			_log.InfoFormat("Executing RegistryAction {0} with branch of \"{1}\".", Action, Branch);
			_log.InfoFormat("Name={0} Type={1} Data={2}", Name, Type, Data);

			int exitCode = 0;
			try
			{
				RegistryValueKind pcRegValueKind = RegistryValueKind.Unknown;
				switch (Type.ToUpperInvariant())
				{
					case ("REG_SZ"):
						pcRegValueKind = RegistryValueKind.String;
						break;
					case ("REG_DWORD"):
						pcRegValueKind = RegistryValueKind.DWord;
						break;
					case ("REG_QWORD"):
						pcRegValueKind = RegistryValueKind.QWord;
						break;
					default:
						_log.InfoFormat("Executing RegistryAction {0} with type of \"{1}\" is not yet implemented.", Action, Type);
						break;
				}

				if (pcRegValueKind != RegistryValueKind.Unknown)
				{
					switch (Action.ToUpperInvariant())
					{
						case ("ADDORUPDATE"):
							{
								// Branch is the key path and Name is the value name; Data is
								// passed as the same string for the DWord and QWord kinds too.
								Registry3264.SetValue(Branch, Name, pcRegValueKind, Data);
								break;
							}
						default:
							_log.InfoFormat("Executing RegistryAction {0} with type of \"{1}\" is not yet implemented.", Action, Type);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				_log.ErrorFormat("`{0} {1}` failed: {2}", Action, Branch, ex);
				exitCode = -1;
			}

			if (exitCode != 0 && IgnoreFailure)
			{
				_log.WarnFormat("`{0} {1}` returned {2}", Action, Branch, exitCode);
				exitCode = 0;
			}

			return exitCode;
		}
	}
}

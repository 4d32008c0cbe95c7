/*
 * Fixed names for three installers, exposed as static read-only properties that return constant
 * strings.
 */
namespace OrionInstallerLib
{
    internal class NamedInstallers
    {
        public static string SqlExpress
        {
            get { return "SQLExpress"; }
        }

        public static string Agent
        {
            get { return "Agent"; }
        }

        public static string DPIModule
        {
            get { return "DPIModule"; }
        }
    }
}

using OrionInstallerLib.Variables;

namespace OrionInstallerLib
{
    /// <summary>
    /// Allows variables within a parameter (i.e. msi commandline) to be resolved by using the variables manager provided
    /// </summary>
    internal class CommandLineParser : ICommandLineParser
    {
        private readonly VariablesManager _variablesManager;

        /// <summary>
        /// Instantiates a new CommandLineParser
        /// </summary>
        /// <param name="variablesManager"></param>
        public CommandLineParser(VariablesManager variablesManager)
        {
            _variablesManager = variablesManager;
        }

        /// <summary>
        /// Replace any variable references in a parameter (i.e. a commandline) with the values provided by the variables manager
        /// </summary>
        /// <param name="commandLine"></param>
        /// <returns>a parameter string where each variable reference has been substituted by its value</returns>
        public string Parse(string commandLine)
        {
            return _variablesManager.ReplaceVariablesWithValues(commandLine);
        }
    }
}

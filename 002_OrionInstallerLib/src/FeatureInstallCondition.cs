using System;
using System.Collections.Generic;
using System.Linq;

namespace OrionInstallerLib
{
    /// <summary>
    /// Checks if a specific feature is installed
    /// </summary>
    /// <remarks>FeatureName == String.Empty means no check is necessary.
    /// FeatureName is case-insensitive
    /// </remarks>
    internal class FeatureInstallCondition : IInstallCondition
    {
        /// <summary>
        /// Feature which existence is checked for
        /// </summary>
        public string FeatureName { get; set; }

        /// <summary>
        /// List of features already installed or enabled
        /// </summary>
        public IReadOnlyCollection<string> EnabledFeatures { get; set; }

        public FeatureInstallCondition()
        {
            FeatureName = String.Empty;
            EnabledFeatures = new string[0];
        }

        /// <summary>
        /// Returns result of check.
        /// </summary>
        /// <value><c>FeatureName == String.Empty || EnabledFeatures contains FeatureName</c></value>
        public bool AllowInstallerToRun
        {
            get
            {
                // Whitespace-only names are treated like empty: no check.
                if (String.IsNullOrWhiteSpace(FeatureName))
                {
                    return true;
                }

                // With no enabled features any named feature fails the check.
                if (!EnabledFeatures.Any())
                {
                    return false;
                }

                // Comparison is ordinal and case-insensitive, e.g. "Core" matches "CORE".
                return EnabledFeatures.Contains(FeatureName, StringComparer.OrdinalIgnoreCase);
            }
        }
    }
}

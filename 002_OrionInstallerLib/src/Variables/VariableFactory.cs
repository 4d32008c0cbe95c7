/*
 * Reads Variable elements from an XML tree and registers their value sources with a
 * VariablesManager. Child elements named Constant or Registry, matched case-insensitively, each
 * become one IVariable under the parent's Name. Children with other names are skipped silently.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Reflection;

using log4net;

using OrionInstallerLib.Utils;

namespace OrionInstallerLib.Variables
{
    internal class VariableFactory
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Maps a child element's local name to the function that builds the variable, ignoring
        /// case, so "constant" and "Constant" both match.
        /// </summary>
        private readonly Dictionary<string, Func<XElement, IVariable>> _variableCreatorMap;

        public VariableFactory()
        {
            _variableCreatorMap = new Dictionary<string, Func<XElement, IVariable>>(StringComparer.OrdinalIgnoreCase)
                {
                    {"Constant", ConstantVariableCreator},
                    {"Registry", RegistryVariableCreator}
                };
        }

        public void LoadVariables(XElement root, VariablesManager variablesManager)
        {
            _log.Info("Loading variables.");
            // Descendants finds Variable elements at any depth, not only direct children of root.
            foreach (var variableElement in root.Descendants("Variable"))
            {
                var nameAttribute = variableElement.Attribute(XName.Get("Name"));

                if (nameAttribute == null)
                {
                    throw new ApplicationException("All Variable tags must contain the Name attribute");
                }

                var variableName = nameAttribute.Value;
                _log.DebugFormat("  $({0})", variableName);

                // Descendants also visits grandchildren, so a Constant or Registry element nested
                // deeper still counts. Each match is added under the same name in document order.
                // VariablesManager.Evaluate returns the first non-null value, so a Registry child
                // followed by a Constant child gives the constant only when the registry source
                // yields null.
                foreach (var variableChildElement in variableElement.Descendants())
                {
                    var variableType = variableChildElement.Name.LocalName;

                    Func<XElement, IVariable> creator;
                    if (_variableCreatorMap.TryGetValue(variableType, out creator))
                    {
                        var variable = creator(variableChildElement);

                        variablesManager.Add(nameAttribute.Value, variable);
                        _log.DebugFormat("    Type: {0}", variableType);
                    }
                }
            }
        }

        private static IVariable RegistryVariableCreator(XElement variableChildElement)
        {
            return new RegistryVariable
                   {
                       RegistryKeyName = (string)variableChildElement.Attribute("Key"),
                       RegistryValue = (string)variableChildElement.Attribute("ValueName"),
                       RegistryView = AttributeConverter.EnumParse<RegistryView>((string)variableChildElement.Attribute("RegistryView"))
                   };
        }

        private static IVariable ConstantVariableCreator(XElement variableChildElement)
        {
            // A missing Value attribute leaves Value null, since the string cast of a null
            // attribute gives null.
            return new ConstantVariable
                   {
                       Value = (string)variableChildElement.Attribute("Value"),
                   };
        }
    }
}

/*
 * Builds install action objects from one section of an XML document. Subclasses implement Load,
 * typically by passing a section element name to the protected overload. That overload turns the
 * section's Command, Registry and Class children into actions. The virtual factory methods map
 * attributes to properties, passing defaults of 1 for Order, true for WaitForCompletion and false
 * for the flags.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using log4net;

namespace OrionInstallerLib
{
	public abstract class InstallActionProvider
	{
		private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public abstract List<InstallAction> Load(XElement root);

		protected List<InstallAction> Load(XElement root, string elementName)
		{
			var actionsElement = root.Element(elementName);
			// A missing section is not an error; it is logged, and an empty list is returned.
			if (actionsElement == null)
			{
				_log.InfoFormat("No {0} elements defined.", elementName);
				return new List<InstallAction>();
			}

			// Actions are grouped by element kind, not kept in document order; for example,
			// <Class/> followed by <Command/> yields the Command action first.
			var actions = new List<InstallAction>();
		    actions.AddRange(actionsElement.Elements("Command").Select(x=> CreateInstallActionCommand(x)).ToList());
            actions.AddRange(actionsElement.Elements("Registry").Select(x => CreateInstallActionRegistry(x)).ToList());
            actions.AddRange(actionsElement.Elements("Class").Select(x => CreateInstallActionClass(x)).ToList());
            return actions;
		}

		protected virtual InstallActionCommand CreateInstallActionCommand(XElement element)
		{
			// Absent string attributes become null through the explicit XAttribute-to-string cast.
			return new InstallActionCommand
			{
				FileName = (string)element.Attribute("FileName"),
				ActionName = (string)element.Attribute("ActionName"),
				CommandLine = (string)element.Attribute("CommandLine"),
				WaitForCompletion = AttributeConverter.ParseBoolOrDefault((string)element.Attribute("WaitForCompletion"), true),
				Order = AttributeConverter.ParseIntOrDefault((string)element.Attribute("Order"), 1),
				BeforeReboot = AttributeConverter.ParseBoolOrDefault((string)element.Attribute("BeforeReboot"), false),
				IgnoreFailure = AttributeConverter.ParseBoolOrDefault((string)element.Attribute("IgnoreFailure"), false)
			};
		}

		protected virtual InstallActionRegistry CreateInstallActionRegistry(XElement element)
		{
			return new InstallActionRegistry
			{
				Action = (string)element.Attribute("Action"),
				Branch = (string)element.Attribute("Branch"),
				Name = (string)element.Attribute("Name"),
				Type = (string)element.Attribute("Type"),
				Data = (string)element.Attribute("Data"),
				Order = AttributeConverter.ParseIntOrDefault((string)element.Attribute("Order"), 1),
				IgnoreFailure = AttributeConverter.ParseBoolOrDefault((string)element.Attribute("IgnoreFailure"), false),
			};
		}

        /// <summary>
        /// BeforeReboot is not read for Class elements, so it keeps its default of false.
        /// </summary>
        protected virtual InstallActionClass CreateInstallActionClass(XElement element)
        {
            return new InstallActionClass
            {
                ClassName = (string)element.Attribute("ClassName"),
                MethodName = (string)element.Attribute("MethodName"),
                Parameters = (string)element.Attribute("Parameters"),

                Order = AttributeConverter.ParseIntOrDefault((string)element.Attribute("Order"), 1),
                IgnoreFailure = AttributeConverter.ParseBoolOrDefault((string)element.Attribute("IgnoreFailure"), false),
            };
        }
    }
}

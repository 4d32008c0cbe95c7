/*
 * Runs a method found by reflection, naming it by class full name and method name. Execute looks
 * the method up in the assemblies loaded in the current domain and creates an instance of its
 * declaring type through a public parameterless constructor. It then converts the comma-separated
 * Parameters text to the method's parameter types and invokes the method. It returns 0 on success
 * and 1 on a failure that IgnoreFailure lets pass; without IgnoreFailure, failures throw.
 */
using System;
using System.Linq;
using System.Reflection;
using log4net;

namespace OrionInstallerLib
{
	public class InstallActionClass : InstallAction
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public bool BeforeReboot { get; set; }

		public string ClassName { get; set; }

		public string MethodName { get; set; }

		public string Parameters { get; set; }

		public override int Execute()
		{
			var methodInfo = TryGetMethodInfo();
			if (!IsMethodInfoValid(methodInfo))
				return 1;

			try
			{
				var createdInstance = Activator.CreateInstance(methodInfo.DeclaringType);
				InvokeMethod(methodInfo, createdInstance);
			}
			catch (Exception ex)
			{
				Log.ErrorFormat("`Execution of class {0} method {1}` failed: {2}", GetTypeFullNameOrEmpty(methodInfo), methodInfo.Name, ex);
				if (!IgnoreFailure)
					throw;

				return 1;
			}
			return 0;
		}

		private void InvokeMethod(MethodInfo methodInfo, object createdInstance)
		{
			var parameters = methodInfo.GetParameters();
			if (parameters.Length == 0)
			{
				methodInfo.Invoke(createdInstance, null);
				return;
			}

			InvokeWithParameters(parameters, methodInfo, createdInstance);
		}

		private void InvokeWithParameters(ParameterInfo[] parametersInfo, MethodInfo methodInfo, object createdInstance)
		{
			// Empty entries are removed, so "5,,true" yields two values and must match a method
			// with exactly two parameters.
			var splittedParams = Parameters.Split(",".ToCharArray(),
				StringSplitOptions.RemoveEmptyEntries);

			// A count mismatch is logged and rejects the call.
			if (splittedParams.Length != parametersInfo.Length)
			{
				Log.ErrorFormat("XML parameters and method parameters count are not equal in class {0} method {1}", 
					GetTypeFullNameOrEmpty(methodInfo), methodInfo.Name);
				throw new TargetParameterCountException(string.Format("{0} parameters given for method {1}, which takes {2}",
					splittedParams.Length, methodInfo.Name, parametersInfo.Length));
			}

			// Each piece is converted to the type of the parameter at the same position; for
			// example, "5,true" against (int, bool) gives 5 and true.
			var safeParams = splittedParams
				.Select((p, idx) => ChangeMethodParameterType(p, methodInfo, parametersInfo[idx].ParameterType))
				.ToArray();

			methodInfo.Invoke(createdInstance, safeParams);
		}

		private static object ChangeMethodParameterType(string parameterStringValue, MethodInfo methodInfo, Type parameterType)
		{
			try
			{
				// Convert.ChangeType goes through IConvertible with the current culture, so text
				// that doesn't parse, or a target type with no conversion from string, throws
				// after logging.
				return Convert.ChangeType(parameterStringValue, parameterType);
			}
			catch
			{
				Log.ErrorFormat("Cannot convert parameter {0} for method {2} in class {1}", parameterStringValue, 
					GetTypeFullNameOrEmpty(methodInfo), methodInfo.Name);
				throw;
			}
		}

		private bool IsMethodInfoValid(MethodInfo methodInfo)
		{
			if (methodInfo != null && methodInfo.DeclaringType != null)
				return true;

			Log.ErrorFormat("Method {0} in Class {1} not found", MethodName, ClassName);
			// With IgnoreFailure set, a method that isn't found is only logged, and Execute
			// returns 1.
			if (IgnoreFailure)
				return false;

			if (methodInfo == null)
				throw new MissingMethodException(string.Format("Method {0} in Class {1} not found", MethodName, ClassName));

			throw new Exception(string.Format("DeclaringType in Method {0} in Class {1} is null", MethodName, ClassName));
		}

		/// <summary>
		/// Returns the first public method named MethodName on any type whose FullName equals
		/// ClassName, or null if there is none. Overloads are not told apart, so the first match
		/// wins whatever its parameters are.
		/// </summary>
		private MethodInfo TryGetMethodInfo()
		{
			// Scans every loaded assembly; of an assembly that fails to load some of its types, the
			// types that loaded are scanned.
			return AppDomain.CurrentDomain.GetAssemblies()
				.SelectMany(assembly =>
				{
					try { return assembly.GetTypes(); }
					catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); }
				})
				.Where(t => t.FullName == ClassName)
				.SelectMany(type => type.GetMethods())
				.FirstOrDefault(mi => mi.Name == MethodName);
		}

		private static string GetTypeFullNameOrEmpty(MethodInfo methodInfo)
		{
			return methodInfo.DeclaringType == null ? string.Empty : methodInfo.DeclaringType.FullName;
		}

	}
}

/*
 * Supplies the settings OipClient starts from: the upload base URI, taken from an environment
 * variable with a built-in default, plus persisted user and customer identifiers, the
 * stop-collecting flag and the opt-in flag. Registry access goes through Registry3264, with
 * handlers that log the exception and return true. IsInternal checks, once per process and only
 * when first read, whether any of a fixed list of host names resolves.
 */
using System;
using System.Net;
using System.Reflection;
using System.Threading;

namespace OrionInstallerLib.OrionImprovement
{
    public class OipEnvironment
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The first read performs the DNS lookups, and later reads return the cached result.
        /// </summary>
        public static bool IsInternal { get { return isInternal.Value; } }

        private static readonly Lazy<bool> isInternal = new Lazy<bool>(CheckIfInternal, LazyThreadSafetyMode.ExecutionAndPublication);
        private static readonly Uri DefaultBaseUrl = new Uri("https://improvement.example/oip/");

        /// <summary>
        /// Returns true at the first host name that resolves. Any lookup exception moves on to the
        /// next name, so a machine where none resolve tries all of them before returning false.
        /// </summary>
        private static bool CheckIfInternal()
        {
            var internalMachines = new[]
                                   {
                                       "corp.vendor.example",
                                       "proxy.partner-one.example",
                                       "data.partner-two.example",
                                       "build.partner-three.example",
                                   };

            foreach (var machine in internalMachines)
            {
                try
                {
                    Dns.GetHostEntry(machine);
                    return true;
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return false;
        }
        
        public static string GetRegId()
        {
            // no fallback, we don't want to save default value
            return Registry3264.GetHklmUserMailAddress(ex =>
            {
                log.ErrorFormat("Orion Improvement program registration ID (email address).\r\n{0}", ex);
                return true; // handled
            });
        }

        public static string GetCustomerId()
        {
            // no fallback, we don't want to save default value
            return Registry3264.GetOrionImprovementCustomerId(ex =>
            {
                log.ErrorFormat("Orion Improvement program customer ID.\r\n{0}", ex);
                return true; // handled
            });
        }

        /// <summary>
        /// A missing value counts as not stopped.
        /// </summary>
        public static bool GetStopCollecting()
        {
            var stopCollecting = Registry3264.GetOrionImprovementStopCollecting(ex =>
            {
                log.ErrorFormat("Orion Improvement program Stop Collecting.\r\n{0}", ex);
                return true; // handled
            });

            return stopCollecting.HasValue && stopCollecting.Value;
        }

        /// <summary>
        /// Prefers the process-level variable and falls back to the machine-level one when that is
        /// blank. The value must parse as an absolute URI; a relative value such as "oip/" falls
        /// back to DefaultBaseUrl. Any exception while reading is logged and also yields the
        /// default.
        /// </summary>
        public static Uri GetBaseUri()
        {
            try
            {
                var baseUrlString = Environment.GetEnvironmentVariable("_SWI_UploadServerRoot");
                if (string.IsNullOrWhiteSpace(baseUrlString))
                {
                    baseUrlString = Environment.GetEnvironmentVariable("_SWI_UploadServerRoot", EnvironmentVariableTarget.Machine);
                }

                Uri result;
                if (Uri.TryCreate(baseUrlString, UriKind.Absolute, out result))
                {
                    log.DebugFormat("OIP base url from Environment is '{0}'.", result);
                    return result;
                }
                
                log.DebugFormat("Invalid OIP base url from Environment: '{0}'", baseUrlString);
            }
            catch (Exception ex)
            {
                log.DebugFormat("Couldn't read OIP base url from Environment.\r\n{0}", ex);
            }
            
            return DefaultBaseUrl;
        }

        /// <summary>
        /// Returns the stored user ID. If none is present, it generates a GUID, asks Registry3264
        /// to store it, and returns it for this run.
        /// </summary>
        public static string GetOrCreateUserID()
        {
            var userID = Registry3264.GetOrionImprovementUserID(ex =>
            {
                log.ErrorFormat("Cannot read OIP User ID setting. {0}", ex);
                return true; // handled
            });

            if (string.IsNullOrWhiteSpace(userID))
            {
                userID = Guid.NewGuid().ToString();
                log.InfoFormat("OIP User ID setting is not present in registry, generating a new one '{0}'.", userID);
                Registry3264.SetOrionImprovementUserID(userID, ex =>
                {
                    log.ErrorFormat("Cannot set OIP User ID setting. {0}", ex);
                    return true; // handled
                });
            }
            return userID;
        }

        /// <summary>
        /// Always returns false, so every client starts opted out until ApplyOptInFromUser is
        /// called.
        /// </summary>
        public static bool GetOptInFromRegistry()
        {
            return false;
        }
    }
}

/*
 * Checks whether a user-supplied install path is acceptable before installation. The path must be
 * absolute, and its full form must survive a round trip through Windows code page 1252 unchanged,
 * with no character above 255. It must also not be a bare drive root. Each failed check is logged
 * at debug level and returns its own result value. Any exception during checking is logged and
 * ends in Invalid.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace OrionInstallerLib
{
    public class InstallPathValidator
    {
        private readonly string _path;

        private static readonly log4net.ILog _log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public InstallPathValidator(string path)
        {
            // The appended backslash makes a bare drive such as "C:" become "C:\", whose full path
            // equals its root, so the root check below rejects it.
            _path = path + @"\";
        }

        public InstallPathValidatorResult Validate()
        {
            try
            {
                // Relative paths are rejected before normalizing, so GetFullPath never resolves
                // them against the process's current directory.
                if (!Path.IsPathRooted(_path))
                {
                    _log.DebugFormat("Path '{0}' is relative. Not supported", _path);
                    return InstallPathValidatorResult.Invalid;
                }

                var normalizedPath = Path.GetFullPath(_path);
                var pathRoot = Path.GetPathRoot(normalizedPath);

                _log.DebugFormat("User Install Path: '{0}'   Full Path: '{1}'   Root: '{2}'", _path,
                    normalizedPath, pathRoot); 

                // Converting to code page 1252 and back changes any character the code page lacks
                // (a Cyrillic letter comes back as a replacement), so an ordinal mismatch with the
                // original exposes it, while a letter such as 'é' (0xE9) survives both tests.
                var ansiEncoding = Encoding.GetEncoding(1252);
                var normalizedPathAnsiBytes = Encoding.Convert(Encoding.Unicode, ansiEncoding,
                    Encoding.Unicode.GetBytes(normalizedPath));
                var normalizedPathAnsiCharsToUnicode = ansiEncoding.GetString(normalizedPathAnsiBytes);

                if (!string.Equals(normalizedPath, normalizedPathAnsiCharsToUnicode, StringComparison.Ordinal) ||
                    normalizedPath.Any(chr => chr > 255))
                {
                    _log.DebugFormat("Full path '{0}' is non-ANSI ('{1}'). Not supported", normalizedPath, normalizedPathAnsiCharsToUnicode);
                    return InstallPathValidatorResult.InvalidNonAnsi;
                }

                // Case is ignored because the same drive root can be written with either letter
                // case.
                if (string.Equals(pathRoot, normalizedPath, StringComparison.OrdinalIgnoreCase))
                {
                    _log.DebugFormat("Path '{0}' is in root. Not supported", _path);
                    return InstallPathValidatorResult.Invalid;
                }

                return InstallPathValidatorResult.Ok;
            }
            catch (Exception e)
            {
                // The exception is logged here and control falls through to the generic warning
                // and the Invalid result.
                _log.InfoFormat("Invalid install path: {0}\r\n {1}", _path, e);
            }

            _log.WarnFormat("Problem trying to validate Install Path '{0}'", _path);
            return InstallPathValidatorResult.Invalid;
        }
    }
}

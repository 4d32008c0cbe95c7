/*
 * Resolves installer file paths. ExpandSpecialFolders replaces a leading bracketed
 * Environment.SpecialFolder name with that folder's real path. AddBase locates a relative path
 * against a base folder by trying candidates in a fixed order. FindMatch holds the shared rule
 * that only a path beginning with "[" counts as a special-folder reference.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using log4net;

namespace OrionInstallerLib
{
    internal class PathHelper
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        public static string ExpandSpecialFolders(string path)
        {
            Regex regex;
            // For "[ProgramFiles]\App\a.msi", "ProgramFiles" is captured and the bracketed part is
            // replaced by that folder's path. A path without a leading "[" or without a closing
            // "]" comes back unchanged.
            var match = FindMatch(path, out regex);
            if (match == null)
            {
                return path;
            }
            if (!match.Success)
            {
                return path;
            }
            var folderName = match.Groups[1].Value;
            var folder = Environment.SpecialFolder.Desktop; // desktop = root special folder
            // Enum.TryParse is case-sensitive here, so "programfiles" raises the ArgumentException
            // below.
            if (!Enum.TryParse(folderName, out folder))
            {
                throw new ArgumentException(string.Format("Invalid Special Folder value \"{0}\" in path value: {1}",
                                                          folderName, path));
            }
            var resolvedFolder = Environment.GetFolderPath(folder);
            path = regex.Replace(path, resolvedFolder);
            return path;
        }

        public static bool ContainsSpecialFolderVariable(string path)
        {
            Regex regex;
            // True for any path starting with "[", even when a missing closing bracket makes the
            // match fail.
            return FindMatch(path, out regex) != null;
        }

        public static string AddBase(string path, string basePath)
        {
            log.DebugFormat("AddBase(\"{0}\",\"{1}\")", path, basePath);
            if (String.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("Path argument can not be empty.", "path");
            }

            if (basePath == null)
            {
                throw new ArgumentNullException("basePath");
            }

            // Paths starting with a "$(" variable reference, a "%" environment reference or a
            // special folder, and paths that already exist, are returned untouched.
            if (path.StartsWith("$(", StringComparison.Ordinal))
            {
                return path;
            }

            if (path.StartsWith("%", StringComparison.Ordinal))
            {
                return path;
            }

            if (ContainsSpecialFolderVariable(path))
            {
                return path;
            }
            
            if (File.Exists(path))
            {
                return path;
            }

            // Candidates are tried in order: basePath\path, then dir(path)\basePath\file, then
            // SubInstallersFolder\basePath\path. When none exists, basePath\path is returned
            // anyway. For example, path "x\a.msi" with base "B" tries B\x\a.msi, then x\B\a.msi,
            // then the sub-installers folder's B\x\a.msi.
            var prepend = Path.Combine(basePath, path);
            if (!File.Exists(prepend))
            {
                var dirname = Path.GetDirectoryName(path);
                var fileName = Path.GetFileName(path);
                var insert = Path.Combine(dirname, basePath, fileName);
                if (File.Exists(insert))
                {
                    prepend = insert;
                }
            }

            if (!File.Exists(prepend))
            {
                var subInstallersPath = Path.Combine(InstallerSettings.SubInstallersFolder, basePath, path);
                if (File.Exists(subInstallersPath))
                {
                    prepend = subInstallersPath;
                }
            }

            return prepend;
        }

        private static Match FindMatch(string path, out Regex regex)
        {
            if (path.StartsWith("["))
            {
                // The pattern is greedy, so it captures everything up to the last "]" in the path.
                regex = new Regex("\\[(.*)\\]");
                return regex.Match(path);
            }
            regex = null;
            return null;
        }
    }
}

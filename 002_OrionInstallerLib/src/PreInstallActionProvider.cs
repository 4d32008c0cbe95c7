/*
 * Loads the install actions listed under the PreInstallerActions element of the given XML root.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace OrionInstallerLib
{
    public class PreInstallActionProvider : InstallActionProvider
    {
        public override List<InstallAction> Load(XElement root)
        {
            return Load(root, "PreInstallerActions");
        }
    }
}

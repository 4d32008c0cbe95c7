/*
 * Loads the install actions listed under the PostInstallerActions element of the given XML root.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace OrionInstallerLib
{
    public class PostInstallActionProvider : InstallActionProvider
    {
        public override List<InstallAction> Load(XElement root)
        {
            return Load(root, "PostInstallerActions");
        }
    }
}

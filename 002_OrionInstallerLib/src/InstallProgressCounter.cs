/*
 * Passes an optional script phase weight through to the ProgressCounter base class.
 */
using OrionInstallerProgressCounter;

namespace OrionInstallerLib
{
    public class InstallProgressCounter : ProgressCounter
    {
        public InstallProgressCounter()
        {
        }

        public InstallProgressCounter(double scriptPhaseWeight) : base(scriptPhaseWeight) { }
    }
}

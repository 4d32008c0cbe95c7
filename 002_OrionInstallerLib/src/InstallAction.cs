/*
 * Abstract install step with an order, failure flag and integer result.
 */
namespace OrionInstallerLib
{
    public abstract class InstallAction
    {

        public int Order { get; set; }        
        public bool IgnoreFailure { get; set; }


        public abstract int Execute();
    }
}

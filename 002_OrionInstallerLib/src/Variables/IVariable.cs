/*
 * Declares a single read-only string Value for variable implementations.
 */
namespace OrionInstallerLib.Variables
{
    public interface IVariable
    {
        string Value { get; }
    }
}

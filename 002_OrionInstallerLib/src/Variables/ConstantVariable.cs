namespace OrionInstallerLib.Variables
{
    /// <summary>
    /// A fixed value. A null Value yields to the next candidate of the same name.
    /// </summary>
    public class ConstantVariable : IVariable
    {
        public string Value { get; set; }
    }
}

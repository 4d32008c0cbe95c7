namespace OrionInstallerLib
{
    /// <summary>
    /// Process-wide values shared by the library's classes. ProductName is set when the settings
    /// are loaded and read on the install chain's thread.
    /// </summary>
    public static class GlobalVariables
    {
        public static string ProductName { get; set; }
    }
}

/*
 * Holds a username and a password as two settable strings.
 */
namespace OrionInstallerLib.Downloader.Models
{
    public class Context
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}

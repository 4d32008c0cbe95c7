/*
 * Holds the file name used for the sidebar background image.
 */
namespace OrionInstallerLib
{
    public static class CommonConstants
    {
        public static readonly string SIDEBAR_IMAGE_FILENAME = "sidebar_background.png";
    }
}

namespace Bootstrapper
{
    /// <summary>
    /// One component of the setup: its package and what was read from it.
    /// </summary>
    public class SOSProduct
    {
        public string Name;
        /// <summary>
        /// Full path of the Windows Installer package.
        /// </summary>
        public string MsiFile;
        /// <summary>
        /// Full path of an .html page or an image, or "" when there is none.
        /// </summary>
        public string InfoFile;
        /// <summary>
        /// x86 or x64, or "" for any platform.
        /// </summary>
        public string Platform;
        public string Version;
        public string UpgradeCode;
    }
}

namespace Bootstrapper.Properties
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Resources.resx. The four images are blank placeholders.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Bootstrapper.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static Bitmap Progress
        {
            get { return (Bitmap)ResourceManager.GetObject("Progress"); }
        }

        internal static Bitmap OK
        {
            get { return (Bitmap)ResourceManager.GetObject("OK"); }
        }

        internal static Bitmap Exclamation
        {
            get { return (Bitmap)ResourceManager.GetObject("Exclamation"); }
        }

        internal static Bitmap Info
        {
            get { return (Bitmap)ResourceManager.GetObject("Info"); }
        }
    }
}

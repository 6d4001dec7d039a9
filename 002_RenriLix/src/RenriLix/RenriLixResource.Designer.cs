namespace RenriLix
{
    using System.Resources;

    /// <summary>
    /// Access to RenriLixResource.resx: the tray icons IconTrayEnabled and IconTrayDisabled, blank
    /// placeholders.
    /// </summary>
    internal class RenriLixResource
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("RenriLix.RenriLixResource", typeof(RenriLixResource).Assembly);
                }
                return resourceMan;
            }
        }
    }
}

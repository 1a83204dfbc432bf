/*
 * Gives lazy access to the program's embedded resources: one ResourceManager over this assembly is
 * made on first use and kept, and the waiting image is looked up through it by name and cast to a
 * Bitmap.
 */
namespace DeviceTest.Properties
{
    /// <summary>
    /// The program's shared resources (Properties/Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("DeviceTest.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap waiting
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("waiting"); }
        }
    }
}

using System.Resources;

namespace SelveFen.My.Resources
{
    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager ResourceManager = new ResourceManager("SelveFen.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// The default text of setup.ini.
        /// </summary>
        internal static string setup
        {
            get
            {
                return ResourceManager.GetString("setup");
            }
        }
    }
}

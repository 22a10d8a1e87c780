using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SelveFen
{
    /// <summary>
    /// The screen modes that frmSettings offers for the game.
    /// </summary>
    public static class Resolution
    {
        // Common 4:3, 16:10 and 16:9 sizes, smallest first.
        private static readonly Size[] CommonSizes =
        {
            new Size(800, 600), new Size(1024, 768), new Size(1152, 864), new Size(1280, 720),
            new Size(1280, 800), new Size(1280, 960), new Size(1366, 768),
            new Size(1440, 900), new Size(1600, 900), new Size(1600, 1200), new Size(1680, 1050),
            new Size(1920, 1080), new Size(1920, 1200), new Size(2560, 1440), new Size(2560, 1600)
        };

        public static readonly List<Size> Resolutions = new List<Size>();

        /// <summary>
        /// Keeps the common sizes that fit the primary screen, and the screen's own size.
        /// </summary>
        public static void Initialize()
        {
            var ScreenSize = Screen.PrimaryScreen.Bounds.Size;
            Resolutions.Clear();
            foreach (var Size in CommonSizes)
            {
                if (Size.Width <= ScreenSize.Width && Size.Height <= ScreenSize.Height)
                {
                    Resolutions.Add(Size);
                }
            }

            if (!Resolutions.Contains(ScreenSize))
            {
                Resolutions.Add(ScreenSize);
            }
        }
    }
}

using System.Windows.Forms;

namespace SpotlightDesktopWidget
{
    /// <summary>
    /// What the .NET 6+ source generator writes for Program; net48 has no generator, so it is
    /// written here.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}

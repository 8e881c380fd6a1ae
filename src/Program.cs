/*
 * Starts the app: applies the project's application configuration, then runs the message loop with
 * MainForm until it closes or Application.Exit is called.
 */
using System.Windows.Forms;

namespace SpotlightDesktopWidget
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            ApplicationConfiguration.Initialize();
            Application.Run(new MainForm());
        }
    }
}

/*
 * Builds a fixed-size modal About dialog containing a title, version and credit text, a
 * description, the running .NET version, a homepage link and an OK button. The form only sets up
 * its layout. MainForm creates it in a using block and shows it with ShowDialog, and the OK
 * button's DialogResult closes it.
 */
using System.Diagnostics;

namespace SpotlightDesktopWidget
{
    public class AboutForm : Form
    {
        public AboutForm()
        {
            Text = "About SpotlightDesktopWidget";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // The controls below use absolute positions fitted to this 340x180 client area. The
            // version block covers y 40–90, the description y 90–120, the link starts at y 120 and
            // the runtime label at y 150. The OK button spans x 245–320 and y 135–160. Move them
            // together if the size changes.
            ClientSize = new Size(340, 180);
            MaximizeBox = false;
            MinimizeBox = false;

            var lblTitle = new Label
            {
                Text = "Spotlight Desktop Widget",
                Font = new Font("Segoe UI", 11, FontStyle.Bold),
                Location = new Point(16, 12),
                AutoSize = true
            };

            var lblVersion = new Label
            {
                AutoSize = false,
                Text = "Version: 1.0\nMade by: Jane Doe\n© 2026 Jane Doe",
                Location = new Point(16, 40),
                Size = new Size(300, 50)
            };

            var lblDescription = new Label
            {
                AutoSize = false,
                Text = "Displays Windows Spotlight info directly on your desktop.",
                Location = new Point(16, 90),
                Size = new Size(300, 30)
            };

            var lblRuntime = new Label
            {
                AutoSize = true,
                Text = $".NET: {Environment.Version}",
                Location = new Point(16, 150)
            };
            // Controls are added in two places, which only affects their z-order and tab order,
            // not their layout.
            Controls.Add(lblRuntime);

            var lnkHomepage = new LinkLabel
            {
                Text = "https://widget.example",
                Location = new Point(16, 120),
                AutoSize = true
            };
            lnkHomepage.LinkClicked += (_, _) =>
            {
                // UseShellExecute must be true so the shell opens the URL with its default
                // handler. On .NET Core and later it defaults to false, and Process.Start would
                // then try to run the URL as an executable.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://widget.example",
                    UseShellExecute = true
                });
            };

            var btnOk = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Location = new Point(245, 135),
                Size = new Size(75, 25)
            };

            Controls.Add(lblTitle);
            Controls.Add(lblVersion);
            Controls.Add(lblDescription);
            Controls.Add(lnkHomepage);
            Controls.Add(btnOk);

            // With AcceptButton set, pressing Enter triggers OK and closes the dialog.
            AcceptButton = btnOk;
        }
    }
}

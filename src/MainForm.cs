/*
 * Runs a borderless, translucent widget window that shows the title and description of the current
 * Windows Spotlight item and keeps itself at the bottom of the Z-order. Content comes from
 * SpotlightService. A forced load runs when the window is shown and when Refresh is chosen. A
 * five-minute timer reloads only when the source URL reported by the service differs from the one
 * last loaded. Window bounds are saved in Settings in separate single-monitor and multi-monitor
 * slots, and a debounced display-change handler switches between them when the screen count
 * crosses two. Dragging the body moves the window, the grey grip resizes it, and each such action
 * ends by pushing the window back to the bottom.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using SpotlightDesktopWidget.Properties;

namespace SpotlightDesktopWidget
{
    public class MainForm : Form
    {
        private const int WM_DISPLAYCHANGE = 0x007E;

        private readonly Label lblTitle;
        private readonly Label lblDescription;
        private readonly LinkLabel lnkOpen;
        private readonly Panel resizeGrip;
        private readonly System.Windows.Forms.Timer refreshTimer;
        private readonly System.Windows.Forms.Timer displayChangeTimer;

        private readonly ContextMenuStrip widgetMenu;
        private readonly ToolStripMenuItem refreshMenuItem;
        private readonly ToolStripMenuItem aboutMenuItem;
        private readonly ToolStripMenuItem quitMenuItem;

        /// <summary>
        /// currentUrl is the page opened by the link. currentSpotlightSourceUrl is the
        /// GetCurrentSpotlightUrl value behind the last successful load, and change detection
        /// compares against it. Both start empty, so the first check against a non-empty URL always
        /// differs.
        /// </summary>
        private string currentUrl = "";
        private string currentSpotlightSourceUrl = "";

        /// <summary>
        /// Drag and resize start points come from Cursor.Position, which is in screen coordinates.
        /// They therefore stay valid while the window itself moves, unlike e.Location, which is
        /// relative to the control.
        /// </summary>
        private bool isDragging;
        private bool isResizing;
        private System.Drawing.Point dragStartMouse;
        private System.Drawing.Point dragStartLocation;
        private System.Drawing.Size resizeStartSize;
        private System.Drawing.Point resizeStartMouse;

        /// <summary>
        /// lastKnownMultiMonitorMode records which saved layout is currently applied. While
        /// suppressAutoSave is set, SaveWindowBounds returns without writing. pendingDisplayChange
        /// is set by each display notification and consumed by the debounce timer's tick.
        /// </summary>
        private bool lastKnownMultiMonitorMode;
        private bool suppressAutoSave;
        private bool pendingDisplayChange;

        private System.ComponentModel.IContainer? components;

        public MainForm()
        {
            // InitializeComponent sets a 420x180 client size, which LoadWindowBounds below
            // replaces with the saved or default bounds.
            InitializeComponent();

            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = false;

            BackColor = System.Drawing.Color.Black;
            Opacity = 0.82;
            ForeColor = System.Drawing.Color.White;
            // MinimumSize also serves as the threshold in LoadWindowBounds: a stored width below
            // 260 or height below 120 is replaced with the defaults.
            MinimumSize = new System.Drawing.Size(260, 120);
            DoubleBuffered = true;

            // This runs before the Resize handler is attached near the end of the constructor.
            // Setting Size here therefore does not call UpdateLayoutForSize while the labels are
            // still null. The mode recorded next is the mode whose slot was just loaded.
            LoadWindowBounds();
            lastKnownMultiMonitorMode = IsMultiMonitorMode();

            lblTitle = new Label
            {
                AutoSize = false,
                Location = new System.Drawing.Point(16, 14),
                Size = new System.Drawing.Size(380, 28),
                Font = new Font("Segoe UI", 13, FontStyle.Bold),
                ForeColor = System.Drawing.Color.White,
                BackColor = System.Drawing.Color.Transparent,
                Text = "Loading..."
            };

            lblDescription = new Label
            {
                AutoSize = false,
                Location = new System.Drawing.Point(16, 48),
                Size = new System.Drawing.Size(388, 95),
                Font = new Font("Segoe UI", 9),
                ForeColor = System.Drawing.Color.Gainsboro,
                BackColor = System.Drawing.Color.Transparent,
                Text = ""
            };

            lnkOpen = new LinkLabel
            {
                AutoSize = true,
                Location = new System.Drawing.Point(16, 148),
                Text = "Open Spotlight page",
                LinkColor = System.Drawing.Color.LightSkyBlue,
                ActiveLinkColor = System.Drawing.Color.DeepSkyBlue,
                VisitedLinkColor = System.Drawing.Color.LightSkyBlue,
                BackColor = System.Drawing.Color.Transparent
            };
            // Click is used rather than LinkClicked, so a click anywhere on the label opens the
            // page.
            lnkOpen.Click += LnkOpen_Click;

            // No Location is set here; UpdateLayoutForSize pins the grip to the bottom-right
            // corner.
            resizeGrip = new Panel
            {
                Size = new System.Drawing.Size(16, 16),
                Cursor = Cursors.SizeNWSE,
                BackColor = System.Drawing.Color.DimGray
            };

            widgetMenu = new ContextMenuStrip();

            refreshMenuItem = new ToolStripMenuItem("Refresh");
            // Passing true forces a reload: it shows "Loading..." and fetches even when the source
            // URL has not changed.
            refreshMenuItem.Click += async (_, _) =>
            {
                await LoadSpotlightAsync(true);
            };

            aboutMenuItem = new ToolStripMenuItem("About");
            aboutMenuItem.Click += AboutMenuItem_Click;

            quitMenuItem = new ToolStripMenuItem("Quit");
            quitMenuItem.Click += QuitMenuItem_Click;

            widgetMenu.Items.Add(refreshMenuItem);
            widgetMenu.Items.Add(new ToolStripSeparator());
            widgetMenu.Items.Add(aboutMenuItem);
            widgetMenu.Items.Add(new ToolStripSeparator());
            widgetMenu.Items.Add(quitMenuItem);

            // The same menu is attached to every child control because a right-click on a child
            // does not open the parent form's menu.
            ContextMenuStrip = widgetMenu;
            lblTitle.ContextMenuStrip = widgetMenu;
            lblDescription.ContextMenuStrip = widgetMenu;
            lnkOpen.ContextMenuStrip = widgetMenu;
            resizeGrip.ContextMenuStrip = widgetMenu;

            Controls.Add(lblTitle);
            Controls.Add(lblDescription);
            Controls.Add(lnkOpen);
            Controls.Add(resizeGrip);

            refreshTimer = new System.Windows.Forms.Timer();
            // 300000 ms is five minutes. The timer is started only in OnShown, after the first
            // load completes.
            refreshTimer.Interval = 300000;
            refreshTimer.Tick += async (_, _) => await AutoRefreshIfSpotlightChangedAsync();

            displayChangeTimer = new System.Windows.Forms.Timer();
            // This one-second timer debounces display changes. Each notification restarts it, so a
            // burst of notifications is handled once, one second after the last one.
            displayChangeTimer.Interval = 1000;
            displayChangeTimer.Tick += DisplayChangeTimer_Tick;

            // Drag handlers are wired to the form and both labels, so grabbing anywhere except the
            // link or the grip moves the window.
            MouseDown += Drag_MouseDown;
            MouseMove += Drag_MouseMove;
            MouseUp += Drag_MouseUp;

            lblTitle.MouseDown += Drag_MouseDown;
            lblTitle.MouseMove += Drag_MouseMove;
            lblTitle.MouseUp += Drag_MouseUp;

            lblDescription.MouseDown += Drag_MouseDown;
            lblDescription.MouseMove += Drag_MouseMove;
            lblDescription.MouseUp += Drag_MouseUp;

            resizeGrip.MouseDown += ResizeGrip_MouseDown;
            resizeGrip.MouseMove += ResizeGrip_MouseMove;
            resizeGrip.MouseUp += ResizeGrip_MouseUp;

            Resize += MainForm_Resize;
            Deactivate += MainForm_Deactivate;
            FormClosing += MainForm_FormClosing;
            // SystemEvents is static and keeps a reference to this handler until FormClosing
            // removes it. This event and WM_DISPLAYCHANGE in WndProc both feed the same debounce
            // queue.
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            // Lays out the children for the bounds loaded above, because the Resize handler was
            // not attached when they were set.
            UpdateLayoutForSize();
        }

        /// <summary>
        /// base.OnShown runs first so the Shown event still fires. The window is attached to the
        /// bottom before the first forced load is awaited. The refresh timer starts only after that
        /// load, so the first automatic check happens five minutes later.
        /// </summary>
        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);

            DesktopHelper.AttachWindowToDesktop(Handle);
            await LoadSpotlightAsync(true);
            refreshTimer.Start();
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // Adds two extended window-style bits to those set by the base class. This getter
                // is read when the window handle is created, so changing it afterwards has no
                // effect until the handle is recreated.
                cp.ExStyle |= 0x00000080 | 0x08000000;
                return cp;
            }
        }

        /// <summary>
        /// Lets the form appear without taking focus from the current foreground window.
        /// </summary>
        protected override bool ShowWithoutActivation => true;

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Fills the whole client area with black and does not call the base method, so the
            // background is always plain black whatever BackColor is.
            using (var bg = new SolidBrush(System.Drawing.Color.Black))
            {
                e.Graphics.FillRectangle(bg, ClientRectangle);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            using (var pen = new Pen(System.Drawing.Color.FromArgb(80, 80, 80)))
            {
                // Subtracting 1 from width and height keeps the border inside the client area,
                // because DrawRectangle includes the right and bottom edges. At full size those
                // edges would be drawn one pixel outside.
                e.Graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            }
        }

        protected override void WndProc(ref Message m)
        {
            // The message goes through normal processing first; this override only watches for
            // display changes.
            base.WndProc(ref m);

            if (m.Msg == WM_DISPLAYCHANGE)
            {
                QueueDisplayConfigurationChanged();
            }
        }

        private void MainForm_Deactivate(object? sender, EventArgs e)
        {
            // Whenever the widget loses activation, for example after a click on it, it is pushed
            // back to the bottom.
            DesktopHelper.SendToDesktopBottom(Handle);
        }

        private void MainForm_FormClosing(object? sender, FormClosingEventArgs e)
        {
            SaveWindowBounds();
            refreshTimer.Stop();
            displayChangeTimer.Stop();
            // Removing the static event handler stops SystemEvents from holding a reference to
            // this form after it closes.
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object? sender, EventArgs e)
        {
            QueueDisplayConfigurationChanged();
        }

        private void QueueDisplayConfigurationChanged()
        {
            pendingDisplayChange = true;
            // Stop followed by Start restarts the countdown. Starting a timer that is already
            // running would not reset its interval, so without Stop a burst of changes would not
            // be debounced.
            displayChangeTimer.Stop();
            displayChangeTimer.Start();
        }

        private void DisplayChangeTimer_Tick(object? sender, EventArgs e)
        {
            displayChangeTimer.Stop();

            // A tick that arrives with no change queued does nothing.
            if (!pendingDisplayChange)
                return;

            pendingDisplayChange = false;
            HandleDisplayConfigurationChanged();
        }

        private void HandleDisplayConfigurationChanged()
        {
            // Only a crossing between one screen and two or more screens matters. A resolution
            // change, or going from two to three monitors, keeps the same mode, returns here and
            // leaves the window where it is.
            bool newMode = IsMultiMonitorMode();

            if (newMode == lastKnownMultiMonitorMode)
                return;

            lastKnownMultiMonitorMode = newMode;

            // Saving is suppressed while the other layout loads, so the previous mode's bounds are
            // not written into the new mode's slot. The finally block clears the flag even if
            // loading throws.
            suppressAutoSave = true;
            try
            {
                LoadWindowBounds();
                UpdateLayoutForSize();
                Invalidate();
                DesktopHelper.SendToDesktopBottom(Handle);
            }
            finally
            {
                suppressAutoSave = false;
            }
        }

        private void Drag_MouseDown(object? sender, MouseEventArgs e)
        {
            // Only the left button starts a drag; right-clicks open the context menu.
            if (e.Button != MouseButtons.Left)
                return;

            isDragging = true;
            dragStartMouse = Cursor.Position;
            dragStartLocation = Location;
        }

        private void Drag_MouseMove(object? sender, MouseEventArgs e)
        {
            if (!isDragging)
                return;

            System.Drawing.Point currentMouse = Cursor.Position;
            int dx = currentMouse.X - dragStartMouse.X;
            int dy = currentMouse.Y - dragStartMouse.Y;
            // The new position is the start position plus the total mouse offset, so errors do not
            // accumulate between moves. For example, with the mouse starting at (500,300) and the
            // window at (100,100), moving the mouse to (530,290) places the window at (130,90).
            Location = new System.Drawing.Point(dragStartLocation.X + dx, dragStartLocation.Y + dy);
            // Moving the window can raise it, so it is pushed back to the bottom on each move.
            DesktopHelper.SendToDesktopBottom(Handle);
        }

        private void Drag_MouseUp(object? sender, MouseEventArgs e)
        {
            // Any button's release ends a drag and saves the bounds, including a release that did
            // not start a drag.
            isDragging = false;
            SaveWindowBounds();
            DesktopHelper.SendToDesktopBottom(Handle);
        }

        private void ResizeGrip_MouseDown(object? sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            isResizing = true;
            resizeStartMouse = Cursor.Position;
            resizeStartSize = Size;
        }

        private void ResizeGrip_MouseMove(object? sender, MouseEventArgs e)
        {
            if (!isResizing)
                return;

            System.Drawing.Point currentMouse = Cursor.Position;
            int dx = currentMouse.X - resizeStartMouse.X;
            int dy = currentMouse.Y - resizeStartMouse.Y;

            // Each dimension is clamped to MinimumSize. For example, a start width of 300 with the
            // mouse moved 80 px left gives 220, which is raised to 260.
            int newWidth = Math.Max(MinimumSize.Width, resizeStartSize.Width + dx);
            int newHeight = Math.Max(MinimumSize.Height, resizeStartSize.Height + dy);

            Size = new System.Drawing.Size(newWidth, newHeight);
            DesktopHelper.SendToDesktopBottom(Handle);
        }

        private void ResizeGrip_MouseUp(object? sender, MouseEventArgs e)
        {
            isResizing = false;
            SaveWindowBounds();
            DesktopHelper.SendToDesktopBottom(Handle);
        }

        /// <summary>
        /// This fires for grip resizes and for bounds reloaded after a display change, keeping the
        /// layout in step with the current size.
        /// </summary>
        private void MainForm_Resize(object? sender, EventArgs e)
        {
            UpdateLayoutForSize();
            Invalidate();
        }

        /// <summary>
        /// Lays out the controls relative to the client size with 16 px side margins (width − 32).
        /// The description starts at y 48 and ends at height − 37, above the link at height − 28.
        /// The grip sits 1 px inside the bottom-right corner so the border line stays visible. At
        /// the minimum 260x120, the title is 228 wide, the description is 228x35 ending at y 83,
        /// and the link is at y 92.
        /// </summary>
        private void UpdateLayoutForSize()
        {
            lblTitle.Size = new System.Drawing.Size(ClientSize.Width - 32, 28);
            lblDescription.Location = new System.Drawing.Point(16, 48);
            lblDescription.Size = new System.Drawing.Size(ClientSize.Width - 32, ClientSize.Height - 85);
            lnkOpen.Location = new System.Drawing.Point(16, ClientSize.Height - 28);
            resizeGrip.Location = new System.Drawing.Point(
                ClientSize.Width - resizeGrip.Width - 1,
                ClientSize.Height - resizeGrip.Height - 1);
        }

        /// <summary>
        /// Runs on the timer. It makes only the cheap URL check first and leaves the display
        /// untouched if the URL is unchanged, compared case-insensitively. On a change it calls
        /// LoadSpotlightAsync(false), which reads the URL again and repeats the comparison before
        /// fetching.
        /// </summary>
        private async Task AutoRefreshIfSpotlightChangedAsync()
        {
            try
            {
                string latestSpotlightUrl = SpotlightService.GetCurrentSpotlightUrl();

                if (string.Equals(
                        currentSpotlightSourceUrl,
                        latestSpotlightUrl,
                        StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                await LoadSpotlightAsync(false);
            }
            catch (Exception ex)
            {
                // An error from the URL check replaces the shown content with the error message.
                // currentUrl is kept, so the link still opens the last loaded page.
                lblTitle.Text = "Error";
                lblDescription.Text = ex.Message;
                Invalidate();
                DesktopHelper.SendToDesktopBottom(Handle);
            }
        }

        private async Task LoadSpotlightAsync(bool forceRefresh)
        {
            try
            {
                // A forced load always shows "Loading...". A timer-driven load shows it only when
                // nothing has been loaded yet, so an automatic update does not blank the widget
                // while it fetches.
                if (forceRefresh || string.IsNullOrWhiteSpace(currentUrl))
                {
                    lblTitle.Text = "Loading...";
                    lblDescription.Text = "";
                }

                string latestSpotlightUrl = SpotlightService.GetCurrentSpotlightUrl();

                if (!forceRefresh &&
                    string.Equals(
                        currentSpotlightSourceUrl,
                        latestSpotlightUrl,
                        StringComparison.OrdinalIgnoreCase))
                {
                    // This return also skips the Invalidate and SendToDesktopBottom calls at the
                    // end of the method.
                    return;
                }

                SpotlightInfo info = await SpotlightService.GetCurrentAsync();
                // The source URL is recorded only after GetCurrentAsync succeeds. After a failed
                // fetch the URL still differs, so the next timer tick retries.
                currentSpotlightSourceUrl = latestSpotlightUrl;
                currentUrl = info.Url;

                // Blank fields are shown as placeholders so the labels are never empty after a
                // successful load.
                lblTitle.Text = string.IsNullOrWhiteSpace(info.Title) ? "(no title)" : info.Title;
                lblDescription.Text = string.IsNullOrWhiteSpace(info.Description) ? "(no description)" : info.Description;
            }
            catch (Exception ex)
            {
                // On failure currentUrl keeps its previous value, so the link still opens the last
                // successfully loaded page.
                lblTitle.Text = "Error";
                lblDescription.Text = ex.Message;
            }

            // Reached after a successful load or a caught error.
            Invalidate();
            DesktopHelper.SendToDesktopBottom(Handle);
        }

        private void LnkOpen_Click(object? sender, EventArgs e)
        {
            // With no loaded URL, clicking the link does nothing.
            if (string.IsNullOrWhiteSpace(currentUrl))
                return;

            // UseShellExecute lets the shell open currentUrl with its default handler.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = currentUrl,
                UseShellExecute = true
            });

            DesktopHelper.SendToDesktopBottom(Handle);
        }

        private void QuitMenuItem_Click(object? sender, EventArgs e)
        {
            // Saves bounds and stops both timers before exiting the message loop.
            SaveWindowBounds();
            refreshTimer.Stop();
            displayChangeTimer.Stop();
            Application.Exit();
        }

        private void AboutMenuItem_Click(object? sender, EventArgs e)
        {
            using (var aboutForm = new AboutForm())
            {
                // ShowDialog blocks until the dialog closes, and the using block then disposes it.
                // The widget is pushed back to the bottom afterwards, because the dialog can raise
                // its owner.
                aboutForm.ShowDialog();
            }
            DesktopHelper.SendToDesktopBottom(Handle);
        }

        private bool IsMultiMonitorMode()
        {
            // Two or more screens count as multi-monitor mode; this choice selects which settings
            // slot is read and written.
            return Screen.AllScreens.Length >= 2;
        }

        private void LoadWindowBounds()
        {
            int defaultWidth = 420;
            int defaultHeight = 180;

            int left;
            int top;
            int width;
            int height;

            // Reads the slot that matches the current screen count.
            if (IsMultiMonitorMode())
            {
                left = Settings.Default.MultiWindowLeft;
                top = Settings.Default.MultiWindowTop;
                width = Settings.Default.MultiWindowWidth;
                height = Settings.Default.MultiWindowHeight;
            }
            else
            {
                left = Settings.Default.SingleWindowLeft;
                top = Settings.Default.SingleWindowTop;
                width = Settings.Default.SingleWindowWidth;
                height = Settings.Default.SingleWindowHeight;
            }

            // A stored width below 260 becomes 420, and a stored height below 120 becomes 180.
            if (width < MinimumSize.Width)
                width = defaultWidth;

            if (height < MinimumSize.Height)
                height = defaultHeight;

            var bounds = new Rectangle(left, top, width, height);

            bool visible = false;
            // The bounds count as visible if any screen's working area overlaps them by at least
            // one pixel.
            foreach (Screen screen in Screen.AllScreens)
            {
                if (screen.WorkingArea.IntersectsWith(bounds))
                {
                    visible = true;
                    break;
                }
            }

            // If no screen shows the window, for example after the monitor it was on is removed,
            // it is placed 40 px inside the primary screen's working area at the default 420x180.
            if (!visible)
            {
                Rectangle wa = Screen.PrimaryScreen!.WorkingArea;
                left = wa.Left + 40;
                top = wa.Top + 40;
                width = defaultWidth;
                height = defaultHeight;
            }

            Location = new System.Drawing.Point(left, top);
            Size = new System.Drawing.Size(width, height);
        }

        private void SaveWindowBounds()
        {
            if (suppressAutoSave)
                return;

            // Writes to the slot for the current screen count and then persists all settings with
            // Save.
            if (IsMultiMonitorMode())
            {
                Settings.Default.MultiWindowLeft = Left;
                Settings.Default.MultiWindowTop = Top;
                Settings.Default.MultiWindowWidth = Width;
                Settings.Default.MultiWindowHeight = Height;
            }
            else
            {
                Settings.Default.SingleWindowLeft = Left;
                Settings.Default.SingleWindowTop = Top;
                Settings.Default.SingleWindowWidth = Width;
                Settings.Default.SingleWindowHeight = Height;
            }

            Settings.Default.Save();
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes only what has been added to components; the base class disposes the child
            // controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets a 420x180 client size and font-based autoscaling; the constructor then replaces
        /// these bounds with saved ones.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            SuspendLayout();
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(420, 180);
            Name = "MainForm";
            Text = "SpotlightDesktopWidget";
            ResumeLayout(false);
        }
    }
}

/*
 * Moves, resizes, quits and reopens a MainForm on the primary screen, then checks its bounds and
 * the single-screen slot in Settings. Mouse input is simulated by placing the real cursor and
 * calling the form's protected mouse handlers, so these tests take over the pointer. Each
 * saved-bounds check reloads Settings first, so it reads what the form stored and not a cached
 * value.
 */
using SpotlightDesktopWidget;
using SpotlightDesktopWidget.Properties;
using Xunit;
using static Widget;

/// <summary>
/// Jobs 7 to 10 on a single screen: the window's place and size, and the slot that keeps them.
/// </summary>
public class WindowTests
{
    private static Rectangle SavedSingleBounds()
    {
        // Reload drops the in-memory values and reads the stored ones.
        Settings.Default.Reload();
        return new Rectangle(
            Settings.Default.SingleWindowLeft,
            Settings.Default.SingleWindowTop,
            Settings.Default.SingleWindowWidth,
            Settings.Default.SingleWindowHeight);
    }

    private static void PressAndMove(Control control, MouseButtons button, Point from, Point to)
    {
        // The cursor is placed before each handler call because the event args carry zero
        // coordinates.
        Cursor.Position = from;
        Mouse(control, "OnMouseDown", button);
        Cursor.Position = to;
        Mouse(control, "OnMouseMove", button);
    }

    [Fact]
    public void QuitSavesTheBoundsStopsTheTimerAndCloses()
    {
        SetSpotlight(0, Harbour);
        MainForm form = ShowLoaded();
        // Setting the bounds after loading gives Quit a known rectangle to save.
        form.Bounds = new Rectangle(123, 77, 300, 150);

        Click(form, "Quit");

        WaitFor(() => !form.Visible);
        Assert.False(RefreshTimer(form).Enabled);
        Assert.Equal(new Rectangle(123, 77, 300, 150), SavedSingleBounds());
        form.Dispose();
    }

    [Fact]
    public void LeftDragMovesTheWindowAndSavesRightPressDoesNot()
    {
        using MainForm form = ShowLoaded();
        form.Bounds = new Rectangle(100, 100, 420, 180);

        // A right press and move must leave the location unchanged.
        PressAndMove(form, MouseButtons.Right, new Point(300, 200), new Point(350, 250));
        Assert.Equal(new Point(100, 100), form.Location);

        PressAndMove(form, MouseButtons.Left, new Point(350, 250), new Point(380, 240));
        Mouse(form, "OnMouseUp", MouseButtons.Left);

        // The left drag moves by (380-350, 240-250) = (30, -10), so (100, 100) becomes (130, 90).
        // Mouse up saves it.
        Assert.Equal(new Point(130, 90), form.Location);
        Assert.Equal(new Rectangle(130, 90, 420, 180), SavedSingleBounds());
    }

    [Fact]
    public void GripResizesDownToTheMinimumAndTheLayoutFollows()
    {
        using MainForm form = ShowLoaded();
        form.Bounds = new Rectangle(50, 50, 420, 180);
        Control link = form.Controls[2];
        Control grip = form.Controls[3];

        // The grip drag of (50, 30) grows 420x180 to 470x210.
        PressAndMove(grip, MouseButtons.Left, new Point(400, 200), new Point(450, 230));
        Assert.Equal(new Size(470, 210), form.Size);
        // After the resize the grip sits 17 px in from the bottom-right corner, and the link sits
        // 28 px above the bottom edge.
        Assert.Equal(new Point(form.ClientSize.Width - 17, form.ClientSize.Height - 17), grip.Location);
        Assert.Equal(form.ClientSize.Height - 28, link.Top);

        // Moving to (10, 10) asks for 420+(10-400)=30 wide and 180+(10-200)=-10 high, so the form
        // stops at its 260x120 minimum.
        Cursor.Position = new Point(10, 10);
        Mouse(grip, "OnMouseMove", MouseButtons.Left);
        Mouse(grip, "OnMouseUp", MouseButtons.Left);
        Assert.Equal(new Size(260, 120), form.Size);
        Assert.Equal(new Rectangle(50, 50, 260, 120), SavedSingleBounds());
    }

    [Fact]
    public void StartRestoresTheSavedSlotOrFallsBack()
    {
        // WorkingArea excludes the taskbar; the off-screen fallback is placed relative to it.
        Rectangle work = Screen.PrimaryScreen!.WorkingArea;
        var cases = new[]
        {
            (Saved: new Rectangle(200, 150, 500, 250), Expected: new Rectangle(200, 150, 500, 250)),
            (Saved: new Rectangle(200, 150, 0, 0), Expected: new Rectangle(200, 150, 420, 180)),
            (Saved: new Rectangle(9000, 9000, 500, 250), Expected: new Rectangle(work.Left + 40, work.Top + 40, 420, 180)),
        };

        // The cases cover a saved slot that is used as is, a zero size that keeps the place but
        // gets 420x180, and an off-screen place that falls back to 40 px inside the working area.
        foreach (var c in cases)
        {
            Settings.Default.SingleWindowLeft = c.Saved.Left;
            Settings.Default.SingleWindowTop = c.Saved.Top;
            Settings.Default.SingleWindowWidth = c.Saved.Width;
            Settings.Default.SingleWindowHeight = c.Saved.Height;
            // The form is never shown, so its constructor alone must apply the restored bounds.
            using (var form = new MainForm())
            {
                Assert.Equal(c.Expected, form.Bounds);
            }
        }
    }
}

/*
 * Writes or deletes the registry values SpotlightService reads, builds MainForm, pumps its message
 * loop, and reaches its labels, menu, mouse handlers and refresh timer. Controls are found by
 * position and private members by reflection, so changing MainForm's control order or its field
 * name breaks these helpers. Parallel test runs are off for the assembly because every test shares
 * one registry key, the Settings and the cursor.
 */
using System.Reflection;
using Microsoft.Win32;
using SpotlightDesktopWidget;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives MainForm through its public surface, with the registry data Windows Spotlight keeps.
/// </summary>
internal static class Widget
{
    /// <summary>
    /// This must match SpotlightService's key, because that is the key the widget reads.
    /// </summary>
    private const string CreativesKey = @"Software\Microsoft\Windows\CurrentVersion\DesktopSpotlight\Creatives";

    public static readonly (string Title, string Description, string Url) Harbour =
        ("Harbour lights", "Boats in the harbour.", "microsoft-edge:https://www.bing.com/search?q=harbour");
    public static readonly (string Title, string Description, string Url) Forest =
        ("Pine forest", "Snow on the pines.", "microsoft-edge:https://www.bing.com/search?q=forest");

    /// <summary>
    /// Values go into the JSON unescaped, so they must not contain quotes or backslashes. For
    /// example, SetSpotlight(1, Harbour, Forest) writes a two-item array, and index 1 selects
    /// Forest.
    /// </summary>
    public static void SetSpotlight(int imageIndex, params (string Title, string Description, string Url)[] pictures)
    {
        string json = "[" + string.Join(",", pictures.Select(p =>
            $"{{\"ad\":{{\"title\":\"{p.Title}\",\"description\":\"{p.Description}\",\"ctaUri\":\"{p.Url}\"}}}}")) + "]";
        // CreateSubKey also opens the key when it already exists. Flush writes the values before
        // the widget reads them.
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(CreativesKey))
        {
            key.SetValue("Creatives", json);
            key.SetValue("ImageIndex", imageIndex);
            key.Flush();
        }
    }

    /// <summary>
    /// With false, no exception is thrown when the key is already absent.
    /// </summary>
    public static void ClearSpotlight() => Registry.CurrentUser.DeleteSubKeyTree(CreativesKey, false);

    public static void WaitFor(Func<bool> done)
    {
        // The ten-second cap makes the final Assert report a timeout instead of hanging the run.
        DateTime until = DateTime.Now.AddSeconds(10);
        while (!done() && DateTime.Now < until)
        {
            // DoEvents runs the form's queued messages on this thread, which is how a background
            // load's result reaches the labels.
            Application.DoEvents();
            Thread.Sleep(10);
        }
        Assert.True(done());
    }

    public static void Pump()
    {
        // Twenty rounds of about 10 ms each, for checks where nothing observable marks completion.
        for (int i = 0; i < 20; i++)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    public static MainForm ShowLoaded()
    {
        var form = new MainForm();
        form.Show();
        // The first load starts when the form is shown. Waiting until the placeholder is replaced
        // means a title or "Error" is on screen.
        WaitFor(() => Title(form) != "Loading...");
        return form;
    }

    // MainForm adds the title, description, link and grip in that order.
    public static string Title(MainForm form) => form.Controls[0].Text;
    public static string Description(MainForm form) => form.Controls[1].Text;

    public static List<string> RecordTitles(MainForm form)
    {
        var titles = new List<string>();
        // Every text change after hooking is recorded, including the "Loading..." placeholder.
        form.Controls[0].TextChanged += (_, _) => titles.Add(Title(form));
        return titles;
    }

    /// <summary>
    /// Single throws unless exactly one item has that text.
    /// </summary>
    public static void Click(MainForm form, string item) =>
        form.ContextMenuStrip!.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == item).PerformClick();

    /// <summary>Calls a control's protected On… method, as a user's mouse would.</summary>
    public static void Raise(Control control, string method, EventArgs e) =>
        typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(control, new object[] { e });

    /// <summary>
    /// The click count is 1 and the coordinates are 0. The window tests place the real cursor
    /// before each call, so the handlers read the position from the cursor.
    /// </summary>
    public static void Mouse(Control control, string method, MouseButtons button) =>
        Raise(control, method, new MouseEventArgs(button, 1, 0, 0, 0));

    /// <summary>
    /// Reads the private field named refreshTimer, so the tests can tick it and check whether it is
    /// enabled.
    /// </summary>
    public static System.Windows.Forms.Timer RefreshTimer(MainForm form) =>
        (System.Windows.Forms.Timer)typeof(MainForm)
            .GetField("refreshTimer", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form);

    /// <summary>The five-minute auto refresh, raised at once.</summary>
    public static void TickRefreshTimer(MainForm form) =>
        typeof(System.Windows.Forms.Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(RefreshTimer(form), new object[] { EventArgs.Empty });
}

/*
 * Each test writes Spotlight's registry data through Widget, opens a MainForm, and checks what its
 * title and description labels show, how refreshes react, and what the menu items do. All tests
 * share the real current-user registry key and this thread's message loop, so they rely on Widget
 * switching off parallel runs. Each test sets or clears the key before it shows a form.
 */
using SpotlightDesktopWidget;
using Xunit;
using static Widget;

/// <summary>
/// Jobs 1 to 6: what the widget shows and its menu.
/// </summary>
public class SpotlightTests
{
    [Fact]
    public void StartShowsTheCurrentPictureInABorderlessBlackWindow()
    {
        SetSpotlight(1, Harbour, Forest);
        using MainForm form = ShowLoaded();

        // Image index 1 selects the second picture, Forest, so its title appears and Harbour's
        // does not.
        Assert.Equal("Pine forest", Title(form));
        Assert.Equal("Snow on the pines.", Description(form));
        Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
        Assert.Equal(Color.Black, form.BackColor);
        Assert.False(form.ShowInTaskbar);
    }

    [Fact]
    public void RefreshLoadsAgainEvenWhenTheSourceIsUnchanged()
    {
        SetSpotlight(0, Harbour);
        using MainForm form = ShowLoaded();

        // Same source URL, so only a forced load shows the new text.
        SetSpotlight(1, Harbour, (Forest.Title, Forest.Description, Harbour.Url));
        // The recorder is attached after the first load, so it sees only what this Refresh
        // produces: the "Loading..." placeholder, then the new title.
        List<string> titles = RecordTitles(form);
        Click(form, "Refresh");

        WaitFor(() => Title(form) == "Pine forest");
        Assert.Equal(new[] { "Loading...", "Pine forest" }, titles);
        Assert.Equal("Snow on the pines.", Description(form));
    }

    [Fact]
    public void AutoRefreshLoadsOnlyWhenTheSourceChangesIgnoringCase()
    {
        SetSpotlight(0, Harbour);
        using MainForm form = ShowLoaded();

        // The index is the same and the URL is only upper-cased. The timer compares sources
        // without case, so no load runs and the old title stays although the stored text changed.
        SetSpotlight(0, (Forest.Title, Forest.Description, Harbour.Url.ToUpperInvariant()));
        TickRefreshTimer(form);
        // Pump gives a load that had started anyway time to finish before the title is checked.
        Pump();
        Assert.Equal("Harbour lights", Title(form));

        SetSpotlight(1, Harbour, Forest);
        List<string> titles = RecordTitles(form);
        TickRefreshTimer(form);
        WaitFor(() => Title(form) == "Pine forest");
        // The timer's load sets no "Loading..." text, unlike Refresh, so only the new title is
        // recorded.
        Assert.Equal(new[] { "Pine forest" }, titles);
    }

    [Fact]
    public void BlankFieldsGetPlaceholdersAndMissingDataShowsTheError()
    {
        // An empty title and a whitespace-only description both count as blank.
        SetSpotlight(0, ("", " ", Harbour.Url));
        using MainForm form = ShowLoaded();
        Assert.Equal("(no title)", Title(form));
        Assert.Equal("(no description)", Description(form));

        ClearSpotlight();
        // The assertion follows the tick with no wait, so the timer path must show the error at
        // once; GetCurrentSpotlightUrl throws synchronously when the key is gone.
        TickRefreshTimer(form);
        Assert.Equal("Error", Title(form));
        Assert.Contains("Spotlight", Description(form));

        SetSpotlight(0, Harbour);
        // Refresh loads on a background task, so each of its results needs WaitFor, unlike the
        // timer tick above.
        Click(form, "Refresh");
        WaitFor(() => Title(form) == "Harbour lights");
        ClearSpotlight();
        Click(form, "Refresh");
        WaitFor(() => Title(form) == "Error");
        Assert.Contains("Spotlight", Description(form));
    }

    [Fact]
    public void LinkDoesNothingBeforeALoadAndGetsThePageWithoutTheEdgePrefix()
    {
        ClearSpotlight();
        using MainForm form = ShowLoaded();
        Assert.Equal("Error", Title(form));
        // With nothing loaded, clicking the link must not throw; the test only needs this call to
        // return.
        Raise(form.Controls.OfType<LinkLabel>().Single(), "OnClick", EventArgs.Empty);

        // The stored Harbour URL starts with "microsoft-edge:", and the result must come back
        // without it.
        SetSpotlight(0, Harbour);
        // Blocking on purpose: an await would wait for the widget's UI thread, which is this one.
        Assert.Equal("https://www.bing.com/search?q=harbour", SpotlightService.GetCurrentAsync().Result.Url);
    }

    [Fact]
    public void AboutOpensAModalDialogThatOkCloses()
    {
        SetSpotlight(0, Harbour);
        using MainForm form = ShowLoaded();
        bool wasModal = false;
        // Click blocks while the modal dialog runs its own message loop. This timer ticks inside
        // that loop, finds the dialog, and presses its accept button.
        var closer = new System.Windows.Forms.Timer { Interval = 100 };
        closer.Tick += (_, _) =>
        {
            AboutForm? about = Application.OpenForms.OfType<AboutForm>().FirstOrDefault();
            if (about == null)
                return;
            closer.Stop();
            // Modal is read before the click closes the dialog.
            wasModal = about.Modal;
            about.AcceptButton.PerformClick();
        };
        closer.Start();

        Click(form, "About");

        Assert.True(wasModal);
        Assert.Empty(Application.OpenForms.OfType<AboutForm>());
    }
}

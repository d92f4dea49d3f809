/*
 * Drives the form against the stub mailbox: each test gets a fresh form whose constructor sets a
 * start date and the extra folder, plants a file under the live folder and scans. The tests then
 * check scan counts, grouping, suggestions, sort targets and what staging writes.
 */
using Xunit;

namespace MELBETIX.Poc;

public sealed class MailboxTests
{
    /// <summary>
    /// A fresh directory under the temp path for each test, so staging writes never collide between
    /// tests.
    /// </summary>
    private readonly string root = Path.GetTempPath() + Guid.NewGuid();
    private readonly MainForm form = new();

    /// <summary>
    /// Points the stub at the sample mailbox, reached by walking up from the build output folder.
    /// </summary>
    static MailboxTests() => Environment.SetEnvironmentVariable("OUTLOOK_STUB_DIR", Path.Combine(AppContext.BaseDirectory, "../../../../stubs/mailbox"));

    public MailboxTests()
    {
        (form.definition.FromDate, form.definition.OtherFolder) = (new(2026, 6, 1), "Projects");
        // This planted file gives the staging preview an existing file under the live folder to
        // report as a duplicate.
        File.WriteAllText(Directory.CreateDirectory(root + "/live/old").FullName + "/2026-10-15 פרוטוקול YBR.msg", "");
        (form.liveFolder.Text, form.stagingRoot.Text) = (root + "/live", root + "/staging");
        form.Scan();
    }

    /// <summary>
    /// Works because Show is given lists built with ToList.
    /// </summary>
    private List<T> Rows<T>() => (List<T>)form.grid.DataSource;

    [Fact]
    public void MainWindowOffersTheCatalogProjects() => Assert.Equal(ProjectCatalog.Entries, form.projects.Items.Cast<ProjectCatalogEntry>());

    [Fact]
    public void ScanClassifiesAndGroupsTheSampleMailbox()
    {
        var definition = form.definition;
        definition.FreeText = "מאושר";
        definition.Participants.Add(new() { Email = "NOA@example.com" });
        definition.Participants.Add(new() { Name = "Avi", Enabled = false });
        var report = new MailScanner().Scan(definition);
        var inbox = report.FolderSummaries[0];
        // Totals cover all folders; the inbox summary shows four items, three in range, and one
        // stop at the start boundary.
        Assert.Equal((5, 1, 4, 3, 1, true), (report.Inspected, report.Skipped, inbox.Available, inbox.Inspected, inbox.OutsideDateRange, inbox.StoppedAtDateBoundary));
        Assert.Equal(["כמעט תואם · משתתף", "לבדיקה · פרויקט · משתתף · התאמה לעוד פרויקט", "מאושר · פרויקט · סוג מסמך · חיפוש חופשי", "מאושר · פרויקט · סוג מסמך"],
            MailScanner.Group(report.Results).Select(conversation => conversation.MatchChips));
        Assert.Equal(["Noa", "Yossi", "Dana", "תכנון"], report.ParticipantSuggestions.Concat(report.TermSuggestions).Select(suggestion => suggestion.Text));
        definition.OtherFolder = "Missing";
        Assert.False(new MailScanner().Scan(definition).IsComplete);
    }

    [Fact]
    public void SortPreviewLeavesAmbiguousConversationsOpen()
    {
        form.PreviewSort();
        // The newest conversation names another project, so it gets no target.
        Assert.Equal(["", "0420 יבר", "0420 יבר"], Rows<SortPreviewRow>().Select(row => row.TargetFolder));
    }

    [Fact]
    public void StagingPreviewMarksFilesUnderTheLiveFolder()
    {
        form.PreviewStaging();
        // One new path under a year folder in staging, and one duplicate reported by its existing
        // path.
        Assert.Equal([root + "/staging/2026/2026-11-03 סיכום ישיבה 0420 תכנון.msg", root + "/live/old/2026-10-15 פרוטוקול YBR.msg"],
            Rows<StagingPreviewRow>().Select(row => row.IsDuplicate ? row.ExistingPath : row.StagingPath));
    }

    [Fact]
    public void WritingSavesOnlyTheNewRowsToStaging()
    {
        form.PreviewStaging();
        form.WriteStaging();
        Assert.Equal([true, false], Rows<StagingPreviewRow>().Select(row => row.WasWritten));
        // Only the new row's file ends up anywhere under the staging root.
        Assert.Equal([Rows<StagingPreviewRow>()[0].StagingPath], Directory.GetFiles(root + "/staging", "*", SearchOption.AllDirectories));
    }
}

/*
 * Plans the copying of conversations into a staging folder split by year. It marks each
 * conversation as a duplicate when a file with the same generated name already exists anywhere
 * under the live folder. Build only reads the file system and leaves WasWritten false. StatusText
 * gives duplicate precedence over written.
 */
namespace MELBETIX.Poc;

internal sealed class StagingPreviewRow
{
    public required SearchConversation Conversation { get; init; }
    public required DateTime MeetingDate { get; init; }
    public required string Year { get; init; }
    public required string StagingPath { get; init; }
    public string ExistingPath { get; set; } = "";
    public bool IsDuplicate { get; set; }
    public bool WasWritten { get; set; }
    public string Subject => Conversation.Subject;
    public string DateText => MeetingDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
    public string StatusText => IsDuplicate ? "כבר בשרת · לא יועתק" : (WasWritten ? "נכתב ל-staging" : "חדש · יכתב ל-staging");
}

internal sealed class StagingPreviewReport
{
    public required string LiveFolder { get; init; }
    public required string StagingRoot { get; init; }
    public List<StagingPreviewRow> Rows { get; } = [];
    public int NewCount => Rows.Count(row => !row.IsDuplicate);
    public int DuplicateCount => Rows.Count(row => row.IsDuplicate);
}

internal static class StagingPreview
{
    /// <summary>
    /// Only conversations with at least one Confirmed message produce a row; the row date is the
    /// conversation's last message date without its time.
    /// </summary>
    public static StagingPreviewReport Build(IEnumerable<SearchConversation> conversations, string liveFolder, string stagingRoot)
    {
        var report = new StagingPreviewReport { LiveFolder = liveFolder, StagingRoot = stagingRoot };
        foreach (var conversation in conversations.Where(conversation => conversation.Messages.Any(IsConfirmed)))
        {
            var date = conversation.LastDate.Date;
            // Splitting on invalid file-name characters and joining with "_" replaces each one, so
            // a subject "A/B" ends in "A_B.msg".
            var name = string.Join("_", $"{date:yyyy-MM-dd} {conversation.Subject}.msg".Split(Path.GetInvalidFileNameChars()));
            // Searches every subdirectory of liveFolder for an exact name match, which throws if
            // liveFolder does not exist; an empty path means no match.
            var existingPath = Directory.GetFiles(liveFolder, name, SearchOption.AllDirectories).FirstOrDefault() ?? "";
            // The staging path is stagingRoot, then the year, then the same file name checked
            // above.
            report.Rows.Add(new() { Conversation = conversation, MeetingDate = date, Year = $"{date.Year}", StagingPath = Path.Combine(stagingRoot, $"{date.Year}", name), ExistingPath = existingPath, IsDuplicate = existingPath != "" });
        }
        return report;
    }

    public static bool IsConfirmed(SearchResult result) => result.Classification == Classification.Confirmed;
}

/*
 * Data model for a mail search. A fixed project catalog feeds the criteria in SearchDefinition,
 * and each scanned message becomes a SearchResult. Results are grouped into SearchConversation
 * objects, which SortPreviewRow wraps. ScanReport collects counts, suggestions, warnings and
 * per-folder summaries. Most text properties are computed on every read for display binding, and
 * conversation chips are derived from each result's Why string.
 */
using System.ComponentModel;

namespace MELBETIX.Poc;

/// <summary>
/// ToString gives the list text: other-project entries show their display name with a fixed suffix,
/// and the rest show key, display name and number.
/// </summary>
internal sealed class ProjectCatalogEntry
{
    public required string Key { get; init; }
    public required string Number { get; init; }
    public required string DisplayName { get; init; }
    public required IReadOnlyList<string> Aliases { get; init; }
    public bool IsOtherProject { get; init; }

    public override string ToString()
    {
        return IsOtherProject
            ? $"{DisplayName} · פרויקט אחר · לא נוסף אוטומטית"
            : $"{Key} · {DisplayName} ({Number})";
    }
}

internal static class ProjectCatalog
{
    /// <summary>
    /// Order matters: SearchDefinition reads Entries[0] for its default project and identifiers,
    /// and that first entry is the only one with a number and IsOtherProject false.
    /// </summary>
    public static IReadOnlyList<ProjectCatalogEntry> Entries { get; } =
    [
        new() { Key = "yber", Number = "0420", DisplayName = "יבר", Aliases = ["0420", "יבר", "YBR"] },
        new() { Key = "natbag", Number = "", DisplayName = "נתבג", Aliases = ["נתבג"], IsOtherProject = true },
        new() { Key = "gre", Number = "", DisplayName = "GRE", Aliases = ["GRE"], IsOtherProject = true },
        new() { Key = "standard", Number = "", DisplayName = "Standard", Aliases = ["Standard"], IsOtherProject = true },
        new() { Key = "בקרה", Number = "", DisplayName = "בקרה", Aliases = ["בקרה"], IsOtherProject = true },
        new() { Key = "מבנה", Number = "", DisplayName = "מבנה", Aliases = ["מבנה"], IsOtherProject = true }
    ];
}

internal sealed class SearchDefinition
{
    /// <summary>
    /// ProjectNumber, ProjectName and SelectedProjectKey read through this property, so they follow
    /// any later change of selection.
    /// </summary>
    public ProjectCatalogEntry SelectedProject { get; set; } = ProjectCatalog.Entries[0];
    public string ProjectNumber => SelectedProject.Number;
    public string ProjectName => SelectedProject.DisplayName;
    public string SelectedProjectKey => SelectedProject.Key;
    /// <summary>
    /// The spread copies the first entry's aliases into a new list, so editing Identifiers leaves
    /// the catalog unchanged, and changing SelectedProject does not refresh this list.
    /// </summary>
    public List<string> Identifiers { get; } = [.. ProjectCatalog.Entries[0].Aliases];
    public List<string> DocumentTerms { get; } = ["סיכום ישיבה", "סיכום פגישה", "סיכום הישיבה", "סיכום הפגישה", "פרוטוקול", "minutes"];
    public BindingList<Participant> Participants { get; } = [];
    /// <summary>
    /// Both bounds are taken from the local date when the object is built: six months back through
    /// today.
    /// </summary>
    public DateTime FromDate { get; set; } = DateTime.Today.AddMonths(-6);
    public DateTime ToDate { get; set; } = DateTime.Today;
    public bool ScanInbox { get; set; } = true;
    public bool ScanSent { get; set; } = true;
    public string OtherFolder { get; set; } = "";
    public string FreeText { get; set; } = "";

    /// <summary>
    /// Excludes only the entry whose Key equals the selected one; for example, with "yber" selected
    /// this yields the aliases of the other five entries, including "GRE" and "Standard".
    /// </summary>
    public IEnumerable<string> OtherProjectAliases =>
        ProjectCatalog.Entries
            .Where(project => project.Key != SelectedProject.Key)
            .SelectMany(project => project.Aliases);

    /// <summary>
    /// Each mode is null when inactive, and the nulls are filtered before joining. For example,
    /// non-blank identifiers with no usable participant and empty FreeText give only the project
    /// label with the selected key, and nothing active gives an empty string.
    /// </summary>
    public string ActiveModes => string.Join(", ", new[]
    {
        Identifiers.Any(term => !string.IsNullOrWhiteSpace(term)) ? $"פרויקט: {SelectedProject.Key}" : null,
        Participants.Any(IsUsableParticipant) ? "אנשים" : null,
        string.IsNullOrWhiteSpace(FreeText) ? null : "חיפוש חופשי"
    }.Where(mode => mode is not null));

    /// <summary>
    /// A participant counts only when enabled and when it has a non-blank name or email.
    /// </summary>
    private static bool IsUsableParticipant(Participant participant) =>
        participant.Enabled && (!string.IsNullOrWhiteSpace(participant.Name) || !string.IsNullOrWhiteSpace(participant.Email));
}

internal sealed class SearchResult
{
    public required MailMetadata Message { get; init; }
    public required Classification Classification { get; init; }
    public required string Why { get; init; }
    public bool MatchesOtherProject { get; init; }

    /// <summary>
    /// Any value other than Confirmed or Review falls through to the near-match text.
    /// </summary>
    public string ClassificationText => Classification switch
    {
        Classification.Confirmed => "מאושר",
        Classification.Review => "לבדיקה",
        _ => "כמעט תואם"
    };
    /// <summary>
    /// A fixed pattern with the invariant culture keeps the text independent of the machine's
    /// locale.
    /// </summary>
    public string DateText => Message.Date.ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
    public string SubjectText => Message.Subject;
    public string FromText => Message.From;
    /// <summary>
    /// An empty attachment list shows a placeholder; otherwise names are joined with " | ".
    /// </summary>
    public string AttachmentText => Message.AttachmentNames.Count == 0
        ? "(ללא קבצים)"
        : string.Join(" | ", Message.AttachmentNames);
    public string ToCcText => $"אל: {Message.To} | עותק: {Message.Cc}";
}

internal sealed class SearchConversation
{
    public required string Subject { get; init; }
    public required List<SearchResult> Messages { get; init; }

    /// <summary>
    /// Messages must be non-empty, since Max on an empty sequence of DateTime throws.
    /// </summary>
    public DateTime LastDate => Messages.Max(result => result.Message.Date);
    public string LastDateText => LastDate.ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
    public string FolderText => string.Join(" | ", Messages.Select(result => result.Message.Folder).Distinct(StringComparer.OrdinalIgnoreCase));
    /// <summary>
    /// Takes the sender name and address of each message, drops blanks, removes case-insensitive
    /// duplicates and keeps the first three.
    /// </summary>
    public string ParticipantsText => string.Join(" | ", Messages.SelectMany(result => new[] { result.Message.SenderName, result.Message.From }).Where(value => !string.IsNullOrWhiteSpace(value)).Distinct(StringComparer.OrdinalIgnoreCase).Take(3));
    /// <summary>
    /// For each message this emits its classification, a label per dimension, and a flag for
    /// other-project matches; blanks are then dropped and repeats removed with the default
    /// case-sensitive comparison.
    /// </summary>
    public string MatchChips => string.Join(" · ", Messages.SelectMany(result => new[]
    {
        result.ClassificationText,
        GetDimension("פרויקט", result.Why, "Project"),
        GetDimension("משתתף", result.Why, "Participant"),
        GetDimension("חיפוש חופשי", result.Why, "Free text"),
        GetDimension("סוג מסמך", result.Why, "Document type"),
        result.MatchesOtherProject ? "התאמה לעוד פרויקט" : null
    }).Where(value => !string.IsNullOrWhiteSpace(value)).Distinct());
    public string WhyMatched => string.Join(" | ", Messages.Select(result => result.Why).Distinct());
    public int MessageCount => Messages.Count;
    /// <summary>
    /// A label is suppressed only when Why contains "&lt;key&gt;: none", compared
    /// case-insensitively. For example, Why containing "Participant: none" hides the participant
    /// label, while a dimension not mentioned in Why still shows its label.
    /// </summary>
    private static string? GetDimension(string label, string why, string key) =>
        why.Contains(key + ": none", StringComparison.OrdinalIgnoreCase) ? null : label;
}

internal sealed class SortPreviewRow
{
    public required SearchConversation Conversation { get; init; }
    /// <summary>
    /// Settable, unlike the other members, so the target folder can change after the row is built.
    /// </summary>
    public required string TargetFolder { get; set; }
    public bool IsAmbiguous { get; init; }
    public string Subject => Conversation.Subject;
    public string DateText => Conversation.LastDateText;
    public string CurrentFolder => Conversation.FolderText;
    /// <summary>
    /// Ambiguous rows show a fixed notice instead of the conversation's match chips.
    /// </summary>
    public string Reason => IsAmbiguous ? "דורש הכרעה · אין יעד אוטומטי" : Conversation.MatchChips;
    public int MessageCount => Conversation.MessageCount;
    public string PlannedAction { get; set; } = "יועבר";
}

internal sealed class Suggestion
{
    public required string Text { get; init; }
    public required int Count { get; init; }
    public override string ToString() => $"{Text}    ({Count} הודעות)";
}

internal sealed class ScanReport
{
    public int Inspected { get; set; }
    public int Skipped { get; set; }
    public List<SearchResult> Results { get; } = [];
    public List<Suggestion> ParticipantSuggestions { get; } = [];
    public List<Suggestion> TermSuggestions { get; } = [];
    public List<FolderScanSummary> FolderSummaries { get; } = [];
    public List<string> Warnings { get; } = [];
    /// <summary>
    /// Starts true.
    /// </summary>
    public bool IsComplete { get; set; } = true;
}

internal sealed class FolderScanSummary
{
    public required string Folder { get; init; }
    public int Available { get; init; }
    public int Inspected { get; init; }
    public int Skipped { get; init; }
    public int OutsideDateRange { get; init; }
    public bool StoppedAtDateBoundary { get; init; }

    /// <summary>
    /// Adds the date-boundary note only when the scan stopped there.
    /// </summary>
    public override string ToString() => $"{Folder}: {Inspected}/{Available} נסרקו, {Skipped} דולגו, {OutsideDateRange} מחוץ לטווח התאריכים" +
        (StoppedAtDateBoundary ? "; הסריקה נעצרה בגבול התאריכים" : "");
}

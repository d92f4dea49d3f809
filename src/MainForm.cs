/*
 * Builds a right-to-left window whose top panel edits one shared search definition and whose grid
 * shows scanned conversations, a sort preview or a staging preview. Scan keeps its conversations
 * for both previews; PreviewStaging keeps its report, and WriteStaging saves only from that kept
 * report. Most edits pass through Change, which refreshes the identifier lists and the active-mode
 * summary.
 */
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MELBETIX.Poc;

internal sealed class MainForm : Form
{
    /// <summary>
    /// Bound to the panel controls and read by every scan, so a scan uses whatever the panel shows
    /// at that moment.
    /// </summary>
    internal readonly SearchDefinition definition = new();
    internal readonly ComboBox projects = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
    internal readonly TextBox liveFolder = new(), stagingRoot = new();
    internal readonly DataGridView grid = new() { Dock = DockStyle.Fill, AutoGenerateColumns = false };
    private readonly FlowLayoutPanel panel = new() { Dock = DockStyle.Top, Height = 450 };
    private readonly ListBox identifiers = new(), documentTerms = new(), people = new(), terms = new();
    private readonly Label summary = new() { AutoSize = true };
    private readonly MailScanner scanner = new();
    private List<SearchConversation> conversations = [];
    /// <summary>
    /// Null until a staging preview is built and again after each scan, which keeps WriteStaging
    /// from saving a preview of older results.
    /// </summary>
    private StagingPreviewReport? staging;

    public MainForm()
    {
        Text = "איתור סיכומי ישיבות"; Width = 1250; Height = 850; RightToLeft = RightToLeft.Yes;
        projects.Items.AddRange([.. ProjectCatalog.Entries]);
        // The handler is attached before the initial selection below, so that selection can also
        // run through Change and fill the lists.
        projects.SelectedIndexChanged += (_, _) => Change(() => definition.SelectedProject = (ProjectCatalogEntry)projects.SelectedItem);
        projects.SelectedItem = definition.SelectedProject;
        Add("פרויקט", projects);
        Add("מזהים", identifiers, Ask("הוסף", definition.Identifiers.Add));
        Add("סוגי מסמך", documentTerms, Ask("הוסף", definition.DocumentTerms.Add));
        ((DataGridView)Add("משתתפים", new DataGridView { DataSource = definition.Participants, AllowUserToAddRows = false, Width = 360 }, Ask("הוסף", AddParticipant)))
            .CellValueChanged += (_, _) => Change();
        Bind("מתאריך", new DateTimePicker { Width = 250 }, "Value", "FromDate");
        Bind("עד תאריך", new DateTimePicker { Width = 250 }, "Value", "ToDate");
        Bind("דואר נכנס", new CheckBox(), "Checked", "ScanInbox");
        Bind("פריטים שנשלחו", new CheckBox(), "Checked", "ScanSent");
        Bind("תיקייה נוספת", new TextBox(), "Text", "OtherFolder");
        // Free text also refreshes the active-mode summary while it is typed; the other bound
        // fields do not.
        Bind("חיפוש חופשי", new TextBox(), "Text", "FreeText").TextChanged += (_, _) => Change();
        Add("", Command("סרוק", Scan), summary);
        Add("הצעות משתתפים", people).DoubleClick += (_, _) => Choose(people, AddParticipant);
        Add("הצעות מזהים", terms).DoubleClick += (_, _) => Choose(terms, definition.Identifiers.Add);
        Add("תיקיית הפרויקט בשרת", liveFolder, Command("תצוגת מיון", PreviewSort));
        Add("תיקיית staging", stagingRoot, Command("תצוגת staging", PreviewStaging), Command("כתוב ל-staging", WriteStaging));
        Controls.Add(grid);
        Controls.Add(panel);
    }

    internal void Scan()
    {
        // An empty ActiveModes string stops the scan before the mailbox is read.
        if (definition.ActiveModes == "") { summary.Text = "אין מצב חיפוש פעיל"; return; }
        var report = scanner.Scan(definition);
        conversations = MailScanner.Group(report.Results);
        staging = null;
        Show(conversations, "Subject=נושא;LastDateText=תאריך;FolderText=תיקייה;ParticipantsText=משתתפים;MatchChips=התאמות;MessageCount=הודעות;WhyMatched=סיבה");
        // Folder summaries appear through their string form; the last line holds an
        // incomplete-scan note or is empty.
        summary.Text = string.Join("\n", new object[] { $"מצבים פעילים: {definition.ActiveModes}", $"נבדקו {report.Inspected}, דולגו {report.Skipped}" }
            .Concat(report.FolderSummaries).Concat(report.Warnings).Append(report.IsComplete ? "" : "הסריקה לא הושלמה"));
        people.DataSource = report.ParticipantSuggestions;
        terms.DataSource = report.TermSuggestions;
    }

    /// <summary>
    /// A conversation with any message naming another project gets no target and is flagged
    /// ambiguous; every other one targets a folder named from project number and name.
    /// </summary>
    internal void PreviewSort() => Show(conversations.Select(conversation => conversation.Messages.Any(result => result.MatchesOtherProject)
            ? new SortPreviewRow { Conversation = conversation, TargetFolder = "", IsAmbiguous = true }
            : new SortPreviewRow { Conversation = conversation, TargetFolder = $"{definition.ProjectNumber} {definition.ProjectName}" }).ToList(),
        "Subject=נושא;DateText=תאריך;CurrentFolder=תיקייה;TargetFolder=יעד;PlannedAction=פעולה;Reason=סיבה;MessageCount=הודעות");

    internal void PreviewStaging()
    {
        // The live folder must exist and the staging root must be non-blank; the built report is
        // kept for WriteStaging.
        if (!Directory.Exists(liveFolder.Text) || string.IsNullOrWhiteSpace(stagingRoot.Text)) summary.Text = "חסרה תיקיית הפרויקט או ה-staging";
        else ShowStaging(staging = StagingPreview.Build(conversations, liveFolder.Text, stagingRoot.Text));
    }

    internal void WriteStaging()
    {
        if (staging is null) return;
        // Rows already found under the live folder are skipped; every other row saves the last
        // message StagingPreview.IsConfirmed accepts as MSG, and Last throws if none is accepted.
        foreach (var row in staging.Rows.Where(row => !row.IsDuplicate))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(row.StagingPath));
            ((Outlook.MailItem)scanner.Mapi.GetItemFromID(row.Conversation.Messages.Last(StagingPreview.IsConfirmed).Message.EntryId)).SaveAs(row.StagingPath, Outlook.OlSaveAsType.olMSG);
            row.WasWritten = true;
        }
        ShowStaging(staging);
    }

    private void ShowStaging(StagingPreviewReport report)
    {
        Show(report.Rows.ToList(), "Subject=נושא;DateText=תאריך;StagingPath=נתיב ב-staging;ExistingPath=קיים בשרת;StatusText=מצב");
        summary.Text = $"חדשים: {report.NewCount}, כבר בשרת: {report.DuplicateCount}";
    }

    /// <summary>
    /// Columns are rebuilt from Property=Header pairs split on semicolons; because columns are not
    /// generated automatically, only the listed properties show.
    /// </summary>
    private void Show(object rows, string columns)
    {
        grid.Columns.Clear();
        foreach (var column in columns.Split(';').Select(column => column.Split('=')))
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = column[0], HeaderText = column[1] });
        grid.DataSource = rows;
        grid.AutoResizeColumns();
    }

    private void Change(Action? change = null)
    {
        // The edit runs first so the refresh reflects it, and each refresh binds a new list copy.
        change?.Invoke();
        identifiers.DataSource = definition.Identifiers.ToList();
        documentTerms.DataSource = definition.DocumentTerms.ToList();
        summary.Text = $"מצבים פעילים: {definition.ActiveModes}";
    }

    private void Choose(ListBox list, Action<string> add) => Change(() =>
    {
        if (list.SelectedItem is Suggestion suggestion) add(suggestion.Text);
    });

    private void AddParticipant(string name) => definition.Participants.Add(new() { Name = name });

    /// <summary>
    /// A cancelled or blank entry adds nothing, but Change still refreshes the lists.
    /// </summary>
    private Button Ask(string title, Action<string> add) => Command(title, () => Change(() =>
    {
        using var dialog = new InputDialog(title);
        if (dialog.ShowDialog(this) == DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.Value)) add(dialog.Value.Trim());
    }));

    private static Button Command(string text, Action click)
    {
        var button = new Button { Text = text, AutoSize = true };
        button.Click += (_, _) => click();
        return button;
    }

    private Control Bind(string label, Control control, string property, string member)
    {
        // OnPropertyChanged pushes each change into the definition at once instead of when the
        // control loses focus.
        control.DataBindings.Add(property, definition, member, false, DataSourceUpdateMode.OnPropertyChanged);
        return Add(label, control);
    }

    /// <summary>
    /// Adds one labelled row to the top panel and returns the first control so callers can cast it
    /// or attach handlers.
    /// </summary>
    private Control Add(string label, params Control[] controls)
    {
        var group = new FlowLayoutPanel { AutoSize = true, Controls = { new Label { Text = label, AutoSize = true } } };
        group.Controls.AddRange(controls);
        panel.Controls.Add(group);
        return controls[0];
    }
}

/*
 * Searches the inbox, sent mail and one optionally named folder for mail received within a date
 * range, and keeps each message that matches identifiers, participants or free text from the
 * search definition. Scan reads each folder newest first and passes each in-range mail's metadata
 * and body to Match, which classifies the message or drops it. Suggestions come from the kept
 * results, and Group merges results into conversations by topic.
 */
using System.Text.RegularExpressions;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MELBETIX.Poc;

internal sealed class MailScanner
{
    /// <summary>
    /// Shared by folder lookup, grouping and suggestion counting so that case never splits one
    /// value into two.
    /// </summary>
    private static readonly StringComparer IgnoreCase = StringComparer.OrdinalIgnoreCase;
    public Outlook.NameSpace Mapi { get; } = new Outlook.Application().GetNamespace("MAPI");

    public ScanReport Scan(SearchDefinition definition)
    {
        var report = new ScanReport();
        var otherName = definition.OtherFolder.Trim();
        // The extra folder is sought only one level under each store root, and the first
        // case-insensitive name match wins.
        var other = Mapi.Folders.Cast<Outlook.MAPIFolder>().SelectMany(store => store.Folders.Cast<Outlook.MAPIFolder>()).FirstOrDefault(folder => IgnoreCase.Equals(folder.Name, otherName));
        // A blank name means no extra folder; an unknown name marks the scan incomplete, but the
        // chosen default folders are still scanned.
        if (other is null && otherName != "") { report.Warnings.Add($"לא נמצאה התיקייה {otherName}"); report.IsComplete = false; }
        var inbox = definition.ScanInbox ? Mapi.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox) : null;
        foreach (var folder in new[] { inbox, definition.ScanSent ? Mapi.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderSentMail) : null, other }.OfType<Outlook.MAPIFolder>())
        {
            var items = folder.Items;
            items.Sort("[ReceivedTime]", true);
            var mails = items.OfType<Outlook.MailItem>().ToList();
            // Items are sorted newest first, so mails after the end date form a leading run; with
            // ToDate the 10th, anything from midnight of the 11th is counted here.
            var later = mails.TakeWhile(mail => mail.ReceivedTime >= definition.ToDate.Date.AddDays(1)).Count();
            var inRange = mails.Skip(later).TakeWhile(mail => mail.ReceivedTime >= definition.FromDate.Date).ToList();
            var stopped = mails.Count > later + inRange.Count;
            report.Results.AddRange(inRange.Select(mail => Match(definition, new()
            {
                EntryId = mail.EntryID, Folder = folder.Name, Date = mail.ReceivedTime, Subject = mail.Subject, ConversationTopic = mail.ConversationTopic,
                From = mail.SenderEmailAddress, SenderName = mail.SenderName, To = mail.To, Cc = mail.CC,
                AttachmentNames = [.. mail.Attachments.Cast<Outlook.Attachment>().Select(attachment => attachment.FileName)]
            }, mail.Body)).OfType<SearchResult>());
            report.Inspected += inRange.Count; report.Skipped += items.Count - mails.Count;
            // Only the one mail that ended the range is added, so two later mails plus a stop give
            // 3, however many older mails follow.
            report.FolderSummaries.Add(new()
            {
                Folder = folder.Name, Available = items.Count, Inspected = inRange.Count, Skipped = items.Count - mails.Count,
                OutsideDateRange = later + (stopped ? 1 : 0), StoppedAtDateBoundary = stopped
            });
        }
        // Names equal, ignoring case, to a participant's trimmed name are not suggested.
        report.ParticipantSuggestions.AddRange(Suggest(report, message => $"{message.SenderName};{message.To};{message.Cc}".Split(';'),
            name => definition.Participants.Select(participant => participant.Name?.Trim()).Contains(name, IgnoreCase)));
        // A topic word is treated as known when any identifier or document term contains it.
        report.TermSuggestions.AddRange(Suggest(report, message => Regex.Split(message.ConversationTopic, @"\P{L}+").Where(word => word.Length >= 3),
            word => definition.Identifiers.Concat(definition.DocumentTerms).Any(term => Contains(term, word))));
        return report;
    }

    /// <summary>
    /// Messages within a topic run oldest first; conversations are listed by LastDate, latest
    /// first.
    /// </summary>
    public static List<SearchConversation> Group(IEnumerable<SearchResult> results) =>
        [.. results.GroupBy(result => result.Message.ConversationTopic, IgnoreCase)
            .Select(group => new SearchConversation { Subject = group.Key, Messages = [.. group.OrderBy(result => result.Message.Date)] })
            .OrderByDescending(conversation => conversation.LastDate)];

    private static SearchResult? Match(SearchDefinition definition, MailMetadata message, string body)
    {
        string[] content = [message.Subject, body, .. message.AttachmentNames];
        var project = First(definition.Identifiers, content);
        var participant = First(definition.Participants.Where(candidate => candidate.Enabled).SelectMany(candidate => new[] { candidate.Name, candidate.Email }),
            message.SenderName, message.From, message.To, message.Cc);
        var freeText = First([definition.FreeText], message.Subject, body);
        var documentType = First(definition.DocumentTerms, [message.Subject, .. message.AttachmentNames]);
        // Null unless a project, participant or free text matched; the classification counts how
        // many of project and document type are missing, e.g. a project with no document type
        // gives Review.
        return project is null && participant is null && freeText is null ? null : new()
        {
            Message = message,
            Classification = (Classification)new[] { project, documentType }.Count(value => value is null),
            Why = $"Project: {project ?? "none"}; Participant: {participant ?? "none"}; Free text: {freeText ?? "none"}; Document type: {documentType ?? "none"}",
            MatchesOtherProject = First(definition.OtherProjectAliases, content) is not null
        };
    }

    /// <summary>
    /// Each value counts once per result, so a count is the number of results carrying it; only
    /// values in two or more results are kept, the ten most frequent.
    /// </summary>
    private static IEnumerable<Suggestion> Suggest(ScanReport report, Func<MailMetadata, IEnumerable<string>> values, Func<string, bool> known) =>
        report.Results.SelectMany(result => values(result.Message).Select(value => value.Trim()).Where(value => value != "" && !known(value)).Distinct(IgnoreCase))
            .GroupBy(value => value, IgnoreCase).Where(group => group.Count() >= 2)
            .OrderByDescending(group => group.Count()).Take(10).Select(group => new Suggestion { Text = group.Key, Count = group.Count() });

    /// <summary>
    /// Terms are tried in order with blanks skipped, and the first term found in any of the texts
    /// is returned.
    /// </summary>
    private static string? First(IEnumerable<string?> terms, params string[] texts) =>
        terms.FirstOrDefault(term => !string.IsNullOrWhiteSpace(term) && texts.Any(text => Contains(text, term!)));

    private static bool Contains(string? text, string term) => text?.IndexOf(term.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
}

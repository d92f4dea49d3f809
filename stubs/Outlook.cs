// Stand-in for the part of Outlook's object model that the program calls: the folders under OUTLOOK_STUB_DIR, *.eml files as mail.
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook;

/// <summary>
/// Serves a directory tree as a mailbox; .eml files become mail items, other files plain strings.
/// </summary>
public enum OlDefaultFolders { olFolderSentMail, olFolderInbox }
public enum OlSaveAsType { olMSG }
public class Attachment(string fileName) { public string FileName => fileName; }
public class Application { public NameSpace GetNamespace(string type) => new(Environment.GetEnvironmentVariable("OUTLOOK_STUB_DIR")!); }

public class NameSpace(string root)
{
    public List<MAPIFolder> Folders => [new(root)];
    public MAPIFolder GetDefaultFolder(OlDefaultFolders folder) => new(Path.Combine(root, folder == OlDefaultFolders.olFolderInbox ? "Inbox" : "Sent Items"));
    public object GetItemFromID(string entryId) => new MailItem(entryId);
}

public class MAPIFolder(string path)
{
    public string Name => Path.GetFileName(path);
    public IEnumerable<MAPIFolder> Folders => Directory.GetDirectories(path).Select(folder => new MAPIFolder(folder));
    public Items Items => [.. Directory.GetFiles(path).Select(file => file.EndsWith(".eml") ? new MailItem(file) : (object)file)];
}

public class Items : List<object>
{
    /// <summary>
    /// The property argument is ignored: Outlook sorts by it, while this stub always sorts by
    /// ReceivedTime.
    /// </summary>
    public void Sort(string property, bool descending) =>
        Sort((first, second) => Nullable.Compare((first as MailItem)?.ReceivedTime, (second as MailItem)?.ReceivedTime) * (descending ? -1 : 1));
}

public class MailItem(string path)
{
    private readonly string[] lines = File.ReadAllLines(path);
    private string Header(string name) => lines.TakeWhile(line => line != "").FirstOrDefault(line => line.StartsWith(name + ":"))?.Substring(name.Length + 1).Trim() ?? "";
    private string[] Sender => Header("From").Split('<', '>');
    public string EntryID => path;
    public string Body => string.Join("\n", lines.SkipWhile(line => line != "").Skip(1));
    public string Subject => Header("Subject");
    public string To => Header("To");
    public string CC => Header("Cc");
    public string SenderName => Sender[0].Trim();
    public string SenderEmailAddress => Sender.Length > 1 ? Sender[1] : Sender[0];
    public DateTime ReceivedTime => DateTime.Parse(Header("Date"));
    public string ConversationTopic => Regex.Replace(Subject, @"^((RE|FWD?|השב|העבר):\s*)+", "", RegexOptions.IgnoreCase);
    public List<Attachment> Attachments => [.. Header("Attachments").Split(';').Where(name => name.Trim() != "").Select(name => new Attachment(name.Trim()))];
    public void SaveAs(string target, OlSaveAsType type) => File.Copy(path, target, true);
}

/*
 * Holds startup settings and the plain data types for participants, match classes and the
 * per-message metadata the scanner extracts.
 */
namespace MELBETIX.Poc;

internal static class ApplicationConfiguration
{
    public static void Initialize() { Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false); }
}

internal sealed class Participant
{
    public string Name { get; set; } = "";
    public string Email { get; set; } = "";
    /// <summary>
    /// New participants take part in matching unless disabled.
    /// </summary>
    public bool Enabled { get; set; } = true;
}

// Ordered by how many of project and document type are missing.
internal enum Classification { Confirmed, Review, NearMatch }

internal sealed class MailMetadata
{
    /// <summary>
    /// Every field must be set when a message is built, though any string may be empty.
    /// </summary>
    public required string EntryId { get; init; }
    public required string Folder { get; init; }
    public required DateTime Date { get; init; }
    public required string Subject { get; init; }
    public required string ConversationTopic { get; init; }
    public required string From { get; init; }
    public required string SenderName { get; init; }
    public required string To { get; init; }
    public required string Cc { get; init; }
    public required IReadOnlyList<string> AttachmentNames { get; init; }
}

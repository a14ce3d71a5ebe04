/*
 * Holds one feed_version row: the version values of an imported feed, with SchemaVariant and
 * Profile as string and int where VdvFeedVersion keeps enums, plus a key and an IsCurrent flag.
 */
namespace Prireto.Integration.VDV.DataAccess.Domain;

/// <summary>
/// A row of the <c>feed_version</c> table.
/// </summary>
public class FeedVersionDto
{
    public int FeedVersionPk { get; set; }
    public int BaseVersion { get; set; }
    public DateOnly? ValidFrom { get; set; }
    public string SchemaVariant { get; set; } = "";
    public int Profile { get; set; }
    public string SourceName { get; set; } = "";
    public string? SourceTag { get; set; }
    public string? PublisherName { get; set; }
    public string? ExporterVersion { get; set; }
    public DateTime ImportedAt { get; set; }
    public bool IsCurrent { get; set; }
}

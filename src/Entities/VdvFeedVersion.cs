/*
 * Holds the version values of a feed, with schema variant and profile as enums.
 */
namespace Prireto.Integration.VDV.Entities;

public enum VdvSchemaVariant
{
    /// <summary>
    /// Standard is the only member and has value 0, so an unset SchemaVariant or Profile reads as
    /// Standard.
    /// </summary>
    Standard
}

public enum VdvProfile
{
    Standard
}

/// <summary>
/// The version values of an imported feed.
/// </summary>
public class VdvFeedVersion
{
    public int BaseVersion { get; set; }
    public DateOnly? ValidFrom { get; set; }
    public VdvSchemaVariant SchemaVariant { get; set; }
    public VdvProfile Profile { get; set; }
    public string SourceName { get; set; } = "";
    public string? SourceTag { get; set; }
    public string? PublisherName { get; set; }
    public string? ExporterVersion { get; set; }
    public DateTime ImportedAt { get; set; }
}

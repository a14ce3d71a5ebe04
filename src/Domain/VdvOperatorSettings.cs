namespace Prireto.Integration.VDV.Domain;

/// <summary>
/// The operator the feed is imported for, and the defaults its lines and operators take.
/// </summary>
public class VdvOperatorSettings
{
    public string OperatorId { get; set; } = "";
    public string OperatorName { get; set; } = "";
    public string? OperatorUrl { get; set; }
    /// <summary>The time zone name, such as "Europe/Berlin"; stored as text.</summary>
    public string? TimeZoneInfo { get; set; }
    public int DefaultRouteType { get; set; }
}

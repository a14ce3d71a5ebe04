namespace Prireto.Integration.VDV.DataAccess.Domain;

/// <summary>
/// A row of the <c>destination</c> table.
/// </summary>
public class DestinationDto
{
    public long DestinationNo { get; set; }
    public string? Text { get; set; }
    public string? SideText { get; set; }
}

namespace Prireto.Integration.VDV.DataAccess.Domain;

/// <summary>
/// A row of the <c>line</c> table.
/// </summary>
public class LineDto
{
    public string Id { get; set; } = "";
    public string ShortName { get; set; } = "";
    public string? LongName { get; set; }
    public int RouteType { get; set; }
    public string? OperatorId { get; set; }
    public string? GlobalId { get; set; }
}

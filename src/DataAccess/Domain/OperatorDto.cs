namespace Prireto.Integration.VDV.DataAccess.Domain;

/// <summary>
/// A row of the <c>operator</c> table.
/// </summary>
public class OperatorDto
{
    public string Id { get; set; } = "";
    public int? OperatorNo { get; set; }
    public string? Name { get; set; }
    public string? Url { get; set; }
    public string? Timezone { get; set; }
}

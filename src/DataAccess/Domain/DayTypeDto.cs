namespace Prireto.Integration.VDV.DataAccess.Domain;

/// <summary>
/// A row of the <c>day_type</c> table.
/// </summary>
public class DayTypeDto
{
    public int DayTypeNo { get; set; }
    public string? Name { get; set; }
}

namespace Prireto.Integration.VDV.DataAccess.Domain;

/// <summary>
/// A row of the <c>calendar_day</c> table.
/// </summary>
public class CalendarDayDto
{
    public DateOnly OperatingDay { get; set; }
    public int DayTypeNo { get; set; }
    public string? Name { get; set; }
}

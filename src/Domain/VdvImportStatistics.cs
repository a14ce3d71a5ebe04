namespace Prireto.Integration.VDV.Domain;

/// <summary>
/// Rows copied into each table by one import; a record, so it prints its counts in a log line.
/// </summary>
public record VdvImportStatistics
{
    public long Operators { get; set; }
    public long Points { get; set; }
    public long Lines { get; set; }
    public long LineVariants { get; set; }
    public long LineVariantPoints { get; set; }
    public long ShapePoints { get; set; }
    public long DayTypes { get; set; }
    public long CalendarDays { get; set; }
    public long Destinations { get; set; }
    public long Transfers { get; set; }
    public long Journeys { get; set; }
    public long JourneyStopTimes { get; set; }
}

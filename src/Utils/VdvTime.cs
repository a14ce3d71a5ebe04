namespace Prireto.Integration.VDV.Utils;

public static class VdvTime
{
    /// <summary>
    /// Seconds of the operating day as "HH:MM:SS"; hours pass 24 after midnight, so 90000 gives
    /// "25:00:00".
    /// </summary>
    public static string ToServiceTime(int seconds)
        => $"{seconds / 3600:00}:{seconds / 60 % 60:00}:{seconds % 60:00}";
}

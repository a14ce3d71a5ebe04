namespace Prireto.Integration.VDV.DataAccess.Domain;

/// <summary>
/// A row of the <c>transfer</c> table.
/// </summary>
public class TransferDto
{
    public long TransferNo { get; set; }
    public string? Name { get; set; }
    public string FromPointId { get; set; } = "";
    public string ToPointId { get; set; } = "";
    public int? MinimumTransferSeconds { get; set; }
    public int? MaximumTransferSeconds { get; set; }
}

using Prireto.Integration.VDV.Domain;

namespace Prireto.Integration.VDV.Interfaces;

/// <summary>
/// Gives the operator settings of the import; handed in by the caller.
/// </summary>
public interface IVdvOperatorSettingsProvider
{
    VdvOperatorSettings Get();
}

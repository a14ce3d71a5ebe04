using Prireto.Common.DataAccess.Interfaces;
using Prireto.Integration.VDV.DataAccess.PostgreSQL.AppCode;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Interfaces;

/// <summary>
/// Creates the read contexts and the system context for schema work.
/// </summary>
public interface IVdvDataReadContextFactory
{
    VdvDataReadContext Create(string callerMemberName = "");
    ISystemDataContext CreateSystemDataContext(string callerMemberName = "");
}

/// <summary>
/// Creates the write contexts and the system context for schema work.
/// </summary>
public interface IVdvDataWriteContextFactory
{
    VdvDataWriteContext Create(string callerMemberName = "");
    ISystemDataContext CreateSystemDataContext(string callerMemberName = "");
}

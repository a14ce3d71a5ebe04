/*
 * Builds write contexts and system contexts for the VDV schema. Each context receives the
 * registry, connection string, data source and logger factory held by the shared factory base,
 * together with the caller's member name.
 */
using Prireto.Common.DataAccess.Base;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Integration.VDV.DataAccess.PostgreSQL.AppCode;
using Prireto.Integration.VDV.DataAccess.PostgreSQL.Interfaces;
using Microsoft.Extensions.Logging;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Services;

/// <inheritdoc cref="IVdvDataWriteContextFactory" />
public class VdvDataWriteContextFactory : DataContextFactoryBase<VdvDataWriteContext>, IVdvDataWriteContextFactory
{
	public VdvDataWriteContextFactory(IConnectionStringProvider connectionStringProvider,
		IDataContextRegistry dataContextRegistry,
		ILoggerFactory loggerFactory)
		: base(connectionStringProvider, dataContextRegistry, loggerFactory)
	{
	}

	public override VdvDataWriteContext Create(string callerMemberName = "")
	{
		return new VdvDataWriteContext(DataContextRegistry, ConnectionString, DataSource, LoggerFactory, callerMemberName);
	}

	/// <inheritdoc />
	public override ISystemDataContext CreateSystemDataContext(string callerMemberName = "")
	{
		// Produces the same SystemDataContext type as the read factory, but from this factory's
		// own connection settings.
		return new SystemDataContext(DataContextRegistry, ConnectionString, DataSource, LoggerFactory, callerMemberName);
	}

	public override string GetSchemaName()
	{
		// Uses the same schema literal as the read factory and the management service.
		return "vdv";
	}
}

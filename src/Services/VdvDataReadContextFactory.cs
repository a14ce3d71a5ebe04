/*
 * Builds read contexts and system contexts for the VDV schema. Each context receives the registry,
 * connection string, data source and logger factory held by the shared factory base, together with
 * the caller's member name.
 */
using Prireto.Common.DataAccess.Base;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Integration.VDV.DataAccess.PostgreSQL.AppCode;
using Prireto.Integration.VDV.DataAccess.PostgreSQL.Interfaces;
using Microsoft.Extensions.Logging;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Services;

/// <inheritdoc cref="IVdvDataReadContextFactory" />
public class VdvDataReadContextFactory : DataContextFactoryBase<VdvDataReadContext>, IVdvDataReadContextFactory
{
	public VdvDataReadContextFactory(IConnectionStringProvider connectionStringProvider,
		IDataContextRegistry dataContextRegistry,
		ILoggerFactory loggerFactory)
		: base(connectionStringProvider, dataContextRegistry, loggerFactory)
	{
	}

	public override VdvDataReadContext Create(string callerMemberName = "")
	{
		return new VdvDataReadContext(DataContextRegistry, ConnectionString, DataSource, LoggerFactory, callerMemberName);
	}

	/// <inheritdoc />
	public override ISystemDataContext CreateSystemDataContext(string callerMemberName = "")
	{
		// System contexts use the same connection settings as read contexts, so schema maintenance
		// started through this factory runs on the read connection.
		return new SystemDataContext(DataContextRegistry, ConnectionString, DataSource, LoggerFactory, callerMemberName);
	}

	/// <summary>
	/// Uses the same literal as SchemaName in VdvDataManagementServices; keep the two in step.
	/// </summary>
	public override string GetSchemaName()
	{
		return "vdv";
	}
}

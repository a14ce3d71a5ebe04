/*
 * Manages the database structures of the VDV schema by opening system data contexts from the read
 * context factory. Creating structures first ensures the schema exists and then runs the scripts
 * gathered from this assembly. Removing structures or data hands the schema name to the matching
 * system context operation. Each call opens its own system context and disposes it before
 * returning.
 */
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.Utils;
using Prireto.Integration.VDV.DataAccess.Interfaces;
using Prireto.Integration.VDV.DataAccess.PostgreSQL.AppCode;
using Prireto.Integration.VDV.DataAccess.PostgreSQL.Interfaces;
using Microsoft.Extensions.Logging;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Services;

/// <summary>
/// Implementation of data management services for VDV.
/// </summary>
public class VdvDataManagementServices : IVdvDataManagementServices
{
	private readonly IVdvDataReadContextFactory _dataReadContextFactory;

	private readonly ILogger<VdvDataManagementServices> _logger;

	public VdvDataManagementServices(IVdvDataReadContextFactory dataReadContextFactory,
		ILoggerFactory loggerFactory)
	{
		_dataReadContextFactory = dataReadContextFactory;
		_logger = loggerFactory.CreateLogger<VdvDataManagementServices>();
	}

	/// <inheritdoc />
	public string SchemaName => "vdv";

	/// <inheritdoc />
	public void CreateAllStructures()
	{
		_logger.LogInformation("VdvDataManagementServices.CreateAllStructures - Schema = [{schemaName}] - Begin", SchemaName);

		// The scripts come from the assembly of the runtime type returned by GetType(), so a
		// subclass declared elsewhere would supply its own assembly's scripts.
		DatabaseScriptBuilder databaseScriptBuilder = new(GetType().Assembly);

		var databaseScriptFiles = databaseScriptBuilder.Build();

		using (ISystemDataContext systemDataContext = _dataReadContextFactory.CreateSystemDataContext(nameof(CreateAllStructures)))
		{
			// The schema is ensured before any script runs, so the scripts find it already in
			// place.
			systemDataContext.EnsureSchemaExists(SchemaName);
			systemDataContext.RunDatabaseScripts(databaseScriptFiles);

			// This line is reached only when both steps complete; an exception skips it and still
			// disposes the context.
			_logger.LogInformation("VdvDataManagementServices.CreateAllStructures - Schema = [{schemaName}] - Finished", SchemaName);
		}
	}

	/// <inheritdoc />
	public void RemoveAllStructures()
	{
		using ISystemDataContext systemDataContext = _dataReadContextFactory.CreateSystemDataContext(nameof(RemoveAllStructures));
		systemDataContext.RemoveAllStructures(SchemaName);
	}

	/// <inheritdoc />
	public void RemoveAllData()
	{
		using ISystemDataContext systemDataContext = _dataReadContextFactory.CreateSystemDataContext(nameof(RemoveAllData));
		systemDataContext.RemoveAllData(SchemaName);
	}
}

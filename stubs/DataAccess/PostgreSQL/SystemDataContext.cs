// Stand-in for the common library's schema context.
using Microsoft.Extensions.Logging;
using Npgsql;
using Prireto.Common.DataAccess.Interfaces;

namespace Prireto.Common.DataAccess.PostgreSQL;

public class SystemDataContext : ISystemDataContext
{
    private readonly NpgsqlDataSource _dataSource;
    private readonly ILogger<SystemDataContext> _logger;

    public SystemDataContext(IDataContextRegistry dbContextRegistry,
        string connectionString,
        NpgsqlDataSource dataSource,
        ILoggerFactory loggerFactory,
        string context = "")
    {
        _dataSource = dataSource;
        _logger = loggerFactory.CreateLogger<SystemDataContext>();
    }

    public void EnsureSchemaExists(string schemaName)
        => Execute($"CREATE SCHEMA IF NOT EXISTS {Quote(schemaName)}");

    public void RunDatabaseScripts(IEnumerable<string> scripts)
    {
        foreach (var script in scripts)
            Execute(script);
    }

    public void RemoveAllStructures(string schemaName)
        => Execute($"DROP SCHEMA IF EXISTS {Quote(schemaName)} CASCADE");

    public void RemoveAllData(string schemaName)
    {
        using var connection = _dataSource.OpenConnection();
        var tables = new List<string>();
        using (var command = new NpgsqlCommand("SELECT tablename FROM pg_tables WHERE schemaname = @schema", connection))
        {
            command.Parameters.AddWithValue("schema", schemaName);
            using var reader = command.ExecuteReader();
            while (reader.Read())
                tables.Add($"{Quote(schemaName)}.{Quote(reader.GetString(0))}");
        }

        if (tables.Count > 0)
        {
            using var truncate = new NpgsqlCommand($"TRUNCATE TABLE {string.Join(", ", tables)}", connection);
            truncate.ExecuteNonQuery();
        }
    }

    public void Dispose()
    {
    }

    private void Execute(string sql)
    {
        _logger.LogDebug("Executing [{sql}]", sql);
        using var command = _dataSource.CreateCommand(sql);
        command.ExecuteNonQuery();
    }

    private static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";
}

// Stand-in for the common library's PostgreSQL context: Npgsql on the factory's data source,
// columns named in snake_case.
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;
using Prireto.Common.DataAccess.Interfaces;

namespace Prireto.Common.DataAccess.PostgreSQL;

public abstract class PostgreSQLDbContext : DbContext
{
    private readonly NpgsqlDataSource _dataSource;
    private readonly ILoggerFactory _loggerFactory;

    protected PostgreSQLDbContext(IDataContextRegistry dbContextRegistry,
        string connectionString,
        NpgsqlDataSource dataSource,
        ILoggerFactory loggerFactory,
        string context = "")
    {
        _dataSource = dataSource;
        _loggerFactory = loggerFactory;
    }

    public string SchemaName { get; private set; } = "public";

    protected void SetSchemaName(string schemaName) => SchemaName = schemaName;

    /// <summary>A new open connection from the data source; the caller disposes it.</summary>
    public async Task<NpgsqlConnection> GetOpenNpgsqlConnectionAsync()
        => await _dataSource.OpenConnectionAsync();

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.UseNpgsql(_dataSource)
            .UseSnakeCaseNamingConvention()
            .UseLoggerFactory(_loggerFactory);
    }
}

// Stand-in for the common library's bulk insert: a binary COPY of the rows into the table, the
// columns named in snake_case after T's public properties.
using System.Reflection;
using System.Text.RegularExpressions;
using Npgsql;

namespace Prireto.Common.DataAccess.PostgreSQL;

public class BulkInsertBuilder<T>
{
    private static readonly PropertyInfo[] Properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

    private readonly NpgsqlConnection _connection;
    private string _schema = "public";
    private string _table = typeof(T).Name;

    public BulkInsertBuilder(NpgsqlConnection connection)
    {
        _connection = connection;
    }

    public BulkInsertBuilder<T> Schema(string schema)
    {
        _schema = schema;
        return this;
    }

    public BulkInsertBuilder<T> Table(string table)
    {
        _table = table;
        return this;
    }

    /// <summary>Copies straight into the table; the only mode this stand-in has.</summary>
    public BulkInsertBuilder<T> DirectCopy() => this;

    public async Task<ulong> ExecuteAsync(IAsyncEnumerable<T> rows, CancellationToken cancellationToken = default)
    {
        var columns = string.Join(", ", Properties.Select(property => ToSnakeCase(property.Name)));
        await using var importer = await _connection.BeginBinaryImportAsync(
            $"COPY {_schema}.{_table} ({columns}) FROM STDIN (FORMAT BINARY)", cancellationToken);

        await foreach (var row in rows.WithCancellation(cancellationToken))
        {
            await importer.StartRowAsync(cancellationToken);
            foreach (var property in Properties)
                await importer.WriteAsync(property.GetValue(row), cancellationToken);
        }

        return await importer.CompleteAsync(cancellationToken);
    }

    private static string ToSnakeCase(string name)
        => Regex.Replace(name, "(?<=[a-z0-9])([A-Z])", "_$1").ToLowerInvariant();
}

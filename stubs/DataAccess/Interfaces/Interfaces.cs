// Stand-in for the common library's data-access interfaces.
namespace Prireto.Common.DataAccess.Interfaces;

/// <summary>Registry of data contexts; handed in by the caller and only passed on.</summary>
public interface IDataContextRegistry
{
}

/// <summary>Gives a context factory its connection string.</summary>
public interface IConnectionStringProvider
{
    string GetConnectionString();
}

/// <summary>Schema work on the database: create, script, drop, empty.</summary>
public interface ISystemDataContext : IDisposable
{
    void EnsureSchemaExists(string schemaName);
    void RunDatabaseScripts(IEnumerable<string> scripts);
    void RemoveAllStructures(string schemaName);
    void RemoveAllData(string schemaName);
}

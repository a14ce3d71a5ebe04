// Stand-in for the common library's context factory base: one data source per factory.
using Microsoft.Extensions.Logging;
using Npgsql;
using Prireto.Common.DataAccess.Interfaces;

namespace Prireto.Common.DataAccess.Base;

public abstract class DataContextFactoryBase<T>
{
    protected DataContextFactoryBase(IConnectionStringProvider connectionStringProvider,
        IDataContextRegistry dataContextRegistry,
        ILoggerFactory loggerFactory)
    {
        DataContextRegistry = dataContextRegistry;
        ConnectionString = connectionStringProvider.GetConnectionString();
        DataSource = NpgsqlDataSource.Create(ConnectionString);
        LoggerFactory = loggerFactory;
    }

    protected IDataContextRegistry DataContextRegistry { get; }
    protected string ConnectionString { get; }
    protected NpgsqlDataSource DataSource { get; }
    protected ILoggerFactory LoggerFactory { get; }

    public abstract T Create(string callerMemberName = "");
    public abstract ISystemDataContext CreateSystemDataContext(string callerMemberName = "");
    public abstract string GetSchemaName();
}

// Stand-in for the common library's base of data-access services.
using Microsoft.Extensions.Logging;

namespace Prireto.Common.DataAccess.PostgreSQL;

public abstract class DataAccessServicesBase
{
    protected DataAccessServicesBase(ILoggerFactory loggerFactory)
    {
        LoggerFactory = loggerFactory;
    }

    protected ILoggerFactory LoggerFactory { get; }
}

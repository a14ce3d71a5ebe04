// Stand-in for the common library's paging models.
namespace Prireto.Common.Core.Model.Pagination;

public class DynamicFilterParams
{
    public PaginationParams? Pagination { get; set; }
    public List<FilterCriteria>? Filters { get; set; }
    public List<SortParam>? Sorts { get; set; }
}

public class PaginationParams
{
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 20;
    public int Skip => (PageNumber - 1) * PageSize;
}

public enum FilterOperator
{
    Equal,
    NotEqual,
    Contains,
    StartsWith,
    EndsWith,
    IsNull,
    IsNotNull
}

public class FilterCriteria
{
    public string? Field { get; set; }
    public FilterOperator Operator { get; set; }
    public object? Value { get; set; }
}

public class SortParam
{
    public string? Field { get; set; }
    public bool Descending { get; set; }
}

public class PagedResult<T>
{
    public IList<T> Items { get; set; } = new List<T>();
    public int TotalCount { get; set; }
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
}

/*
 * Holds one page of results and builds it from a SqlSugar query: ToPagedListAsync counts all
 * matching rows, then fetches the requested slice and maps it to the result type.
 */
using RenneVik.Request;

namespace RenneVik.DataAccess.SqlSugar;

/// <summary>
/// 分页结果
/// </summary>
public interface IPagedList<T>
{
    int PageIndex { get; }
    int PageSize { get; }
    int TotalCount { get; }
    IEnumerable<T> Items { get; }
}

/// <summary>
/// 分页结果
/// </summary>
public class PagedList<T> : IPagedList<T>
{
    public int PageIndex { get; init; }
    public int PageSize { get; init; }
    public int TotalCount { get; init; }
    public IEnumerable<T> Items { get; init; } = [];
}

/// <summary>
/// 分页查询扩展
/// </summary>
public static class PagedListExtensions
{
    /// <summary>
    /// 查询一页数据（页码从 1 开始）并映射为 <typeparamref name="TResult"/>
    /// </summary>
    public static async Task<IPagedList<TResult>> ToPagedListAsync<TEntity, TResult>(this ISugarQueryable<TEntity> query, PageRequest request,
        CancellationToken cancellationToken = default)
    {
        var total = await query.CountAsync(cancellationToken);
        // Page numbers start at 1, so page 3 with size 20 skips 40 rows and takes rows 41 to 60;
        // page 0 would give a skip of -20.
        var items = await query.Skip((request.PageIndex - 1) * request.PageSize).Take(request.PageSize).Select<TResult>().ToListAsync(cancellationToken);
        return new PagedList<TResult> { PageIndex = request.PageIndex, PageSize = request.PageSize, TotalCount = total, Items = items };
    }
}

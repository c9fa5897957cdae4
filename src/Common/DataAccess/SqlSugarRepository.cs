/*
 * Wraps a SqlSugar client in a per-entity repository for querying, inserting, updating and
 * soft-deleting, and applies seed data at startup. Inserts fill a missing Id from YitIdHelper, and
 * soft deletes write only the IsDeleted column. EntitySeedData reads the seed rows, looks up which
 * of their Ids already exist, and inserts only the rest.
 */
using System.Linq.Expressions;

namespace RenneVik.DataAccess.SqlSugar;

/// <summary>
/// 实体仓储
/// </summary>
public interface ISqlSugarRepository<T> where T : EntityBaseDeleted, new()
{
    ISugarQueryable<T> AsQueryable();
    Task<bool> IsAnyAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default);
    Task<bool> InsertAsync(T entity, CancellationToken cancellationToken = default);
    IUpdateable<T> AsUpdateable(T entity);
    IUpdateable<T> AsUpdateable();
    Task<int> FakeDeleteAsync(T entity, CancellationToken cancellationToken = default);
}

/// <summary>
/// 基于 SqlSugar 客户端的实体仓储
/// </summary>
public class SqlSugarRepository<T>(ISqlSugarClient context) : ISqlSugarRepository<T> where T : EntityBaseDeleted, new()
{
    public ISugarQueryable<T> AsQueryable() => context.Queryable<T>();

    public Task<bool> IsAnyAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default) =>
        context.Queryable<T>().Where(predicate).AnyAsync(cancellationToken);

    /// <summary>
    /// 新增实体，Id 为 0 时生成新 Id
    /// </summary>
    public async Task<bool> InsertAsync(T entity, CancellationToken cancellationToken = default)
    {
        // An Id of 0 counts as unset; the generated Id is written back to the entity, so the
        // caller can read it after the call.
        if (entity.Id == 0) entity.Id = YitIdHelper.NextId();
        // Gives true when at least one row was written.
        return await context.Insertable(new List<T> { entity }).ExecuteCommandAsync(cancellationToken) > 0;
    }

    public IUpdateable<T> AsUpdateable(T entity) => context.Updateable(entity);

    public IUpdateable<T> AsUpdateable() => context.Updateable<T>();

    /// <summary>
    /// 软删除实体，返回写入的行数
    /// </summary>
    public Task<int> FakeDeleteAsync(T entity, CancellationToken cancellationToken = default) =>
        context.Updateable(entity).ReSetValue(x => x.IsDeleted = true).UpdateColumns(x => new { x.IsDeleted }).ExecuteCommandAsync(cancellationToken);
}

/// <summary>
/// 种子数据
/// </summary>
public static class EntitySeedData
{
    /// <summary>
    /// 写入种子数据中表里还没有的行
    /// </summary>
    public static async Task ApplyAsync<T>(ISqlSugarClient db, IEntitySeedData<T> seedData) where T : EntityBase, new()
    {
        var rows = seedData.HasData().ToList();
        var ids = rows.Select(x => x.Id).ToList();
        var existing = (await db.Queryable<T>().Where(x => ids.Contains(x.Id)).ToListAsync()).Select(x => x.Id).ToList();
        // Rows are matched by Id only, so a row already stored keeps its values even if the seed
        // data for that Id has changed.
        var missing = rows.Where(x => !existing.Contains(x.Id)).ToList();
        if (missing.Count > 0) await db.Insertable(missing).ExecuteCommandAsync();
    }
}

// Stand-in for SqlSugar's insertables and updateables (SqlSugar is not served by the registry here): inserts go
// through EF Core; an update writes one UPDATE per row with its values as parameters and counts the rows written.
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Npgsql;

namespace SqlSugar;

public interface IInsertable<T>
{
    Task<int> ExecuteCommandAsync(CancellationToken cancellationToken = default);
}

public interface IUpdateable<T>
{
    IUpdateable<T> ReSetValue(Action<T> action);
    IUpdateable<T> IgnoreColumns(bool ignoreAllNullColumns, bool isOffIdentity = false, bool ignoreAllDefaultValue = false);
    IUpdateable<T> UpdateColumns(Expression<Func<T, object>> columns);
    IUpdateable<T> EnableDiffLogEvent(object? businessData = null);
    IUpdateable<T> Where(Expression<Func<T, bool>> predicate);
    Task<int> ExecuteCommandAsync(CancellationToken cancellationToken = default);
}

public class Insertable<T>(SqlSugarClient db, List<T> rows) : IInsertable<T> where T : class
{
    public async Task<int> ExecuteCommandAsync(CancellationToken cancellationToken = default)
    {
        db.Context.AddRange(rows);
        try
        {
            return await db.Context.SaveChangesAsync(cancellationToken);
        }
        finally
        {
            db.Context.ChangeTracker.Clear();
        }
    }
}

public class Updateable<T>(SqlSugarClient db, List<T>? rows) : IUpdateable<T> where T : class, new()
{
    private Action<T>? _reset;
    private bool _ignoreNull;
    private string[]? _columns;
    private Expression<Func<T, bool>>? _where;

    public IUpdateable<T> ReSetValue(Action<T> action)
    {
        _reset += action;
        return this;
    }

    public IUpdateable<T> IgnoreColumns(bool ignoreAllNullColumns, bool isOffIdentity = false, bool ignoreAllDefaultValue = false)
    {
        // Only ignoreAllNullColumns is kept; ignoreAllDefaultValue has no effect here, whereas
        // SqlSugar then also leaves out columns that hold their type's default value.
        _ignoreNull = ignoreAllNullColumns;
        return this;
    }

    public IUpdateable<T> UpdateColumns(Expression<Func<T, object>> columns)
    {
        _columns = ((NewExpression)columns.Body).Members!.Select(m => m.Name).ToArray();
        return this;
    }

    /// <summary>No diff-log handler is registered, so nothing is logged.</summary>
    public IUpdateable<T> EnableDiffLogEvent(object? businessData = null) => this;

    public IUpdateable<T> Where(Expression<Func<T, bool>> predicate)
    {
        _where = predicate;
        return this;
    }

    public async Task<int> ExecuteCommandAsync(CancellationToken cancellationToken = default)
    {
        var entity = db.Context.Model.FindEntityType(typeof(T))!;
        var key = entity.FindPrimaryKey()!.Properties[0];
        var table = StoreObjectIdentifier.Table(entity.GetTableName()!, entity.GetSchema());
        var sql = db.Context.GetService<ISqlGenerationHelper>();
        var count = 0;
        foreach (var row in rows ?? await db.Queryable<T>().Where(_where!).ToListAsync(cancellationToken))
        {
            _reset?.Invoke(row);
            var values = entity.GetProperties()
                .Where(p => p != key && (_columns is null || _columns.Contains(p.Name)))
                .Select(p => (Column: p.GetColumnName(table)!, Value: p.PropertyInfo!.GetValue(row)))
                .Where(c => !(_ignoreNull && c.Value is null))
                .Append((Column: key.GetColumnName(table)!, Value: key.PropertyInfo!.GetValue(row)))
                .ToList();
            var sets = values.SkipLast(1).Select((c, i) => $"{sql.DelimitIdentifier(c.Column)} = @p{i}");
            var command = $"UPDATE {sql.DelimitIdentifier(table.Name, table.Schema)} SET {string.Join(", ", sets)} " +
                          $"WHERE {sql.DelimitIdentifier(values[^1].Column)} = @p{values.Count - 1}";
            count += await db.Context.Database.ExecuteSqlRawAsync(command,
                values.Select((c, i) => new NpgsqlParameter($"p{i}", c.Value ?? DBNull.Value)), cancellationToken);
        }
        return count;
    }
}

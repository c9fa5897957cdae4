// Stand-in for SqlSugar's queryables (SqlSugar is not served by the registry here): each builds an EF Core
// query; Includes loads the children of the loaded rows, and Select with a selector maps the loaded rows.
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Mapster;
using Microsoft.EntityFrameworkCore;

namespace SqlSugar;

public interface ISugarQueryable<T>
{
    ISugarQueryable<T> Where(Expression<Func<T, bool>> predicate);
    ISugarQueryable<T> WhereIF(bool condition, Expression<Func<T, bool>> predicate);
    ISugarQueryable<T> OrderBy(Expression<Func<T, object>> keys);
    ISugarQueryable<T> Skip(int count);
    ISugarQueryable<T> Take(int count);
    ISugarQueryable<T> Includes<TNav>(Expression<Func<T, IEnumerable<TNav>?>> navigation) where TNav : class, new();
    ISugarQueryable<T, T2> InnerJoin<T2>(Expression<Func<T, T2, bool>> on) where T2 : class, new();
    ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> selector);
    ISugarQueryable<TResult> Select<TResult>();
    Task<int> CountAsync(CancellationToken cancellationToken = default);
    Task<bool> AnyAsync(CancellationToken cancellationToken = default);
    Task<T> FirstAsync(CancellationToken cancellationToken = default);
    Task<T> FirstAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default);
    Task<List<T>> ToListAsync(CancellationToken cancellationToken = default);
    Task<List<T>> BulkListQuery<TValue>(Expression<Func<T, SingleColumnEntity<TValue>, bool>> expression, IEnumerable<TValue> values, CancellationToken cancellationToken = default);
}

public interface ISugarQueryable<T, T2>
{
    ISugarQueryable<T, T2> WhereIF(bool condition, Expression<Func<T, bool>> predicate);
    ISugarQueryable<T, T2> WhereIF(bool condition, Expression<Func<T, T2, bool>> predicate);
    ISugarQueryable<T, T2> OrderBy(Expression<Func<T, T2, object>> keys);
    ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, TResult>> selector);
}

public class SingleColumnEntity<T>
{
    public T ColumnName { get; set; } = default!;
}

public static class Expressionable
{
    public static Expressionable<T, T2> Create<T, T2>() => new();
}

public class Expressionable<T, T2>
{
    private Expression<Func<T, T2, bool>> _expression = (t1, t2) => true;

    public Expressionable<T, T2> And(Expression<Func<T, T2, bool>> expression)
    {
        var body = Rebinder.Bind(expression.Body, expression.Parameters, [.. _expression.Parameters]);
        _expression = Expression.Lambda<Func<T, T2, bool>>(Expression.AndAlso(_expression.Body, body), _expression.Parameters);
        return this;
    }

    public Expression<Func<T, T2, bool>> ToExpression() => _expression;
}

public class SugarQueryable<T> : ISugarQueryable<T>
{
    private readonly SqlSugarClient? _db;
    private IQueryable<T> _query;
    private readonly List<Func<List<T>, CancellationToken, Task>> _includes = [];
    private readonly Func<CancellationToken, Task<List<T>>>? _load;

    internal SugarQueryable(SqlSugarClient db, IQueryable<T> query) => (_db, _query) = (db, query);

    /// <summary>Rows made in memory from rows already loaded.</summary>
    internal SugarQueryable(Func<CancellationToken, Task<List<T>>> load) => (_query, _load) = (Enumerable.Empty<T>().AsQueryable(), load);

    public ISugarQueryable<T> Where(Expression<Func<T, bool>> predicate)
    {
        _query = _query.Where(predicate);
        return this;
    }

    public ISugarQueryable<T> WhereIF(bool condition, Expression<Func<T, bool>> predicate) => condition ? Where(predicate) : this;

    public ISugarQueryable<T> OrderBy(Expression<Func<T, object>> keys)
    {
        _query = OrderByMembers(_query, keys, keys.Parameters[0]);
        return this;
    }

    public ISugarQueryable<T> Skip(int count)
    {
        _query = _query.Skip(count);
        return this;
    }

    public ISugarQueryable<T> Take(int count)
    {
        _query = _query.Take(count);
        return this;
    }

    public ISugarQueryable<T> Includes<TNav>(Expression<Func<T, IEnumerable<TNav>?>> navigation) where TNav : class, new()
    {
        var property = (PropertyInfo)((MemberExpression)navigation.Body).Member;
        var foreignKey = property.GetCustomAttribute<NavigateAttribute>()!.Name;
        var key = typeof(T).GetProperty("Id")!;
        _includes.Add(async (rows, cancellationToken) =>
        {
            var ids = rows.Select(row => (long)key.GetValue(row)!).ToList();
            var children = await _db!.Queryable<TNav>().Where(c => ids.Contains(EF.Property<long>(c, foreignKey))).ToListAsync(cancellationToken);
            var column = typeof(TNav).GetProperty(foreignKey)!;
            var byParent = children.ToLookup(c => column.GetValue(c));
            foreach (var row in rows)
            {
                property.SetValue(row, byParent[key.GetValue(row)].ToList());
            }
        });
        return this;
    }

    public ISugarQueryable<T, T2> InnerJoin<T2>(Expression<Func<T, T2, bool>> on) where T2 : class, new()
    {
        // the joined table's filter is an ON condition, as SqlSugar adds it
        var matches = Expression.Call(typeof(Queryable), nameof(Queryable.Where), [typeof(T2)], _db!.Set<T2>().Expression,
                                      Expression.Quote(Expression.Lambda<Func<T2, bool>>(on.Body, on.Parameters[1])));
        var joined = Expression.Lambda<Func<T, IEnumerable<T2>>>(matches, on.Parameters[0]);
        return new SugarQueryable<T, T2>(_query.SelectMany(joined, (t, t2) => new JoinPair<T, T2> { Left = t, Right = t2 }));
    }

    public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> selector)
    {
        // The selector is compiled and run on rows already loaded in full, after any Includes,
        // whereas SqlSugar turns it into the SELECT list so only the chosen columns are read;
        // Select<TResult>() goes the same way through Mapster.
        var map = selector.Compile();
        return new SugarQueryable<TResult>(async cancellationToken => (await ToListAsync(cancellationToken)).Select(map).ToList());
    }

    /// <summary>The rows mapped by Mapster to <typeparamref name="TResult"/>, member by member.</summary>
    public ISugarQueryable<TResult> Select<TResult>() => Select(row => row.Adapt<TResult>()!);

    public Task<int> CountAsync(CancellationToken cancellationToken = default) => _query.CountAsync(cancellationToken);

    public Task<bool> AnyAsync(CancellationToken cancellationToken = default) => _query.AnyAsync(cancellationToken);

    public async Task<T> FirstAsync(CancellationToken cancellationToken = default) =>
        (await (_load is null ? Take(1) : this).ToListAsync(cancellationToken)).FirstOrDefault()!;

    public Task<T> FirstAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default) =>
        Where(predicate).FirstAsync(cancellationToken);

    public async Task<List<T>> ToListAsync(CancellationToken cancellationToken = default)
    {
        if (_load is not null) return await _load(cancellationToken);
        var rows = await _query.ToListAsync(cancellationToken);
        foreach (var include in _includes)
        {
            await include(rows, cancellationToken);
        }
        return rows;
    }

    /// <summary>The rows for which some value of <paramref name="values"/> satisfies <paramref name="expression"/>.</summary>
    public Task<List<T>> BulkListQuery<TValue>(Expression<Func<T, SingleColumnEntity<TValue>, bool>> expression, IEnumerable<TValue> values,
        CancellationToken cancellationToken = default)
    {
        var value = Expression.Parameter(typeof(TValue), "value");
        var body = new Rebinder(e => e is MemberExpression m && m.Expression == expression.Parameters[1] ? value : null).Visit(expression.Body)!;
        var list = Expression.Field(Expression.Constant(new StrongBox<List<TValue>>(values.ToList())), nameof(StrongBox<List<TValue>>.Value));
        var any = Expression.Call(typeof(Enumerable), nameof(Enumerable.Any), [typeof(TValue)], list, Expression.Lambda(body, value));
        return Where(Expression.Lambda<Func<T, bool>>(any, expression.Parameters[0])).ToListAsync(cancellationToken);
    }

    /// <summary>Orders by each member of <c>x => new { x.A, x.B }</c> in turn, its parameters bound to <paramref name="arguments"/>.</summary>
    internal static IQueryable<TSource> OrderByMembers<TSource>(IQueryable<TSource> query, LambdaExpression keys, ParameterExpression source,
        params Expression[] arguments)
    {
        var members = keys.Body is NewExpression n ? n.Arguments : [keys.Body];
        for (var i = 0; i < members.Count; i++)
        {
            var member = Rebinder.Bind(members[i], keys.Parameters, arguments);
            query = query.Provider.CreateQuery<TSource>(Expression.Call(typeof(Queryable), i == 0 ? "OrderBy" : "ThenBy", [typeof(TSource), member.Type],
                                                                        query.Expression, Expression.Quote(Expression.Lambda(member, source))));
        }
        return query;
    }
}

public class JoinPair<T, T2>
{
    public T Left { get; set; } = default!;
    public T2 Right { get; set; } = default!;
}

public class SugarQueryable<T, T2>(IQueryable<JoinPair<T, T2>> query) : ISugarQueryable<T, T2>
{
    private static readonly ParameterExpression Pair = Expression.Parameter(typeof(JoinPair<T, T2>), "pair");
    private readonly Expression Left = Expression.Property(Pair, nameof(JoinPair<T, T2>.Left));
    private readonly Expression Right = Expression.Property(Pair, nameof(JoinPair<T, T2>.Right));
    private IQueryable<JoinPair<T, T2>> _query = query;

    public ISugarQueryable<T, T2> WhereIF(bool condition, Expression<Func<T, bool>> predicate) => condition ? Where(predicate, Left) : this;

    public ISugarQueryable<T, T2> WhereIF(bool condition, Expression<Func<T, T2, bool>> predicate) => condition ? Where(predicate, Left, Right) : this;

    private ISugarQueryable<T, T2> Where(LambdaExpression predicate, params Expression[] arguments)
    {
        _query = _query.Where(Expression.Lambda<Func<JoinPair<T, T2>, bool>>(Rebinder.Bind(predicate.Body, predicate.Parameters, arguments), Pair));
        return this;
    }

    public ISugarQueryable<T, T2> OrderBy(Expression<Func<T, T2, object>> keys)
    {
        _query = SugarQueryable<T>.OrderByMembers(_query, keys, Pair, Left, Right);
        return this;
    }

    public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, TResult>> selector)
    {
        // As in the one-table Select, the selector runs in memory on each loaded pair instead of
        // being sent as SQL.
        var map = selector.Compile();
        return new SugarQueryable<TResult>(async cancellationToken =>
            (await _query.ToListAsync(cancellationToken)).Select(pair => map(pair.Left, pair.Right)).ToList());
    }
}

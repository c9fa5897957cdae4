// Stand-in for SqlSugar's client (SqlSugar is not served by the registry here). The database work is
// handed on to EF Core with Npgsql: a model built from the [SugarTable] entities, one DbContext per client.
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Storage;

namespace SqlSugar;

public class ConnectionConfig
{
    public string ConnectionString { get; set; } = "";

    internal List<Type> EntityTypes { get; } = [];

    internal DbContextOptions Options => field ??= new DbContextOptionsBuilder()
        .UseNpgsql(ConnectionString)
        .ReplaceService<IModelCacheKeyFactory, SugarModelCacheKeyFactory>()
        .Options;
}

public interface ISqlSugarClient : IDisposable
{
    CodeFirstProvider CodeFirst { get; }
    QueryFilterProvider QueryFilter { get; }
    ISugarQueryable<T> Queryable<T>() where T : class, new();
    IInsertable<T> Insertable<T>(List<T> rows) where T : class, new();
    IUpdateable<T> Updateable<T>(List<T> rows) where T : class, new();
    IUpdateable<T> Updateable<T>(T row) where T : class, new();
    IUpdateable<T> Updateable<T>() where T : class, new();
    ISqlSugarClient CopyNew();
    Task BeginTranAsync();
    Task CommitTranAsync();
    Task RollbackTranAsync();
}

public class SqlSugarClient : ISqlSugarClient
{
    private readonly ConnectionConfig _config;
    private readonly Action<SqlSugarClient>? _configAction;
    private SugarDbContext? _context;

    public SqlSugarClient(ConnectionConfig config, Action<SqlSugarClient>? configAction = null)
    {
        _config = config;
        _configAction = configAction;
        CodeFirst = new CodeFirstProvider(this);
        configAction?.Invoke(this);
    }

    internal ConnectionConfig Config => _config;
    internal DbContext Context => _context ??= new SugarDbContext(_config);

    public CodeFirstProvider CodeFirst { get; }
    public QueryFilterProvider QueryFilter { get; } = new();

    public ISugarQueryable<T> Queryable<T>() where T : class, new() => new SugarQueryable<T>(this, Set<T>());

    /// <summary>The table's rows that pass its query filter.</summary>
    internal IQueryable<T> Set<T>() where T : class
    {
        IQueryable<T> query = Context.Set<T>().AsNoTracking();
        return QueryFilter.For<T>() is { } filter ? query.Where(filter) : query;
    }

    public IInsertable<T> Insertable<T>(List<T> rows) where T : class, new() => new Insertable<T>(this, rows);
    public IUpdateable<T> Updateable<T>(List<T> rows) where T : class, new() => new Updateable<T>(this, rows);
    public IUpdateable<T> Updateable<T>(T row) where T : class, new() => new Updateable<T>(this, [row]);
    public IUpdateable<T> Updateable<T>() where T : class, new() => new Updateable<T>(this, null);

    /// <summary>A client with its own connection and unit of work, set up as this one.</summary>
    public ISqlSugarClient CopyNew() => new SqlSugarClient(_config, _configAction);

    public Task BeginTranAsync() => Context.Database.BeginTransactionAsync();
    public Task CommitTranAsync() => Context.Database.CommitTransactionAsync();
    public Task RollbackTranAsync() => Context.Database.RollbackTransactionAsync();

    public void Dispose() => _context?.Dispose();
}

public class CodeFirstProvider(SqlSugarClient db)
{
    /// <summary>Creates the database and the tables of <paramref name="types"/> where they are missing.</summary>
    public void InitTables(params Type[] types)
    {
        db.Config.EntityTypes.AddRange(types.Except(db.Config.EntityTypes));
        var context = db.Context;
        var creator = context.GetService<IRelationalDatabaseCreator>();
        if (!creator.Exists()) creator.Create();
        var existing = context.Database.SqlQueryRaw<string>(
            "SELECT table_name AS \"Value\" FROM information_schema.tables WHERE table_schema = current_schema()").ToList();
        // Only tables that do not exist yet are created, together with their indexes, so a column
        // added later to an entity never reaches a table that already exists; SqlSugar's
        // InitTables also adds missing columns to existing tables.
        var operations = context.GetService<IMigrationsModelDiffer>()
            .GetDifferences(null, context.GetService<IDesignTimeModel>().Model.GetRelationalModel())
            .Where(o => o is CreateTableOperation t ? !existing.Contains(t.Name) : o is CreateIndexOperation i && !existing.Contains(i.Table))
            .ToList();
        context.GetService<IMigrationCommandExecutor>().ExecuteNonQuery(
            context.GetService<IMigrationsSqlGenerator>().Generate(operations, context.Model), context.GetService<IRelationalConnection>());
    }
}

public class QueryFilterProvider
{
    private readonly List<LambdaExpression> _filters = [];

    public QueryFilterProvider AddTableFilter<T>(Expression<Func<T, bool>> filter)
    {
        _filters.Add(filter);
        return this;
    }

    /// <summary>The filters that apply to <typeparamref name="T"/>, joined by AND; null when there is none.</summary>
    internal Expression<Func<T, bool>>? For<T>()
    {
        var row = Expression.Parameter(typeof(T), "row");
        var conditions = _filters.Where(f => f.Parameters[0].Type.IsAssignableFrom(typeof(T)))
            .Select(f => Rebinder.Bind(f.Body, f.Parameters, Expression.Convert(row, f.Parameters[0].Type)))
            .ToList();
        return conditions.Count == 0 ? null : Expression.Lambda<Func<T, bool>>(conditions.Aggregate(Expression.AndAlso), row);
    }
}

internal sealed class SugarDbContext(ConnectionConfig config) : DbContext(config.Options)
{
    internal ConnectionConfig Config => config;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        foreach (var type in config.EntityTypes)
        {
            var entity = modelBuilder.Entity(type);
            var table = type.GetCustomAttribute<SugarTableAttribute>()?.TableName ?? type.Name;
            entity.ToTable(table);
            entity.Property("Id").ValueGeneratedNever();
            foreach (var property in type.GetProperties())
            {
                if (property.IsDefined(typeof(NavigateAttribute))) entity.Ignore(property.Name);
                else if (property.GetCustomAttribute<SugarColumnAttribute>() is { } column)
                {
                    // Only Length and, on string properties, DefaultValue are applied; IsNullable,
                    // ColumnDataType and ColumnDescription are not read, so nullability and column
                    // types follow EF Core's conventions, whereas SqlSugar builds each column from
                    // them.
                    if (column.Length > 0) entity.Property(property.Name).HasMaxLength(column.Length);
                    if (column.DefaultValue is not null && property.PropertyType == typeof(string)) entity.Property(property.Name).HasDefaultValue(column.DefaultValue);
                }
            }
            foreach (var index in type.GetCustomAttributes<SugarIndexAttribute>())
            {
                entity.HasIndex(index.ColumnName).HasDatabaseName(index.IndexName.Replace("{table}", table));
            }
        }
    }
}

internal sealed class SugarModelCacheKeyFactory : IModelCacheKeyFactory
{
    public object Create(DbContext context, bool designTime) =>
        (string.Join(",", ((SugarDbContext)context).Config.EntityTypes), designTime);
}

/// <summary>Replaces parts of an expression tree.</summary>
internal sealed class Rebinder(Func<Expression, Expression?> map) : ExpressionVisitor
{
    public override Expression? Visit(Expression? node) => node is not null && map(node) is { } replaced ? replaced : base.Visit(node);

    /// <summary>The body with each of <paramref name="parameters"/> replaced by the argument at its place.</summary>
    internal static Expression Bind(Expression body, IList<ParameterExpression> parameters, params Expression[] arguments) =>
        new Rebinder(e => e is ParameterExpression p && parameters.IndexOf(p) is var i and >= 0 && i < arguments.Length ? arguments[i] : null).Visit(body)!;
}

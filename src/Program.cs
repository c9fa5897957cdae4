/*
 * Starts the web app. It registers controllers, a per-request SqlSugar client that hides
 * soft-deleted rows, the generic repository, enum options, and CAP on PostgreSQL with the
 * in-process broker. Before serving, it creates tables for SugarTable types and applies every
 * seed-data class.
 */
using RenneVik;

var builder = WebApplication.CreateBuilder(args);
var connectionString = builder.Configuration.GetConnectionString("Default")!;
var connection = new ConnectionConfig { ConnectionString = connectionString };

builder.Services.AddControllers().AddInject();
builder.Services.AddScoped<ISqlSugarClient>(_ => new SqlSugarClient(connection, db => db.QueryFilter.AddTableFilter<EntityBaseDeleted>(x => x.IsDeleted == false)));
builder.Services.AddScoped(typeof(ISqlSugarRepository<>), typeof(SqlSugarRepository<>));
builder.Services.Configure<EnumOptions>(builder.Configuration.GetSection("Enum"));
builder.Services.AddCap(options =>
{
    options.UsePostgreSql(connectionString);
    options.UseInProcessBroker();
});

var app = builder.Build();

// 建表与种子数据（不带软删除过滤，种子数据按 Id 判断是否已存在）
using (var db = new SqlSugarClient(connection))
{
    var types = typeof(Program).Assembly.GetTypes();
    db.CodeFirst.InitTables(types.Where(t => t.IsDefined(typeof(SugarTableAttribute), false)).ToArray());
    foreach (var seedType in types.Where(t => !t.IsAbstract && t.GetInterface(typeof(IEntitySeedData<>).Name) is not null))
    {
        // The dynamic cast lets ApplyAsync's T be inferred at run time from the seed class's
        // IEntitySeedData<> interface.
        await EntitySeedData.ApplyAsync(db, (dynamic)Activator.CreateInstance(seedType)!);
    }
}

app.MapControllers();
app.Run();

public partial class Program;

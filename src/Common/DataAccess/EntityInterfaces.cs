namespace RenneVik.DataAccess.SqlSugar;

/// <summary>
/// 有主键 Id 的实体
/// </summary>
public interface IEntity
{
    long Id { get; set; }
}

/// <summary>
/// 有名称的实体
/// </summary>
public interface IName
{
    string Name { get; set; }
}

/// <summary>
/// 有备注的实体
/// </summary>
public interface INotes
{
    string? Notes { get; set; }
}

/// <summary>
/// 有排序的实体
/// </summary>
public interface IOrder
{
    int Order { get; set; }
}

/// <summary>
/// 可禁用的实体
/// </summary>
public interface IDisabled
{
    bool IsDisabled { get; set; }
}

/// <summary>
/// 有编码的实体
/// </summary>
public interface ICode
{
    string Code { get; set; }
}

/// <summary>
/// 实体种子数据：启动时写入表中还没有的行（按 Id 判断）
/// </summary>
public interface IEntitySeedData<T> where T : EntityBase, new()
{
    IEnumerable<T> HasData();
}

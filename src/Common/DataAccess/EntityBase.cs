namespace RenneVik.DataAccess.SqlSugar;

/// <summary>
/// 实体基类
/// </summary>
public abstract class EntityBase : IEntity
{
    /// <summary>
    /// 主键 Id（由程序生成）
    /// </summary>
    public virtual long Id { get; set; }

    /// <summary>
    /// 创建者 Id
    /// </summary>
    public virtual long? CreateBy { get; set; }

    /// <summary>
    /// 创建时间
    /// </summary>
    public virtual DateTime? CreateTime { get; set; }

    /// <summary>
    /// 修改者 Id
    /// </summary>
    public virtual long? ModifyBy { get; set; }

    /// <summary>
    /// 修改时间
    /// </summary>
    public virtual DateTime? ModifyTime { get; set; }
}

/// <summary>
/// 可软删除的实体基类
/// </summary>
public abstract class EntityBaseDeleted : EntityBase
{
    /// <summary>
    /// 是否已删除
    /// </summary>
    public virtual bool IsDeleted { get; set; }
}

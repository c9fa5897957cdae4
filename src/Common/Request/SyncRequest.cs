using RenneVik.Enums;

namespace RenneVik.Request;

/// <summary>
/// 来自其他系统的同步请求
/// </summary>
public class SyncRequest<T>
{
    /// <summary>
    /// 同步记录 Id
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// 表名
    /// </summary>
    public string? TableName { get; set; }

    /// <summary>
    /// 本系统数据的业务 Id
    /// </summary>
    public long BusinessId { get; set; }

    /// <summary>
    /// 是否删除
    /// </summary>
    public bool IsDeleted { get; set; }

    /// <summary>
    /// 数据
    /// </summary>
    public T? Data { get; set; }

    /// <summary>
    /// 同步结果发布的事件名
    /// </summary>
    public string? ResultEventId { get; set; }
}

/// <summary>
/// 同步结果
/// </summary>
public class SyncResult
{
    /// <summary>
    /// 表名
    /// </summary>
    public string? TableName { get; set; }

    /// <summary>
    /// 同步记录 Id
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// 本系统数据的业务 Id
    /// </summary>
    public long BusinessId { get; set; }

    /// <summary>
    /// 同步状态
    /// </summary>
    public SyncStatus SyncStatus { get; set; }

    public static SyncResult Success(string? tableName, long id, long businessId) =>
        new() { TableName = tableName, Id = id, BusinessId = businessId, SyncStatus = SyncStatus.Success };

    public static SyncResult Fail(string? tableName, long id, long businessId) =>
        new() { TableName = tableName, Id = id, BusinessId = businessId, SyncStatus = SyncStatus.Fail };
}

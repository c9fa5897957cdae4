using RenneVik.Dictionary.Request;
using RenneVik.Dictionary.Response;

namespace RenneVik.Dictionary.Service;

/// <summary>
/// 枚举转字典服务
/// </summary>
public interface IEnumService : ITransient
{
    /// <summary>
    /// 获取所有字典枚举类型及其值（错误码枚举除外）
    /// </summary>
    Task<IEnumerable<EnumTypeResponse>> GetEnumTypesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// 通过枚举类型名获取枚举值集合
    /// </summary>
    Task<IEnumerable<EnumEntity>> GetEnumDataListAsync(EnumRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 通过实体的字段名获取相关枚举值集合
    /// </summary>
    Task<IEnumerable<EnumEntity>> GetEnumDataListByFieldAsync(QueryEnumDataRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 将字典枚举写入字典：已有的更新，新的新增
    /// </summary>
    Task<bool> ToDictionaryAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// 枚举订阅服务
/// </summary>
public interface IEnumSubscriberService : ITransient;

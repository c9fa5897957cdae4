/*
 * Contract for changing dictionary categories: set, switch enabled status, apply a sync request
 * from another system, and delete, each returning a bool; a second, empty interface marks the
 * category subscriber service.
 */
using RenneVik.Dictionary.Request;
using RenneVik.Request;

namespace RenneVik.Dictionary.Service;

/// <summary>
/// 系统字典类别服务
/// </summary>
public interface IDictionaryCategoryService : ITransient
{
    Task<bool> SetAsync(SetDictionaryCategoryRequest request, CancellationToken cancellationToken = default);
    Task<bool> SetStatusAsync(SetStatusDictionaryCategoryRequest request, CancellationToken cancellationToken = default);
    Task<bool> SyncAsync(SyncRequest<SetDictionaryCategoryRequest> request, CancellationToken cancellationToken = default);
    Task<bool> DeleteAsync(KeyDictionaryCategoryRequest request, CancellationToken cancellationToken = default);
}

/// <summary>
/// 系统字典类别订阅服务
/// </summary>
public interface IDictionaryCategorySubscriberService : ITransient;

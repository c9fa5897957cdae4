/*
 * Contract for changing dictionary items: set, switch enabled status, apply a sync request, delete
 * one item by key, and delete by category Id, each returning a bool. A second, empty interface
 * marks the item subscriber service.
 */
using RenneVik.Dictionary.Request;
using RenneVik.Request;

namespace RenneVik.Dictionary.Service;

/// <summary>
/// 系统字典值服务
/// </summary>
public interface IDictionaryItemService : ITransient
{
    Task<bool> SetAsync(SetDictionaryItemRequest request, CancellationToken cancellationToken = default);
    Task<bool> SetStatusAsync(SetStatusDictionaryItemRequest request, CancellationToken cancellationToken = default);
    Task<bool> SyncAsync(SyncRequest<SetDictionaryItemRequest> request, CancellationToken cancellationToken = default);
    Task<bool> DeleteAsync(KeyDictionaryItemRequest request, CancellationToken cancellationToken = default);
    Task<bool> DeleteAsync(long categoryId, CancellationToken cancellationToken = default);
}

/// <summary>
/// 系统字典值订阅服务
/// </summary>
public interface IDictionaryItemSubscriberService : ITransient;

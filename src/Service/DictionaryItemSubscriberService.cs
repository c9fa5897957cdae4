/*
 * Receives dictionary-value messages from the CAP bus and forwards each one to
 * IDictionaryItemService. Every handler builds a delegate that calls the matching service method
 * with the payload and cancellation token, and passes it to the inherited ExecuteAsync, whose base
 * class got the scope factory in the constructor. All topics share the consumer group
 * DictionaryItem.
 */
using DotNetCore.CAP;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using RenneVik.Dictionary.Request;

namespace RenneVik.Dictionary.Service;

/// <summary>
/// 系统字典值订阅服务类
/// </summary>
[DisplayName("系统字典值订阅服务类")]
public class DictionaryItemSubscriberService : BaseCapSubscribe<IDictionaryItemService>, IDictionaryItemSubscriberService
{
    /// <summary>
    /// 构造函数
    /// </summary>
    public DictionaryItemSubscriberService(IServiceScopeFactory scopeFactory) : base(scopeFactory)
    {
    }

    [Description("设置系统字典值")]
    [Produces(typeof(SetDictionaryItemRequest))]
    [CapSubscribe("RenneVik.Dictionary.DictionaryItem:Set", Group = "DictionaryItem")]
    public virtual Task SetAsync(SetDictionaryItemRequest request, CancellationToken cancellationToken = default)
    {
        // The task from ExecuteAsync is returned without awaiting, so any failure from the service
        // call reaches the CAP consumer through that task.
        return ExecuteAsync(service => service.SetAsync(request, cancellationToken));
    }

    [Description("设置系统字典值启/禁用状态")]
    [Produces(typeof(SetStatusDictionaryItemRequest))]
    [CapSubscribe("RenneVik.Dictionary.DictionaryItem:SetStatus", Group = "DictionaryItem")]
    public virtual Task SetStatusAsync(SetStatusDictionaryItemRequest request, CancellationToken cancellationToken = default)
    {
        return ExecuteAsync(service => service.SetStatusAsync(request, cancellationToken));
    }

    [DisplayName("同步系统字典值")]
    [Produces(typeof(RenneVik.Request.SyncRequest<SetDictionaryItemRequest>))]
    [CapSubscribe("RenneVik.Dictionary.DictionaryItem:Sync", Group = "DictionaryItem")]
    public virtual Task SyncAsync(RenneVik.Request.SyncRequest<SetDictionaryItemRequest> request, CancellationToken cancellationToken = default)
    {
        // Each item inside the sync payload has the same shape, SetDictionaryItemRequest, that the
        // Set topic takes.
        return ExecuteAsync(service => service.SyncAsync(request, cancellationToken));
    }

    [Description("删除系统字典值")]
    [Produces(typeof(KeyDictionaryItemRequest))]
    [CapSubscribe("RenneVik.Dictionary.DictionaryItem:Delete", Group = "DictionaryItem")]
    public virtual Task DeleteAsync(KeyDictionaryItemRequest request, CancellationToken cancellationToken = default)
    {
        // This call goes to the DeleteAsync overload that takes a KeyDictionaryItemRequest.
        return ExecuteAsync(service => service.DeleteAsync(request, cancellationToken));
    }

    [Description("删除系统字典值")]
    [Produces(typeof(long))]
    [CapSubscribe("RenneVik.Dictionary.DictionaryItem:Deletes", Group = "DictionaryItem")]
    public virtual Task DeletesAsync(long categoryId, CancellationToken cancellationToken = default)
    {
        // Unlike the Delete topic, this payload is a bare long category id, so the call goes to
        // the DeleteAsync overload that takes a long.
        return ExecuteAsync(service => service.DeleteAsync(categoryId, cancellationToken));
    }
}

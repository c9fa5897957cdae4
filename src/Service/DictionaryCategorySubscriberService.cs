/*
 * Receives CAP messages for dictionary-category operations and passes each one to an
 * IDictionaryCategoryService. Every handler subscribes to its own topic name under the shared
 * consumer group "DictionaryCategory". Each handler hands a lambda to the base class's
 * ExecuteAsync, which supplies the service instance; the constructor's scope factory is only
 * forwarded to that base class.
 */
using RenneVik.Dictionary.Request;
using RenneVik.Request;

namespace RenneVik.Dictionary.Service;

/// <summary>
/// 系统字典类别订阅服务类
/// </summary>
[DisplayName("系统字典类别订阅服务类")]
public class DictionaryCategorySubscriberService:BaseCapSubscribe<IDictionaryCategoryService>,IDictionaryCategorySubscriberService
{
    /// <summary>
    /// 系统字典类别订阅服务类的构造函数
    /// </summary>
    /// <param name="scopeFactory">服务范围</param>
    public DictionaryCategorySubscriberService(IServiceScopeFactory scopeFactory) : base(scopeFactory)
    {
    }

    /// <summary>
    /// 设置系统字典类别
    /// </summary>
    /// <param name="request">系统字典类别设置参数</param>
    /// <param name="cancellationToken">取消任务</param>
    /// <returns></returns>
    [CapSubscribe("RenneVik.Dictionary.DictionaryCategory:Set", Group = "DictionaryCategory")]
    [Description("设置系统字典类别")]
    [Produces(typeof(SetDictionaryCategoryRequest))]
    public virtual Task SetAsync(SetDictionaryCategoryRequest request,CancellationToken cancellationToken = default)
    {
        // The message body arrives already deserialized as SetDictionaryCategoryRequest, as
        // declared by Produces, and is forwarded unchanged with the token.
        return ExecuteAsync(service => service.SetAsync(request,cancellationToken));
    }
    
    /// <summary>
    /// 设置系统字典类别启/禁用状态
    /// </summary>
    /// <param name="request">设置参数</param>
    /// <param name="cancellationToken">取消任务</param>
    /// <returns></returns>
    [CapSubscribe("RenneVik.Dictionary.DictionaryCategory:SetStatus", Group = "DictionaryCategory")]
    [Description("设置系统字典类别启/禁用状态")]
    [Produces(typeof(SetStatusDictionaryCategoryRequest))]
    public virtual Task SetStatusAsync(SetStatusDictionaryCategoryRequest request,CancellationToken cancellationToken = default)
    {
        // Same pattern as SetAsync, but for the enable/disable status topic; only the status
        // request is forwarded.
        return ExecuteAsync(service => service.SetStatusAsync(request,cancellationToken));
    }
        

    /// <summary>
    /// 同步系统字典类别
    /// </summary>
    /// <param name="request">同步字典类别请求类，包含远程 URL 和本地保存的字典类别字段与请求类型</param>
    /// <param name="cancellationToken">取消任务</param>
    [CapSubscribe("RenneVik.Dictionary.DictionaryCategory:Sync", Group = "DictionaryCategory")]
    [DisplayName("同步系统字典类别")]
    [Produces(typeof(SyncRequest<SetDictionaryCategoryRequest>))]
    public virtual Task SyncAsync(SyncRequest<SetDictionaryCategoryRequest> request,CancellationToken cancellationToken = default)
    {
        // The SyncRequest wrapper is passed through as a whole, so any remote fetching or field
        // mapping happens inside the service, not here.
        return ExecuteAsync(service => service.SyncAsync(request,cancellationToken));
    }

    /// <summary>
    /// 删除系统字典类别
    /// </summary>
    /// <param name="request">系统字典类别唯一编号</param>
    /// <param name="cancellationToken">取消任务令牌</param>
    /// <returns>返回布尔值表示是否删除成功</returns>
    [CapSubscribe("RenneVik.Dictionary.DictionaryCategory:Delete", Group = "DictionaryCategory")]
    [Description("删除系统字典类别")]
    [Produces(typeof(KeyDictionaryCategoryRequest))]
    public virtual Task DeleteAsync(KeyDictionaryCategoryRequest request,CancellationToken cancellationToken = default)
    {
        // The handler returns the service call's Task without awaiting it here, so a failure in
        // the delete surfaces through that Task to the CAP consumer.
        return ExecuteAsync(service => service.DeleteAsync(request,cancellationToken));
    }
}

/*
 * Listens for the Enum:ToDictionary message and hands an IEnumService call through the inherited
 * ExecuteAsync, which got its scope factory from the constructor.
 */
using DotNetCore.CAP;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace RenneVik.Dictionary.Service;

/// <summary>
/// 系统字典值订阅服务类
/// </summary>
[DisplayName("系统字典值订阅服务类")]
public class EnumSubscriberService : BaseCapSubscribe<IEnumService>, IEnumSubscriberService
{
    /// <summary>
    /// 构造函数
    /// </summary>
    public EnumSubscriberService(IServiceScopeFactory scopeFactory) : base(scopeFactory)
    {
    }

    [Description("将枚举转字典")]
    [CapSubscribe("RenneVik.Dictionary.Enum:ToDictionary", Group = "DictionaryItem")]
    public virtual Task ToDictionaryAsync(CancellationToken cancellationToken = default)
    {
        // The message has no payload, so only the cancellation token is forwarded. The handler
        // shares the DictionaryItem consumer group with the dictionary-value subscriber.
        return ExecuteAsync(service => service.ToDictionaryAsync(cancellationToken));
    }
}

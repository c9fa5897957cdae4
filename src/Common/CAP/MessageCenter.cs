using RenneVik.Request;

namespace RenneVik.CAP;

/// <summary>
/// 消息中心
/// </summary>
public static class MessageCenter
{
    /// <summary>
    /// 在事件 <paramref name="eventId"/> 上发布同步结果
    /// </summary>
    public static Task PublishSyncResultAsync(string eventId, SyncResult syncResult, CancellationToken cancellationToken = default) =>
        App.GetService<ICapPublisher>()!.PublishAsync(eventId, syncResult, cancellationToken: cancellationToken);
}

/*
 * Base for CAP subscribers: each call resolves the service from a new async scope that is disposed
 * after the action, so scoped services last for one message only.
 */
namespace RenneVik.CAP;

/// <summary>
/// CAP 订阅基类：在新的服务范围中调用服务
/// </summary>
public abstract class BaseCapSubscribe<TService>(IServiceScopeFactory scopeFactory) : ICapSubscribe where TService : notnull
{
    /// <summary>
    /// 在新的服务范围中解析服务并执行调用，异常交给 CAP 处理
    /// </summary>
    protected async Task ExecuteAsync(Func<TService, Task> action)
    {
        await using var scope = scopeFactory.CreateAsyncScope();
        await action(scope.ServiceProvider.GetRequiredService<TService>());
    }
}

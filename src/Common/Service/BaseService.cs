namespace RenneVik.Service;

/// <summary>
/// 服务基类，作为动态 API 控制器对外提供接口
/// </summary>
public abstract class BaseService : IDynamicApiController
{
    protected BaseService(IServiceProvider provider)
    {
    }
}

/*
 * Exposes create, read, update, status, delete and sync operations for dictionary categories over
 * a SqlSugar repository. SetAsync and SyncAsync both choose between the private AddAsync and
 * UpdateAsync by checking whether a positive Id already exists. Both helpers reject a Name or Code
 * that another row already uses. DeleteAsync removes a category and then its items through
 * IDictionaryItemService, and SyncAsync reuses DeleteAsync for deletion requests. SyncAsync
 * reports successful outcomes through MessageCenter when the request names a result event.
 */
using RenneVik.CAP;
using RenneVik.Dictionary.Request;
using RenneVik.Dictionary.Response;
using RenneVik.Enums;
using RenneVik.Request;

namespace RenneVik.Dictionary.Service;

/// <summary>
/// 系统字典类别服务类
/// </summary>
[DisplayName("系统字典类别服务类")]
[AllowAnonymous]
[ApiDescriptionSettings("Dictionary", Module = "dict", Order = 430)]
public partial class DictionaryCategoryService : BaseService, IDictionaryCategoryService
{
    private readonly ISqlSugarRepository<DictionaryCategory> _repository;
    private readonly IDictionaryItemService _dictionaryItemService;
    /// <summary>
    /// Resolved with GetService, so it is null when no ICapPublisher is registered in the
    /// container.
    /// </summary>
    private readonly ICapPublisher _publisher;

    public DictionaryCategoryService(IServiceProvider provider, ISqlSugarRepository<DictionaryCategory> repository, IDictionaryItemService dictionaryItemService) : base(provider)
    {
        _repository = repository;
        _dictionaryItemService = dictionaryItemService;
        _publisher = provider.GetService<ICapPublisher>();
    }

    /// <summary>
    /// 获取系统字典类别分页列表
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "page"), HttpPost]
    [DisplayName("获取系统字典类别分页列表")]
    public virtual async Task<IPagedList<DictionaryCategoryItemResponse>> PageAsync(PageDictionaryCategoryRequest request, CancellationToken cancellationToken = default)
    {
        // Each filter applies only when the trimmed text is non-blank, and it keeps rows whose
        // field contains that text. Rows sort by Order and then by Code before the request's
        // paging is applied.
        return await _repository.AsQueryable()
                                .WhereIF(!string.IsNullOrWhiteSpace(request.Code?.Trim()), u => u.Code.Contains(request.Code))
                                .WhereIF(!string.IsNullOrWhiteSpace(request.Name?.Trim()), u => u.Name.Contains(request.Name))
                                .OrderBy(u => new { u.Order, u.Code })
                                .ToPagedListAsync<DictionaryCategory, DictionaryCategoryItemResponse>(request, cancellationToken);
    }

    /// <summary>
    /// 获取系统字典类别列表
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "list"), HttpPost]
    [DisplayName("获取系统字典类别列表")]
    public virtual async Task<IEnumerable<DictionaryCategoryItemResponse>> GetListAsync(ListDictionaryCategoryRequest request, CancellationToken cancellationToken = default)
    {
        // Uses the same filters and ordering as PageAsync, but returns every matching row without
        // paging.
        return await _repository.AsQueryable()
                                .WhereIF(!string.IsNullOrWhiteSpace(request.Code?.Trim()), u => u.Code.Contains(request.Code))
                                .WhereIF(!string.IsNullOrWhiteSpace(request.Name?.Trim()), u => u.Name.Contains(request.Name))
                                .OrderBy(u => new { u.Order, u.Code })
                                .Select<DictionaryCategoryItemResponse>().ToListAsync(cancellationToken);
    }

    /// <summary>
    /// 获取单条系统字典类别对象实例
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Get"), HttpGet]
    [DisplayName("获取单条系统字典类别对象实例")]
    public virtual async Task<DictionaryCategoryResponse> GetAsync([FromQuery] KeyDictionaryCategoryRequest request, CancellationToken cancellationToken = default)
    {
        // Filters by the requested Id and projects the row straight to the response type in one
        // query.
        return await _repository.AsQueryable().Where(x => x.Id == request.Id).Select<DictionaryCategoryResponse>().FirstAsync(cancellationToken);
    }

    /// <summary>
    /// 设置系统字典类别
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Set"), HttpPost]
    [DisplayName("设置系统字典类别")]
    public virtual async Task<bool> SetAsync(SetDictionaryCategoryRequest request, CancellationToken cancellationToken = default)
    {
        // An Id of zero or less always means insert. A positive Id means update only if that row
        // exists, so an unknown positive Id also goes to AddAsync.
        var exist = request.Id > 0;
        if (exist)
        {
            exist = await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);
        }
        // Only the success flag of AddAsync is returned here; the new Id is dropped.
        return exist ? await UpdateAsync(request, cancellationToken) : (await AddAsync(request, cancellationToken)).Item1;
    }

    /// <summary>
    /// 设置系统字典类别启/禁用状态
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "SetStatus"), HttpPost]
    [DisplayName("设置系统字典类别启/禁用状态")]
    public virtual async Task<bool> SetStatusAsync(SetStatusDictionaryCategoryRequest request, CancellationToken cancellationToken = default)
    {
        var result = false;
        // A missing Id leaves result false instead of throwing, unlike DeleteAsync.
        var item = await _repository.AsQueryable().FirstAsync(x => x.Id == request.Id, cancellationToken);
        if (item.HasVal())
        {
            // The loaded entity is written back with only IsDisabled changed, and
            // IgnoreColumns(true, ...) leaves null-valued columns out of the update.
            var count = await _repository.AsUpdateable(item)
                                         .ReSetValue(x => { x.IsDisabled = request.IsDisabled; })
                                         .IgnoreColumns(true, false, false)
                                         .ExecuteCommandAsync(cancellationToken);
            result = count > 0;
        }
        return result;
    }

    /// <summary>
    /// 同步系统字典类别
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [NonAction]
    [DisplayName("同步系统字典类别")]
    public virtual async Task<bool> SyncAsync(SyncRequest<SetDictionaryCategoryRequest> request, CancellationToken cancellationToken = default)
    {
        // Starts as a failure, so a request that matches neither branch below, such as one with no
        // delete flag and no data, reports failure and returns false.
        var syncResult = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);

        // A delete needs a positive BusinessId; with BusinessId zero the request falls through to
        // the data branch. DeleteAsync throws when the row is missing, so that exception leaves
        // SyncAsync instead of becoming a failed result.
        if (request.IsDeleted && request.BusinessId > 0)
        {
            // 删除数据
            syncResult = await DeleteAsync(new() { Id = request.BusinessId }) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                                                                              : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        else if (request.Data.HasVal())
        {
            // A positive BusinessId overrides any Id carried in the data. For example, Data.Id 3
            // with BusinessId 8 targets row 8.
            if (request.BusinessId > 0)
            {
                // 需要强制使用请求参数设置 Id
                request.Data.Id = request.BusinessId;
            }
            // Follows the same upsert rule as SetAsync: update only when the positive Id already
            // exists.
            var exist = request.Data.Id > 0;
            if (exist)
            {
                exist = await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
            }
            if (exist)
            {
                syncResult = (await UpdateAsync(request.Data, cancellationToken)) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                                                                                  : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else
            {
                var result = await AddAsync(request.Data, cancellationToken);
                // The generated Id is written back before the result is built, so the success
                // result carries the new BusinessId instead of zero.
                if (result.Item1)
                {
                    // 回写数据业务Id
                    request.BusinessId = result.Item2;
                }
                syncResult = result.Item1 ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                                          : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
        }

        // Only successes with a non-blank ResultEventId are published and return true. Failures
        // are never published and return false.
        if (syncResult is not null && syncResult.SyncStatus.In(SyncStatus.Success) && !string.IsNullOrWhiteSpace(request.ResultEventId))
        {
            await MessageCenter.PublishSyncResultAsync(request.ResultEventId, syncResult, cancellationToken);
            return true;
        }
        return false;
    }

    /// <summary>
    /// 删除系统字典类别
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Delete"), HttpDelete]
    [DisplayName("删除系统字典类别")]
    public virtual async Task<bool> DeleteAsync([FromQuery] KeyDictionaryCategoryRequest request, CancellationToken cancellationToken = default)
    {
        // A missing category raises D1002 instead of returning false.
        var data = await _repository.AsQueryable().FirstAsync(x => x.Id == request.Id, cancellationToken);
        if (data.IsNull())
        {
            throw Oops.Oh(ErrorCode.D1002);
        }
        // Child items are removed only after the category itself is removed, and the returned flag
        // becomes the result of the child deletion. The category removal is not undone here if
        // that call returns false.
        var result = await _repository.FakeDeleteAsync(data) > 0;
        if (result)
        {
            // 删除关联的孩子
            result = await _dictionaryItemService.DeleteAsync(request.Id, cancellationToken);
        }
        return result;
    }

    /// <summary>
    /// 新增系统字典类别
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<(bool, long)> AddAsync(SetDictionaryCategoryRequest request, CancellationToken cancellationToken = default)
    {
        // A null request raises D1000 before any mapping.
        if (request is null)
        {
            throw Oops.Oh(ErrorCode.D1000);
        }
        var result = false;
        var item = request.Adapt<DictionaryCategory>();
        if (item.HasVal())
        {
            // Rejects with D3001 if any existing row shares either the Name or the Code. For
            // example, a new category with a new Code but an existing Name is still refused.
            var exist = await _repository.IsAnyAsync(x => x.Name == item.Name || x.Code == item.Code, cancellationToken);
            if (exist) throw Oops.Oh(ErrorCode.D3001);
            if (await _repository.InsertAsync(item, cancellationToken))
            {
                // Success also requires the entity's Id to be positive after the insert, since
                // that Id is what gets returned.
                result = item.Id > 0;
            }
        }
        // Returns (false, 0) on any failure, so callers can rely on the Id only when the flag is
        // true.
        return (result, result ? item.Id : 0);
    }

    /// <summary>
    /// 更新系统字典类别
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<bool> UpdateAsync(SetDictionaryCategoryRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
        {
            throw Oops.Oh(ErrorCode.D1000);
        }
        var item = request.Adapt<DictionaryCategory>();
        var result = false;
        if (item.HasVal())
        {
            // The duplicate check excludes the row's own Id. Resaving row 5 with its own Code
            // passes, but taking a Code used by row 7 raises D3001.
            var exist = await _repository.IsAnyAsync(x => (x.Name == item.Name || x.Code == item.Code) && x.Id != item.Id, cancellationToken);
            if (exist) throw Oops.Oh(ErrorCode.D3001);
            // Null properties of the mapped request are left out of the update, so those fields
            // keep their stored values. The update counts as successful when the command affects
            // at least one row.
            result = await _repository.AsUpdateable(item).IgnoreColumns(true, false, false).ExecuteCommandAsync(cancellationToken) > 0;
        }
        return result;
    }
}

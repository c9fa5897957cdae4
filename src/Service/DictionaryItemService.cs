/*
 * Serves system dictionary values as HTTP endpoints and as non-action methods for other modules,
 * reading and writing through SqlSugar repositories. List and page queries share the same optional
 * filters and sort by Order, then Code. Every insert or update from Set and Sync goes through the
 * private AddAsync/UpdateAsync pair. Both reject a name or code that is already used within the
 * same category. SyncAsync replays an incoming sync record as a delete, update or insert. It
 * publishes a result event only when that step succeeds. Deletes go through FakeDeleteAsync or by
 * setting IsDeleted, not by removing rows.
 */
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;

using RenneVik.CAP;

using Mapster;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using SqlSugar;

using System.ComponentModel;

using RenneVik.DataAccess.SqlSugar;
using RenneVik.Dictionary.DataEntity;
using RenneVik.Dictionary.Request;
using RenneVik.Dictionary.Response;
using RenneVik.Enums;
using RenneVik.Request;
using RenneVik.Service;

namespace RenneVik.Dictionary.Service;

/// <summary>
/// 系统字典值服务类。
/// </summary>
[DisplayName("系统字典值服务类")]
[ApiDescriptionSettings("Dictionary", Module = "dict", Order = 420)]
[AllowAnonymous]
public class DictionaryItemService : BaseService, IDictionaryItemService
{
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Target of all item reads and writes; the category repository below is only used as the left
    /// side of the join in the listByCategory query.
    /// </summary>
    private readonly ISqlSugarRepository<DictionaryItem> _repository;
    private readonly ISqlSugarRepository<DictionaryCategory> _repositoryCategory;
    public DictionaryItemService(IServiceProvider provider,
        ISqlSugarRepository<DictionaryItem> repository,
        ISqlSugarRepository<DictionaryCategory> repositoryCategory)
        : base(provider)
    {
        _serviceProvider = provider;
        _repository = repository;
        _repositoryCategory = repositoryCategory;
    }

    /// <summary>
    /// 获取系统字典值分页列表。
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("获取系统字典值分页列表")]
    [ApiDescriptionSettings(Name = "page")]
    [HttpPost]
    public virtual async Task<IPagedList<DictionaryItemResponse>> PageAsync(PageDictionaryItemRequest request,
        CancellationToken cancellationToken = default)
    {
        // Each WhereIF adds its predicate only when its condition holds, so CategoryId 0 spans all
        // categories and blank or whitespace-only text filters are skipped. Name, Code and Value
        // match as substrings, and ToPagedListAsync pages with the request's settings and maps
        // rows to DictionaryItemResponse.
        return await _repository.AsQueryable()
            .WhereIF(request.CategoryId > 0, u => u.CategoryId == request.CategoryId)
            .WhereIF(!string.IsNullOrWhiteSpace(request.Name?.Trim()), u => u.Name.Contains(request.Name!))
            .WhereIF(!string.IsNullOrWhiteSpace(request.Code?.Trim()), u => u.Code.Contains(request.Code!))
            .WhereIF(!string.IsNullOrWhiteSpace(request.Value?.Trim()), u => u.Value.Contains(request.Value!))
            .OrderBy(u => new { u.Order, u.Code })
            .ToPagedListAsync<DictionaryItem, DictionaryItemResponse>(request, cancellationToken);
    }

    /// <summary>
    /// 获取系统字典值列表。
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [AllowAnonymous]
    [DisplayName("获取系统字典值列表")]
    [ApiDescriptionSettings(Name = "list")]
    [HttpPost]
    public virtual async Task<IEnumerable<DictionaryItemResponse>> GetListAsync(ListDictionaryItemRequest request, CancellationToken cancellationToken = default)
    {
        // Same filters and ordering as PageAsync, but every matching row is returned in one list
        // with no paging.
        return await _repository.AsQueryable()
            .WhereIF(request.CategoryId > 0, u => u.CategoryId == request.CategoryId)
            .WhereIF(!string.IsNullOrWhiteSpace(request.Name?.Trim()), u => u.Name.Contains(request.Name!))
            .WhereIF(!string.IsNullOrWhiteSpace(request.Code?.Trim()), u => u.Code.Contains(request.Code!))
            .WhereIF(!string.IsNullOrWhiteSpace(request.Value?.Trim()), u => u.Value.Contains(request.Value!))
            .OrderBy(u => new { u.Order, u.Code })
            .Select<DictionaryItemResponse>().ToListAsync(cancellationToken);
    }

    /// <summary>
    /// 获取单条系统字典值对象实例。
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Get")]
    [HttpGet]
    [DisplayName("获取单条系统字典值对象实例")]
    public virtual Task<DictionaryResponse> GetAsync([FromQuery] KeyDictionaryItemRequest request, CancellationToken cancellationToken = default)
    {
        // When no row has the given Id, SqlSugar's FirstAsync yields null rather than throwing.
        return _repository.AsQueryable().Where(x => x.Id == request.Id).Select<DictionaryResponse>()
            .FirstAsync(cancellationToken);
    }

    /// <summary>
    /// 设置系统字典值。
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Set")]
    [HttpPost]
    [DisplayName("设置系统字典值")]
    public virtual async Task<bool> SetAsync(SetDictionaryItemRequest request, CancellationToken cancellationToken = default)
    {
        // A positive Id means an existing row is edited. Otherwise a new one is inserted and the
        // generated Id is dropped, since callers only get a success flag.
        if (request.Id > 0)
        {
            return await UpdateAsync(request, cancellationToken);
        }

        var (succ, _) = await AddAsync(request, cancellationToken);
        return succ;
    }

    /// <summary>
    /// 设置系统字典值启/禁用状态。
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "SetStatus")]
    [HttpPost]
    [DisplayName("设置系统字典值启/禁用状态")]
    public virtual async Task<bool> SetStatusAsync(SetStatusDictionaryItemRequest request, CancellationToken cancellationToken = default)
    {
        var result = false;
        // A missing row makes this return false instead of throwing, unlike DeleteAsync.
        var entity = await _repository.AsQueryable().FirstAsync(x => x.Id == request.Id, cancellationToken);
        if (entity.HasVal())
        {
            // ReSetValue writes the new IsDisabled onto the loaded entity. IgnoreColumns(true)
            // leaves null-valued columns out of the UPDATE statement.
            var row = await _repository.AsUpdateable(entity).ReSetValue(x => x.IsDisabled = request.IsDisabled)
              .IgnoreColumns(true).ExecuteCommandAsync(cancellationToken);
            result = row > 0;
        }

        return result;
    }

    /// <summary>
    /// 同步系统字典值。
    /// </summary>
    /// <returns></returns>
    [NonAction]
    [DisplayName("同步系统字典值")]
    public virtual async Task<bool> SyncAsync(SyncRequest<SetDictionaryItemRequest> request, CancellationToken cancellationToken = default)
    {
        // Starts as a failure result so that any branch not taken, such as a delete flag with no
        // BusinessId and no data, ends as failure.
        var result = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        // BusinessId is used as the local item Id. DeleteAsync throws when that row is absent, so
        // the exception escapes this method instead of producing a failure result.
        if (request.IsDeleted && request.BusinessId > 0)
        {
            result = await DeleteAsync(new KeyDictionaryItemRequest { Id = request.BusinessId })
                ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        else if (request.Data.HasVal())
        {
            if (request.BusinessId > 0)
            {
                // A BusinessId from the sync record overrides whatever Id the payload carries.
                request.Data.Id = request.BusinessId;
            }
            var hasId = request.Data.Id > 0;
            if (hasId)
            {
                // An Id is only trusted if the row exists here. For example, Data.Id 42 with no
                // row 42 falls through to the insert branch.
                hasId = await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
            }
            if (hasId)
            {
                result = await UpdateAsync(request.Data, cancellationToken)
                    ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                    : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else
            {
                var (succ, id) = await AddAsync(request.Data, cancellationToken);
                if (succ)
                {
                    // Stores the newly generated Id so the published result and the caller's
                    // request both carry the local key.
                    request.BusinessId = id;
                }
                result = succ ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
        }

        // Returns true only for a successful sync that also has a ResultEventId. A successful sync
        // without one still returns false, and nothing is published.
        if (result is { SyncStatus: SyncStatus.Success } && !string.IsNullOrWhiteSpace(request.ResultEventId))
        {
            await MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);
            return true;
        }

        return false;
    }

    /// <summary>
    /// 删除系统字典值。
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Delete")]
    [HttpDelete]
    [DisplayName("删除系统字典值")]
    public virtual async Task<bool> DeleteAsync([FromQuery] KeyDictionaryItemRequest request, CancellationToken cancellationToken = default)
    {
        // Guards against a null query-bound request before its Id is read.
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.Exception);
        }

        var entity = await _repository.AsQueryable().FirstAsync(x => x.Id == request.Id, cancellationToken);
        if (!entity.HasVal())
        {
            // A missing Id raises B0005 rather than returning false.
            throw Oops.Oh(ErrorCode.B0005);
        }

        // Success is judged only by FakeDeleteAsync reporting at least one affected row.
        var row = await _repository.FakeDeleteAsync(entity, cancellationToken);
        return row > 0;
    }

    /// <summary>
    /// 获取系统字典值列表。
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "listByCategory")]
    [HttpGet]
    [DisplayName("获取系统字典值列表")]
    public virtual async Task<IEnumerable<DictionaryItemResponse>> GetListAsync([FromQuery] GetListByCategoryRequest request, CancellationToken cancellationToken = default)
    {
        // Joins categories to their items and filters by exact category Code, unlike the substring
        // filters above. A null IsDisabled returns both enabled and disabled items. The projection
        // is spelled out because item Order and Notes map to OrderNo and Remark.
        return await _repositoryCategory.AsQueryable().InnerJoin<DictionaryItem>((u, a) => u.Id == a.CategoryId)
        .WhereIF(request != null && !string.IsNullOrWhiteSpace(request.Code), u => u.Code == request.Code)
        .WhereIF(request.IsDisabled.HasValue, (u, a) => a.IsDisabled == request.IsDisabled)
        .OrderBy((u, a) => new { a.Order, a.Code })
        .Select<DictionaryItemResponse>((u, a) => new DictionaryItemResponse()
        {
            Id = a.Id,
            CategoryId = a.CategoryId,
            Name = a.Name,
            Value = a.Value,
            Code = a.Code,
            TagType = a.TagType,
            StyleSetting = a.StyleSetting,
            ClassSetting = a.ClassSetting,
            OrderNo = a.Order,
            Remark = a.Notes,
            ExtData = a.ExtData,
            IsDisabled = a.IsDisabled,
            CreateBy = a.CreateBy,
            CreateTime = a.CreateTime,
            ModifyBy = a.ModifyBy,
            ModifyTime = a.ModifyTime,
            IsDeleted = a.IsDeleted,
        }).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// 新增系统字典值。
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<(bool Succ, long Id)> AddAsync(SetDictionaryItemRequest request,
        CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.Exception);
        }

        // Mapster copies the request onto a new entity, including any Id it holds.
        var item = request.Adapt<DictionaryItem>();
        var result = false;
        if (item.HasVal())
        {
            // An item counts as a duplicate when it shares the same category and either the same
            // Name or the same Code. For example, if category 3 already holds Name "A", Code "X",
            // then adding Name "B", Code "X" throws B0043.
            var exists = await _repository.IsAnyAsync(x => x.CategoryId == item.CategoryId && (x.Name == item.Name || x.Code == item.Code),
               cancellationToken);
            if (exists)
            {
                throw Oops.Oh(ErrorCode.B0043);
            }

            //新增
            if (await _repository.InsertAsync(item, cancellationToken))
            {
                // Insertion only counts as success when the entity comes back with a positive Id.
                result = item.Id > 0;
            }
        }

        // The Id is reported as 0 whenever the insert did not succeed.
        return (result, result ? item.Id : 0);
    }

    /// <summary>
    /// 修改系统字典值。
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<bool> UpdateAsync(SetDictionaryItemRequest request,
    CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.Exception);
        }

        var item = request.Adapt<DictionaryItem>();
        var result = false;
        if (item.HasVal())
        {
            // Same duplicate rule as AddAsync, but the row being edited is excluded, so saving an
            // item with its own unchanged name or code passes.
            var exists = await _repository.IsAnyAsync(x => x.CategoryId == item.CategoryId && (x.Name == item.Name || x.Code == item.Code) && x.Id != item.Id,
               cancellationToken);
            if (exists)
            {
                throw Oops.Oh(ErrorCode.B0043);
            }

            // Null request fields are left out of the UPDATE, so they keep their stored values
            // instead of being cleared.
            result = await _repository.AsUpdateable(item).IgnoreColumns(true).ExecuteCommandAsync(cancellationToken) > 0;
        }
        return result;
    }

    #region 业务模块单独调用的接口        

    /// <summary>
    /// 根据字典类型Id删除字典值。
    /// </summary>
    /// <param name="categoryId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [NonAction]
    [DisplayName("根据字典类型Id删除字典值")]
    public virtual async Task<bool> DeleteAsync(long categoryId, CancellationToken cancellationToken = default)
    {
        // A category with no items counts as success, since there is nothing to delete.
        var result = true;
        var exists = await _repository.IsAnyAsync(x => x.CategoryId == categoryId, cancellationToken);
        if (exists)
        {
            // One bulk UPDATE marks every item of the category deleted. Only IsDeleted, ModifyTime
            // and ModifyBy are written, and SqlSugar's diff-log event is raised for the change.
            var row = await _repository.AsUpdateable().ReSetValue(x => { x.IsDeleted = true; })
            .IgnoreColumns(true).EnableDiffLogEvent().UpdateColumns(x => new { x.IsDeleted, x.ModifyTime, x.ModifyBy }).Where(x => x.CategoryId == categoryId).ExecuteCommandAsync(cancellationToken);
            result = row > 0;
        }
        return result;
    }

    /// <summary>
    /// 获取系统字典值列表。
    /// </summary>
    /// <returns></returns>
    [DisplayName("获取系统字典值列表")]
    [NonAction]
    public virtual async Task<IEnumerable<DictionaryItemResponse>> GetListAsync(long categoryId = 0, CancellationToken cancellationToken = default)
    {
        // A categoryId of 0 or less returns the items of all categories, in the same
        // Order-then-Code sequence as the other lists.
        return await _repository.AsQueryable()
            .WhereIF(categoryId > 0, u => u.CategoryId == categoryId).OrderBy(u => new { u.Order, u.Code }).Select<DictionaryItemResponse>().ToListAsync(cancellationToken);
    }
    #endregion
}

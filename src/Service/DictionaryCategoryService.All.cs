/*
 * Serves all dictionary categories in one anonymous GET, each loaded with its Children and mapped
 * to a response whose child list is ordered by Order, then by Code.
 */
using RenneVik.Dictionary.Response;

namespace RenneVik.Dictionary.Service;

public partial class DictionaryCategoryService
{
    /// <summary>
    /// 获取全部系统字典类别及其字典项
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [AllowAnonymous]
    [ApiDescriptionSettings(Name = "all"), HttpGet]
    [DisplayName("获取系统字典类别分页列表")]
    public virtual async Task<IEnumerable<DictionaryCategoryItemResponse>> AllAsync(CancellationToken cancellationToken = default)
    {
        return await _repository.AsQueryable()
                                .Includes(x => x.Children)
                                .Select(x => ToResponse(x))
                                .ToListAsync(cancellationToken);
    }

    private DictionaryCategoryItemResponse ToResponse(DictionaryCategory item)
    {
        if (item is null)
        {
            return null;
        }
        var result = item.Adapt<DictionaryCategoryItemResponse>();
        // Adapt ignores Children on the response type, so it is filled here; the ordering and
        // mapping are deferred and run only when the result is enumerated.
        result.Children = item.Children.OrderBy(y => y.Order).ThenBy(y => y.Code).Select(y => y.Adapt<DictionaryCategoryItemResponse>());
        return result;
    }
}

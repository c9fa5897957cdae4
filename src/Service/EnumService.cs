/*
 * Finds enum types that carry DictionaryAttribute, exposes their members through API queries, and
 * writes them into the dictionary tables. GetEnumTypesAsync chooses the enums by assembly name and
 * turns each one into an EnumTypeResponse through GetEnumDescriptionAsync. ToDictionaryAsync uses
 * that list to load the DictionaryCategory rows whose Code equals an enum type name, together with
 * their items. GetUpdatedDicts renames those categories, refreshes matching items and builds items
 * for newly added enum members. GetNewDictionaries builds categories and items for enums that have
 * no category yet, and all of the writes run in a single transaction.
 */
using RenneVik.Dictionary.Request;
using RenneVik.Dictionary.Response;
using RenneVik.Dictionary.DataEntity;
using Furion.DynamicApiController;

namespace RenneVik.Dictionary.Service;

/// <summary>
/// 枚举转字典服务
/// </summary>
[ApiDescriptionSettings("Dictionary", Module = "dict", Order = 440)]
public class EnumService : BaseService, IEnumService
{
    /// <summary>
    /// Read once in the constructor; only EntityAssemblyNames is used, to filter which assemblies
    /// contribute enums.
    /// </summary>
    private readonly EnumOptions _enumOptions;
    /// <summary>
    /// Not queried directly; ToDictionaryAsync works on a CopyNew of it so that its transaction
    /// runs on that copy.
    /// </summary>
    private readonly ISqlSugarClient _sqlSugarClient;
    /// <summary>
    /// 排序偏移值（当枚举值从0开始时，排序值为枚举值+偏移值）
    /// </summary>
    private const int OrderOffset = 10;
    /// <summary>
    /// 默认标签类型
    /// </summary>
    private const string DefaultTagType = "info";

    /// <summary>
    /// 初始化枚举服务类型的新实例
    /// </summary>
    /// <param name="provider">服务提供者</param>
    /// <param name="enumOptions">枚举配置选项</param>
    /// <param name="sqlSugarClient">SqlSugar数据库客户端</param>
    public EnumService(IServiceProvider provider,
                            IOptions<EnumOptions> enumOptions, 
                            ISqlSugarClient sqlSugarClient) : base(provider) 
    {
        // Options are read once at construction, so later changes to EnumOptions are not seen by
        // this instance.
        _enumOptions = enumOptions.Value;
        _sqlSugarClient = sqlSugarClient;
    }

    /// <inheritdoc/>
    [DisplayName("获取所有枚举类型")]
    public async Task<IEnumerable<EnumTypeResponse>> GetEnumTypesAsync(CancellationToken cancellationToken = default)
    {
        // An assembly qualifies if its name equals an entry or contains one as a substring; for
        // example "RenneVik." matches "RenneVik.Dictionary".
        var assemblyNames = _enumOptions.EntityAssemblyNames;
        if (!assemblyNames.HasVal())
        {
            // When HasVal reports no configured names, the "RenneVik." prefix is used, so only
            // assemblies whose names contain it are scanned.
            assemblyNames = ["RenneVik."];
        }
        //和开发者框架 EnumUtility中查询的方法不同，不需要判断是否有description 特性
        var enumTypes = App.EffectiveTypes.Where(t => t.IsEnum
                                                && t.IsDefined(typeof(DictionaryAttribute),true)
                                                && (assemblyNames.Contains(t.Assembly.GetName().Name) || assemblyNames.Any(name => t.Assembly.GetName().Name.Contains(name)))
                                                && (t.GetCustomAttributes(typeof(ErrorCodeTypeAttribute), false).Length == 0))
                                    .OrderBy(u => u.Name)
                                    .ThenBy(u => u.FullName)
                                    .ToList();
        // The types are already sorted by Name and then FullName, and this list keeps that order
        // for the response.
        IList<EnumTypeResponse> result = [];


        foreach (var type in enumTypes)
        {
            // Each description is awaited one after another, so results stay in the sorted type
            // order.
            result.Add(await GetEnumDescriptionAsync(type, cancellationToken));
        }

        return result;
    }

    /// <inheritdoc/>
    [DisplayName("通过枚举类型获取枚举值集合")]
    public Task<IEnumerable<EnumEntity>> GetEnumDataListAsync([FromQuery] EnumRequest request, CancellationToken cancellationToken = default)
    {
        // The match uses only the simple type Name, so if two dictionary enums in different
        // namespaces share a name, the first one in EffectiveTypes is used.
        var t = App.EffectiveTypes.FirstOrDefault(u => u.IsEnum
                                                      && u.IsDefined(typeof(DictionaryAttribute), true)
                                                      && u.Name == request.EnumName);
        // This covers the case where no type matched: t is null and error D2105 is thrown.
        if (t is not {IsEnum: true })
        {
            throw Oops.Oh(ErrorCode.D2105);
        }

        return Task.FromResult(t.EnumToList());
    }

    /// <inheritdoc/>
    [DisplayName("通过实体的字段名获取相关枚举值集合")]
    public Task<IEnumerable<EnumEntity>> GetEnumDataListByFieldAsync([FromQuery] QueryEnumDataRequest request,
        CancellationToken cancellationToken = default)
    {
        // Looks for any type, not just enums, that carries DictionaryAttribute and has the given
        // name; if none is found, D2106 is thrown.
        var entityType = App.EffectiveTypes.FirstOrDefault(u => u.IsDefined(typeof(DictionaryAttribute), true)
                                                        && u.Name == request.EntityName) ?? throw Oops.Oh(ErrorCode.D2106);
        var proInfo = entityType.GetProperties().FirstOrDefault(u => u.Name == request.FieldName);
        // Throws D2105 both when no property has the given field name and when the property's type
        // is not an enum.
        if (proInfo?.PropertyType is not { IsEnum: true }) throw Oops.Oh(ErrorCode.D2105);
        return Task.FromResult(proInfo.PropertyType.EnumToList());
    }

    /// <summary>
    /// 获取枚举描述
    /// </summary>
    /// <remarks>
    /// <br />描述优先级：取 <see cref="DescriptionAttribute.Description"/>，默认为枚举名。
    /// </remarks>
    /// <param name="type">枚举类型。</param>
    /// <param name="cancellationToken">取消任务 <see cref="CancellationToken"/></param>
    /// <returns><see cref="EnumTypeResponse"/></returns>
    private Task<EnumTypeResponse> GetEnumDescriptionAsync(Type type,
        CancellationToken cancellationToken = default)
    {
        var describe = type.Name;
        var descriptionAttributes = type.GetCustomAttributes(typeof(DescriptionAttribute), false);
        // Only the first DescriptionAttribute is used; if none exists, the type name serves as
        // both TypeDescribe and TypeRemark.
        if(descriptionAttributes.Length > 0) describe = ((DescriptionAttribute[])descriptionAttributes)[0].Description;
        return Task.FromResult(new EnumTypeResponse
        {
            //取描述信息
            TypeDescribe = describe,
            //传类型名
            TypeName = type.Name,
            TypeRemark = describe,
            EnumEntities = type.EnumToList()
        });
    }

    /// <inheritdoc/>
    [NonAction]
    public async Task<bool> ToDictionaryAsync(CancellationToken cancellationToken = default)
    {
        var result = false;
        // The transaction below is begun, committed or rolled back on this copy rather than on the
        // injected client.
        var db = _sqlSugarClient.CopyNew();
        var enumTypeList = await GetEnumTypesAsync();
        var enumCodeList = enumTypeList.Select(u => u.TypeName);
        // Builds a condition that pairs each category's Code with a value from enumCodeList;
        // BulkListQuery applies it to fetch the existing categories together with their Children.
        var expression = Expressionable.Create<DictionaryCategory, SingleColumnEntity<string>>()
                                       .And((t1, t2) => t1.Code == t2.ColumnName).ToExpression();

        var entities = await db.Queryable<DictionaryCategory>()
                               .Includes(t1 => t1.Children)
                               .BulkListQuery(expression, enumCodeList, cancellationToken);
        // This sequence is deferred, so it is evaluated again on every Contains call in the two
        // partitions below.
        var updatedEnumCodes = entities.Select(u => u.Code);
        //需要更新的枚举
        var updatedEnumType = enumTypeList.Where(u => updatedEnumCodes.Contains(u.TypeName)).ToList();
        // ToDictionary throws if two loaded categories share the same Code.
        var categories = entities.ToDictionary(u => u.Code, u => u);

        var (updatedCategories, updatedDictionaryItems, newDictionaryItems) =
            GetUpdatedDicts(updatedEnumType, categories);

        //需要新增的枚举
        var addEnumType = enumTypeList.Where(u => !updatedEnumCodes.Contains(u.TypeName)).ToList();
        //新增字典
        var (newCategories, newDictionaries) = GetNewDictionaries(addEnumType);

        // Set only after BeginTranAsync succeeds, so the catch block rolls back only a transaction
        // that was actually started.
        var execute = false;
        
        try
        {
            // When all five lists are empty, no transaction is opened and the method still returns
            // true.
            if ((updatedCategories != null && updatedCategories.Count > 0) 
             || (updatedDictionaryItems != null && updatedDictionaryItems.Count > 0) 
             || (newDictionaryItems != null && newDictionaryItems.Count > 0) 
             || (newCategories != null && newCategories.Count > 0) 
             || (newDictionaries != null && newDictionaries.Count > 0))
            {
                await db.BeginTranAsync();
                execute = true;
                // Writes run in this order: category updates, item updates, new items for existing
                // categories, new categories, then items for those new categories.
                if (updatedCategories.Count > 0)
                {
                    await db.Updateable(updatedCategories).ExecuteCommandAsync(cancellationToken);
                }

                if (updatedDictionaryItems.Count > 0)
                {
                    await db.Updateable(updatedDictionaryItems).ExecuteCommandAsync(cancellationToken);
                }

                if (newDictionaryItems.Count > 0)
                {
                    await db.Insertable(newDictionaryItems).ExecuteCommandAsync(cancellationToken);
                }

                if (newCategories.Count > 0)
                {
                    await db.Insertable(newCategories).ExecuteCommandAsync(cancellationToken);
                }

                if (newDictionaries.Count > 0)
                {
                    await db.Insertable(newDictionaries).ExecuteCommandAsync(cancellationToken);
                }
                await db.CommitTranAsync();
            }
            // true means the run finished, whether or not anything was written.
            result = true;
        }
        catch (Exception error)
        {
            // After rolling back, the error is logged with its stack trace and rethrown, so the
            // caller sees the original exception.
            if(execute) await db.RollbackTranAsync();
            Log.Error($"系统枚举转换字典操作错误：{error.Message}\n堆栈跟踪：{error.StackTrace}", error);
            throw;
        }
        return result;
    }

    /// <summary>
    /// 获取新增的字典分类和字典数据。
    /// </summary>
    /// <param name="addEnumType">需要新增的枚举类型集合</param>
    private (List<DictionaryCategory> newCategories, List<DictionaryItem> newDictionaries) GetNewDictionaries(IEnumerable<EnumTypeResponse> addEnumType)
    {
        List<DictionaryCategory> newCategories = [];
        List<DictionaryItem> newDictionaries = [];
        // With null or empty input, both returned lists are empty but not null, so the Count
        // checks in ToDictionaryAsync are safe.
        if (addEnumType == null || addEnumType.Count() <= 0)
        {
            return (newCategories, newDictionaries);
        }
        // Each new category gets its Id from YitIdHelper here, so the join below can copy that Id
        // into each item's CategoryId.
        newCategories = addEnumType.Select(u =>
        {
            return new DictionaryCategory
            {
                Id = YitIdHelper.NextId(),
                Code = u.TypeName,
                Name = u.TypeDescribe,
                Notes = u.TypeRemark,
                IsDisabled = false,
            };
        }).ToList();
        // Joins each enum to the category just built for it (TypeName to Code), then flattens all
        // members into one list of items. For example, a member with Value 3 and an empty Theme
        // becomes Value "3", Order 13, TagType "info".
        newDictionaries = addEnumType.Join(newCategories,
                                            t1 => t1.TypeName,
                                            t2 => t2.Code,
                                            (t1,t2) =>
                                            {
                                                return new
                                                {
                                                    Data = t1.EnumEntities.Select(u =>
                                                        new DictionaryItem()
                                                        {
                                                            Id = YitIdHelper.NextId(),
                                                            CategoryId = t2.Id,
                                                            Name = u.Describe,
                                                            Value = $"{u.Value}",
                                                            Code = u.Name,
                                                            Notes = t2.Notes,
                                                            Order = u.Value + OrderOffset,
                                                            TagType = u.Theme != "" ? u.Theme : DefaultTagType
                                                        }).ToList()
                                                };
                                           })
                                           .SelectMany(x => x.Data) // 扁平化每个二级集合
                                           .ToList(); // 结果合并为 <List<T>列表
        return (newCategories, newDictionaries);
    }

    /// <summary>
    /// 获取已更新的字典类别及其相关项，并更新实体属性。
    /// </summary>
    /// <param name="updatedEnumType">需要更新的枚举类型集合，每个枚举包含类型名称、描述、备注和实体列表</param>
    /// <param name="categories">原始字典集合，是一个 <see cref="Dictionary{TKey, TValue}"/> 的映射。</param>
    private (List<DictionaryCategory> updatedCategories, List<DictionaryItem> updatedDictionaryItems
        , List<DictionaryItem> newDictionaryItems) GetUpdatedDicts(IEnumerable<EnumTypeResponse> updatedEnumType
        , Dictionary<string, DictionaryCategory> categories)
    {
        // 存储最终更新后的字典数据和字典字典项
        List<DictionaryCategory> updatedCategories = [];
        List<DictionaryItem> updatedDictionaryItems = [];
        List<DictionaryItem> newDictionaryItems = [];

        foreach (var enumType in updatedEnumType)
        {
            // Skips an enum that has no loaded category; the caller only passes enums whose names
            // are among the loaded codes.
            if (!categories.TryGetValue(enumType.TypeName, out DictionaryCategory? updatedCategory)) continue;
            // 获取需要更新的字典类型
            updatedCategory.Name = enumType.TypeDescribe;
            updatedCategory.Notes = enumType.TypeRemark;
            updatedCategories.Add(updatedCategory);
            // 获取当前字典项集合
            var dictData = updatedCategory.Children.Where(u => u.CategoryId == updatedCategory.Id).ToList();
            // 1. 字典原有的数据更新
            foreach (var dict in dictData)
            {
                // Items are matched to enum members by Code equal to the member name; items whose
                // member no longer exists are skipped and left as they are, not deleted.
                var enumItem = enumType.EnumEntities.FirstOrDefault(u => dict.Code == u.Name);
                if (enumItem == null) continue;
                dict.Value = $"{enumItem.Value}";
                dict.Order = enumItem.Value + OrderOffset;
                dict.Name = enumItem.Describe;
                // Tag priority is the enum's Theme, then the item's existing TagType, then "info".
                dict.TagType = enumItem.Theme != ""? enumItem.Theme: dict.TagType != ""?dict.TagType: DefaultTagType;
                updatedDictionaryItems.Add(dict);
            }

            // 2. 枚举新增的数据
            var newEnumData = enumType.EnumEntities.Select(u => u.Name).Except(dictData.Select(u => u.Code));
            foreach (var newEnumDataName in newEnumData)
            {
                var newEnum = enumType.EnumEntities.FirstOrDefault(u => newEnumDataName == u.Name);
                if (newEnum == null) continue;
                var newDictionaryItem = new DictionaryItem
                {
                    Id = YitIdHelper.NextId(),
                    CategoryId = updatedCategory.Id,
                    Name = newEnum.Describe,
                    Value = $"{newEnum.Value}",
                    Code = newEnum.Name,
                    Notes = updatedCategory.Notes,
                    Order = newEnum.Value + OrderOffset,
                    TagType = newEnum.Theme != "" ? newEnum.Theme : DefaultTagType
                };
                newDictionaryItem.TagType = newEnum.Theme != ""? newEnum.Theme: newDictionaryItem.TagType != ""? newDictionaryItem.TagType: DefaultTagType;
                newDictionaryItems.Add(newDictionaryItem);
            }

        }
        // Returned lists may be empty, but none of them is null.
        return (updatedCategories, updatedDictionaryItems, newDictionaryItems);
    }

   
}

namespace RenneVik.Dictionary.Response;

/// <summary>
/// 系统字典类别
/// </summary>
public class DictionaryCategoryResponse
{
    /// <summary>
    /// 主键 Id
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// 名称
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// 编码
    /// </summary>
    public string? Code { get; set; }

    /// <summary>
    /// 排序
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public string? Notes { get; set; }

    /// <summary>
    /// 是否已禁用
    /// </summary>
    public bool IsDisabled { get; set; }
}

/// <summary>
/// 系统字典类别或其字典值，含子项
/// </summary>
public class DictionaryCategoryItemResponse : DictionaryCategoryResponse
{
    /// <summary>
    /// 字典类别 Id（字典值）
    /// </summary>
    public long CategoryId { get; set; }

    /// <summary>
    /// 值（字典值）
    /// </summary>
    public string? Value { get; set; }

    /// <summary>
    /// 显示样式-标签颜色（字典值）
    /// </summary>
    public string? TagType { get; set; }

    /// <summary>
    /// 字典值集合
    /// </summary>
    [AdaptIgnore]
    public IEnumerable<DictionaryCategoryItemResponse>? Children { get; set; }
}

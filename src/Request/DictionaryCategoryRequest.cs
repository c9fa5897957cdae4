using RenneVik.Request;

namespace RenneVik.Dictionary.Request;

/// <summary>
/// 系统字典类别分页请求
/// </summary>
public class PageDictionaryCategoryRequest : PageRequest
{
    /// <summary>
    /// 编码（包含）
    /// </summary>
    public string? Code { get; set; }

    /// <summary>
    /// 名称（包含）
    /// </summary>
    public string? Name { get; set; }
}

/// <summary>
/// 系统字典类别列表请求
/// </summary>
public class ListDictionaryCategoryRequest
{
    /// <summary>
    /// 编码（包含）
    /// </summary>
    public string? Code { get; set; }

    /// <summary>
    /// 名称（包含）
    /// </summary>
    public string? Name { get; set; }
}

/// <summary>
/// 系统字典类别主键请求
/// </summary>
public class KeyDictionaryCategoryRequest
{
    /// <summary>
    /// 主键 Id
    /// </summary>
    public long Id { get; set; }
}

/// <summary>
/// 设置系统字典类别请求
/// </summary>
public class SetDictionaryCategoryRequest
{
    /// <summary>
    /// 主键 Id（为 0 或不存在时新增）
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
/// 设置系统字典类别启/禁用状态请求
/// </summary>
public class SetStatusDictionaryCategoryRequest
{
    /// <summary>
    /// 主键 Id
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// 是否已禁用
    /// </summary>
    public bool IsDisabled { get; set; }
}

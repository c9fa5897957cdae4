namespace RenneVik.Dictionary.Request;

/// <summary>
/// 枚举请求
/// </summary>
public class EnumRequest
{
    /// <summary>
    /// 枚举类型名
    /// </summary>
    public string? EnumName { get; set; }
}

/// <summary>
/// 按实体字段查询枚举值请求
/// </summary>
public class QueryEnumDataRequest
{
    /// <summary>
    /// 实体类名
    /// </summary>
    public string? EntityName { get; set; }

    /// <summary>
    /// 字段名
    /// </summary>
    public string? FieldName { get; set; }
}

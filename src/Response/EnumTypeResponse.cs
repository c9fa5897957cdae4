namespace RenneVik.Dictionary.Response;

/// <summary>
/// 枚举类型
/// </summary>
public class EnumTypeResponse
{
    /// <summary>
    /// 类型名
    /// </summary>
    public string TypeName { get; set; } = "";

    /// <summary>
    /// 类型描述
    /// </summary>
    public string TypeDescribe { get; set; } = "";

    /// <summary>
    /// 类型备注
    /// </summary>
    public string TypeRemark { get; set; } = "";

    /// <summary>
    /// 枚举值集合
    /// </summary>
    public IEnumerable<EnumEntity> EnumEntities { get; set; } = [];
}

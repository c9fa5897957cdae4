namespace RenneVik.Enums;

/// <summary>
/// 错误码
/// </summary>
[ErrorCodeType]
public enum ErrorCode
{
    /// <summary>
    /// 请求参数不能为空
    /// </summary>
    [ErrorCodeItemMetadata("请求参数不能为空")]
    D1000,

    /// <summary>
    /// 记录不存在
    /// </summary>
    [ErrorCodeItemMetadata("记录不存在")]
    D1002,

    /// <summary>
    /// 枚举不存在
    /// </summary>
    [ErrorCodeItemMetadata("枚举不存在")]
    D2105,

    /// <summary>
    /// 实体不存在
    /// </summary>
    [ErrorCodeItemMetadata("实体不存在")]
    D2106,

    /// <summary>
    /// 字典类别名称或编码已存在
    /// </summary>
    [ErrorCodeItemMetadata("字典类别名称或编码已存在")]
    D3001,

    /// <summary>
    /// 字典值不存在
    /// </summary>
    [ErrorCodeItemMetadata("字典值不存在")]
    B0005,

    /// <summary>
    /// 字典值名称或编码已存在
    /// </summary>
    [ErrorCodeItemMetadata("字典值名称或编码已存在")]
    B0043,

    /// <summary>
    /// 系统异常
    /// </summary>
    [ErrorCodeItemMetadata("系统异常")]
    Exception
}

using System.Collections;

namespace RenneVik;

/// <summary>
/// 对象扩展
/// </summary>
public static class ObjectExtensions
{
    /// <summary>
    /// 不为 null；集合还须不为空
    /// </summary>
    public static bool HasVal(this object? value) => value is IEnumerable items ? items.GetEnumerator().MoveNext() : value is not null;

    /// <summary>
    /// 为 null
    /// </summary>
    public static bool IsNull(this object? value) => value is null;

    /// <summary>
    /// 是给定值之一
    /// </summary>
    public static bool In<T>(this T value, params T[] values) => values.Contains(value);
}

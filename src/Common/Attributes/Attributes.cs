/*
 * Attributes that carry metadata read by reflection: a marker for system tables, the table and
 * column a foreign-key property refers to, a dictionary marker for enums or classes, and an enum
 * field's tag colour.
 */
namespace RenneVik.Attributes;

/// <summary>
/// 系统表
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class SysTableAttribute : Attribute;

/// <summary>
/// 外键：引用的表与列
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ForeignKeyAttribute(string table, string column) : Attribute
{
    public string Table { get; } = table;
    public string Column { get; } = column;
}

/// <summary>
/// 可转为字典的枚举，或含字典枚举字段的实体
/// </summary>
[AttributeUsage(AttributeTargets.Enum | AttributeTargets.Class)]
public class DictionaryAttribute : Attribute;

/// <summary>
/// 枚举值的显示样式-标签颜色
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ThemeAttribute(string theme) : Attribute
{
    /// <summary>
    /// EnumToList copies this into EnumEntity.Theme and uses an empty string when the field has no
    /// such attribute.
    /// </summary>
    public string Theme { get; } = theme;
}

// Stand-in for SqlSugar's mapping attributes (SqlSugar is not served by the registry here).
namespace SqlSugar;

[AttributeUsage(AttributeTargets.Class)]
public sealed class SugarTableAttribute(string tableName) : Attribute
{
    public string TableName { get; } = tableName;
    public string? TableDescription { get; set; }
}

[AttributeUsage(AttributeTargets.Property)]
public sealed class SugarColumnAttribute : Attribute
{
    public string? ColumnDescription { get; set; }
    public string? DefaultValue { get; set; }
    public int Length { get; set; }
    public bool IsNullable { get; set; }
    public string? ColumnDataType { get; set; }
}

public enum OrderByType { Asc, Desc }

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class SugarIndexAttribute(string indexName, string columnName, OrderByType orderByType) : Attribute
{
    public string IndexName { get; } = indexName;
    public string ColumnName { get; } = columnName;
    public OrderByType OrderByType { get; } = orderByType;
}

public enum NavigateType { OneToOne, OneToMany }

/// <summary>A navigation joined through the column <see cref="Name"/>; it is not a column itself.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class NavigateAttribute(NavigateType navigateType, string name) : Attribute
{
    public NavigateType NavigateType { get; } = navigateType;
    public string Name { get; } = name;
}

using System.Reflection;

namespace RenneVik;

/// <summary>
/// 枚举配置选项（配置节 Enum）
/// </summary>
public class EnumOptions
{
    /// <summary>
    /// 查找字典枚举的程序集名称（包含即可）
    /// </summary>
    public List<string> EntityAssemblyNames { get; set; } = ["RenneVik."];
}

/// <summary>
/// 枚举值
/// </summary>
public class EnumEntity
{
    /// <summary>
    /// 名称
    /// </summary>
    public string Name { get; set; } = "";

    /// <summary>
    /// 值
    /// </summary>
    public int Value { get; set; }

    /// <summary>
    /// 描述（[Description]，默认为名称）
    /// </summary>
    public string Describe { get; set; } = "";

    /// <summary>
    /// 显示样式-标签颜色（[Theme]，默认为空）
    /// </summary>
    public string Theme { get; set; } = "";
}

/// <summary>
/// 枚举扩展
/// </summary>
public static class EnumExtensions
{
    /// <summary>
    /// 枚举类型的全部值
    /// </summary>
    public static IEnumerable<EnumEntity> EnumToList(this Type type) =>
        type.GetFields(BindingFlags.Public | BindingFlags.Static).Select(field => new EnumEntity
        {
            Name = field.Name,
            Value = Convert.ToInt32(field.GetValue(null)),
            Describe = field.GetCustomAttribute<DescriptionAttribute>()?.Description ?? field.Name,
            Theme = field.GetCustomAttribute<ThemeAttribute>()?.Theme ?? ""
        }).ToList();
}

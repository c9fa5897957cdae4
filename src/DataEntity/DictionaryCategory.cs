using SqlSugar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Attributes;

namespace RenneVik.Dictionary.DataEntity;

/// <summary>
/// 系统字典类别数据模型实体类
/// </summary>
[Serializable]
[SugarTable(nameof(DictionaryCategory), TableDescription = "系统字典类别表")]
[Table(nameof(DictionaryCategory))]
[SysTable]
[SugarIndex("index_{table}_C", nameof(Code), OrderByType.Asc)]
[SugarIndex("index_{table}_N", nameof(Name), OrderByType.Asc)]
[DisplayName("系统字典类别数据模型实体类")]
public class DictionaryCategory : EntityBaseDeleted, IName, INotes, IOrder, IDisabled, ICode
{
    /// <summary>
    /// 名称
    /// </summary>
    [Display(Name = "名称")]
    [DisplayName("名称")]
    [SugarColumn(ColumnDescription = "名称", DefaultValue = "", Length = 64), MaxLength(64)] // 帮助插件提示用
    public virtual string Name { get; set; }

    /// <summary>
    /// 编码
    /// </summary>
    [Display(Name = "编码")]
    [DisplayName("编码")]
    [SugarColumn(ColumnDescription = "编码", DefaultValue = "", Length = 64), MaxLength(64)] // 帮助插件提示用
    public virtual string Code { get; set; }

    /// <summary>
    /// 排序
    /// </summary>
    [Display(Name = "排序")]
    [DisplayName("排序")]
    [SugarColumn(ColumnDescription = "排序", DefaultValue = "0")]
    public virtual int Order { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    [Display(Name = "备注")]
    [DisplayName("备注")]
    [SugarColumn(ColumnDescription = "备注", DefaultValue = "", Length = 256), MaxLength(256)] // 帮助插件提示用
    public virtual string? Notes { get; set; }

    /// <summary>
    /// 是否已禁用
    /// </summary>
    [Display(Name = "是否已禁用")]
    [DisplayName("是否已禁用")]
    [SugarColumn(ColumnDescription = "是否已禁用", DefaultValue = "0")]
    public virtual bool IsDisabled { get; set; }

    /// <summary>
    /// 字典值集合
    /// </summary>
    [Display(Name = "字典值集合")]
    [DisplayName("字典值集合")]
    [Navigate(NavigateType.OneToMany, nameof(DictionaryItem.CategoryId))]
    public virtual IEnumerable<DictionaryItem>? Children { get; set; }
}

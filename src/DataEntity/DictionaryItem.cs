using SqlSugar;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Attributes;

namespace RenneVik.Dictionary.DataEntity;

/// <summary>
/// 系统字典值数据模型实体类
/// </summary>
[Serializable]
[SugarTable(nameof(DictionaryItem), TableDescription = "系统字典值表")]
[Table(nameof(DictionaryItem))]
[SysTable]
[SugarIndex("index_{table}_C", nameof(Code), OrderByType.Asc)]
[DisplayName("系统字典值数据模型实体类")]
public class DictionaryItem : EntityBaseDeleted, IEntity, INotes, IDisabled
{
    /// <summary>
    /// 字典类别 Id
    /// </summary>
    [Display(Name = "字典类别 Id")]
    [DisplayName("字典类别 Id")]
    [SugarColumn(ColumnDescription = "字典类别 Id", DefaultValue = "0")]
    [RenneVik.Attributes.ForeignKey(nameof(DictionaryCategory), nameof(DictionaryCategory.Id))]
    public virtual long CategoryId { get; set; }

    /// <summary>
    /// 名称
    /// </summary>
    [Display(Name = "名称")]
    [DisplayName("名称")]
    [SugarColumn(ColumnDescription = "名称", DefaultValue = "", Length = 256), MaxLength(256)] // 帮助插件提示用
    public virtual string Name { get; set; }

    /// <summary>
    /// 值
    /// </summary>
    [Display(Name = "值")]
    [DisplayName("值")]
    [SugarColumn(ColumnDescription = "值", DefaultValue = "", Length = 128), MaxLength(128)] // 帮助插件提示用
    public virtual string Value { get; set; }

    /// <summary>
    /// 编码
    /// </summary>
    [Display(Name = "编码")]
    [DisplayName("编码")]
    [SugarColumn(ColumnDescription = "编码", DefaultValue = "", Length = 64), MaxLength(64)] // 帮助插件提示用
    public virtual string Code { get; set; }

    /// <summary>
    /// 显示样式-标签颜色
    /// </summary>
    [Display(Name = "显示样式-标签颜色")]
    [DisplayName("显示样式-标签颜色")]
    [SugarColumn(ColumnDescription = "显示样式-标签颜色", DefaultValue = "", Length = 16), MaxLength(16)] // 帮助插件提示用
    public virtual string TagType { get; set; }

    /// <summary>
    /// 显示样式-Style
    /// </summary>
    [Display(Name = "显示样式-Style")]
    [DisplayName("显示样式-Style")]
    [SugarColumn(ColumnDescription = "显示样式-Style", DefaultValue = "", Length = 512), MaxLength(512)] // 帮助插件提示用
    public virtual string? StyleSetting { get; set; }

    /// <summary>
    /// 显示样式-Class
    /// </summary>
    [Display(Name = "显示样式-Class")]
    [DisplayName("显示样式-Class")]
    [SugarColumn(ColumnDescription = "显示样式-Class", DefaultValue = "", Length = 512), MaxLength(512)] // 帮助插件提示用
    public virtual string? ClassSetting { get; set; }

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
    [SugarColumn(ColumnDescription = "备注", DefaultValue = "", Length = 2048), MaxLength(2048)] // 帮助插件提示用
    public virtual string? Notes { get; set; }

    /// <summary>
    /// 拓展数据
    /// </summary>
    [Display(Name = "拓展数据")]
    [DisplayName("拓展数据")]
    [SugarColumn(ColumnDescription = "拓展数据(保存业务功能的配置项)", IsNullable = true, ColumnDataType = "varcharmax,longtext,text,clob")]
    public virtual string? ExtData { get; set; }

    /// <summary>
    /// 是否已禁用
    /// </summary>
    [Display(Name = "是否已禁用")]
    [DisplayName("是否已禁用")]
    [SugarColumn(ColumnDescription = "是否已禁用", DefaultValue = "0")]
    public virtual bool IsDisabled { get; set; }

    /// <summary>
    /// 字典类别
    /// </summary>
    [Display(Name = "字典类别 ")]
    [DisplayName("字典类别 ")]
    [Navigate(NavigateType.OneToOne, nameof(CategoryId))]
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public virtual DictionaryCategory? Category { get; set; }
}

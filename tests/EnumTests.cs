/*
 * Declares attributed enums and an entity, then checks the enum endpoints that read them: which
 * enums are listed, how members report description and theme, how an entity field leads to its
 * enum, and how ToDictionary copies an enum into dictionary items. Only TestColor is expected from
 * enum-types, so the other types here serve as negative cases.
 */
using System.ComponentModel;
using System.Text.Json;
using Furion.FriendlyException;
using RenneVik.Attributes;

namespace RenneVik.Dictionary.Tests;

/// <summary>
/// Red carries both Description and Theme while Green carries neither, so the tests see both the
/// attribute values and what is returned without them.
/// </summary>
[Dictionary, Description("测试颜色")]
public enum TestColor
{
    [Description("红"), Theme("danger")] Red = 1,
    Green = 2
}

/// <summary>
/// Marked Dictionary but also ErrorCodeType, which keeps it out of enum-types.
/// </summary>
[Dictionary, ErrorCodeType]
public enum TestErrorCode { E1 }

/// <summary>
/// Lacks the Dictionary attribute, so enum-data-list rejects it with D2105.
/// </summary>
public enum TestPlain { A }

/// <summary>
/// Color has an enum type and Name does not, giving one good and one bad field for the by-field
/// lookup.
/// </summary>
[Dictionary]
public class TestEntity
{
    public TestColor Color { get; set; }
    public string? Name { get; set; }
}

public class EnumTests(AppFixture app) : ApiTest(app)
{
    [Fact]
    public async Task EnumTypes_lists_dictionary_enums_without_error_codes()
    {
        var types = await Get("enum/enum-types");
        // typeDescribe comes from the enum's Description.
        Assert.Equal(["TestColor"], Values(types, "typeName"));
        Assert.Equal("测试颜色", types[0].GetProperty("typeDescribe").GetString());
    }

    [Fact]
    public async Task EnumDataList_gives_members_with_description_and_theme()
    {
        var values = await Get("enum/enum-data-list?enumName=TestColor");
        // Green has no Description, so its member name is returned, and with no Theme its theme is
        // an empty string.
        Assert.Equal(["红", "Green"], Values(values, "describe"));
        Assert.Equal(["danger", ""], Values(values, "theme"));
        await AssertError("D2105", HttpMethod.Get, "enum/enum-data-list?enumName=TestPlain");
    }

    [Fact]
    public async Task EnumDataListByField_gives_the_enum_of_an_entity_field()
    {
        Assert.Equal(["Red", "Green"], Values(await Get("enum/enum-data-list-by-field?entityName=TestEntity&fieldName=Color"), "name"));
        // An unknown entity fails with D2106, and a field that is not an enum fails with D2105,
        // the same code as an enum without Dictionary.
        await AssertError("D2106", HttpMethod.Get, "enum/enum-data-list-by-field?entityName=Nothing&fieldName=Color");
        await AssertError("D2105", HttpMethod.Get, "enum/enum-data-list-by-field?entityName=TestEntity&fieldName=Name");
    }

    [Fact]
    public async Task ToDictionary_adds_then_updates_and_adds_new_members()
    {
        async Task<JsonElement> Items() => await Get("dictionary-item/list-by-category?code=TestColor");
        // ToDictionary takes a null payload; afterwards TestColor's members appear as items of the
        // category coded TestColor.
        await Publish<object?>("RenneVik.Dictionary.Enum:ToDictionary", null);
        await Eventually(async () => (await Items()).GetArrayLength() == 2);
        var items = await Items();
        Assert.Equal(["红", "Green"], Values(items, "name"));
        // Green has no Theme yet gets tagType "info" in the dictionary.
        Assert.Equal(["danger", "info"], Values(items, "tagType"));
        Assert.Equal(["11", "12"], Values(items, "orderNo"));

        var red = items[0];
        // Renames Red's item to "x" and deletes Green's; a second ToDictionary must restore the
        // name 红 and add Green again.
        await Post("dictionary-item/set", new { id = red.GetProperty("id").GetInt64(), categoryId = red.GetProperty("categoryId").GetInt64(), name = "x", code = "Red", value = "1" });
        await Send(HttpMethod.Delete, $"dictionary-item/delete?id={items[1].GetProperty("id")}");
        await Publish<object?>("RenneVik.Dictionary.Enum:ToDictionary", null);
        await Eventually(async () => Values(await Items(), "name").SequenceEqual(["红", "Green"]));
    }
}

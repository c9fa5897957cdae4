/*
 * Exercises the dictionary-item HTTP endpoints and bus topics end to end, with every item created
 * under a category made by AddCategory. Tests check paging and filters, the order-then-code sort,
 * the renaming of order and notes to orderNo and remark in responses, and that a name or code
 * clashes only within its own category. Bus tests publish and then poll with Eventually, or await
 * PublishSync for a SyncResult, and errors are checked by code with AssertError.
 */
using RenneVik.Dictionary.Request;
using RenneVik.Enums;
using RenneVik.Request;

namespace RenneVik.Dictionary.Tests;

public class DictionaryItemTests(AppFixture app) : ApiTest(app)
{
    [Fact]
    public async Task Page_filters_by_category_name_code_and_value_in_order()
    {
        var id = await AddCategory(P);
        await AddItem(id, P + "b", 1);
        await AddItem(id, P + "a", 1);
        await AddItem(id, P + "c", 0);
        // Filtered by categoryId, the three items sort as c (order 0), then a and b (order 1) by
        // code, so page 1 of size 2 holds c and a.
        var page = await Post("dictionary-item/page", new { pageIndex = 1, pageSize = 2, categoryId = id });
        Assert.Equal(3, page.GetProperty("totalCount").GetInt32());
        Assert.Equal([P + "c", P + "a"], Values(page.GetProperty("items")));
        // Without paging or a category, name picks out b, while code and value filters of P still
        // let it through.
        Assert.Equal([P + "b"], Values((await Post("dictionary-item/page", new { name = P + "b", code = P, value = P })).GetProperty("items")));
    }

    [Fact]
    public async Task List_gives_order_and_notes_as_orderNo_and_remark()
    {
        var id = await AddCategory(P);
        // set takes order and notes, but list returns the same values as orderNo and remark.
        await Post("dictionary-item/set", new { categoryId = id, name = P, code = P, value = "1", order = 7, notes = "n" });
        // list answers with a bare array; [0] is the only item in the new category.
        var item = (await Post("dictionary-item/list", new { categoryId = id }))[0];
        Assert.Equal(7, item.GetProperty("orderNo").GetInt32());
        Assert.Equal("n", item.GetProperty("remark").GetString());
    }

    [Fact]
    public async Task Get_gives_one_value()
    {
        // The third argument of AddItem is the order, which get reports as orderNo 3.
        var itemId = await AddItem(await AddCategory(P), P, 3);
        var item = await Get($"dictionary-item/get?id={itemId}");
        Assert.Equal(P, item.GetProperty("name").GetString());
        Assert.Equal(3, item.GetProperty("orderNo").GetInt32());
    }

    [Fact]
    public async Task Set_updates_and_rejects_a_used_name_or_code()
    {
        var id = await AddCategory(P);
        var itemId = await AddItem(id, P);
        await AddItem(id, P + "2");
        Assert.True((await Post("dictionary-item/set", new { id = itemId, categoryId = id, name = P + "new", code = P, value = "v" })).GetBoolean());
        Assert.Equal(P + "new", (await Get($"dictionary-item/get?id={itemId}")).GetProperty("name").GetString());
        // A new item taking the second item's name fails with B0043, and the next call shows that
        // an update taking its code fails too.
        await AssertError("B0043", HttpMethod.Post, "dictionary-item/set", new { categoryId = id, name = P + "2", code = P + "3" });
        await AssertError("B0043", HttpMethod.Post, "dictionary-item/set", new { id = itemId, categoryId = id, name = P + "3", code = P + "2" });
        // a name or code is used only within its own category
        var otherId = await AddCategory(P + "other");
        // In another category the same name and code P + "2" are accepted, though the first
        // category already uses them.
        Assert.True((await Post("dictionary-item/set", new { categoryId = otherId, name = P + "2", code = P + "2", value = "v" })).GetBoolean());
        var otherItemId = await AddItem(otherId, P + "4");
        // Updating an item there to code P, which the first category uses, also succeeds.
        Assert.True((await Post("dictionary-item/set", new { id = otherItemId, categoryId = otherId, name = P + "new", code = P, value = "v" })).GetBoolean());
    }

    [Fact]
    public async Task SetStatus_disables_a_value()
    {
        var itemId = await AddItem(await AddCategory(P), P);
        Assert.True((await Post("dictionary-item/set-status", new { id = itemId, isDisabled = true })).GetBoolean());
        Assert.True((await Get($"dictionary-item/get?id={itemId}")).GetProperty("isDisabled").GetBoolean());
    }

    [Fact]
    public async Task Delete_soft_deletes_a_value()
    {
        var itemId = await AddItem(await AddCategory(P), P);
        // Afterwards the item is gone from the list, and a second delete fails with B0005.
        Assert.True((await Send(HttpMethod.Delete, $"dictionary-item/delete?id={itemId}")).GetBoolean());
        Assert.Empty(Values(await Post("dictionary-item/list", new { code = P })));
        await AssertError("B0005", HttpMethod.Delete, $"dictionary-item/delete?id={itemId}");
    }

    [Fact]
    public async Task ListByCategory_filters_by_category_code_and_disabled()
    {
        var id = await AddCategory(P);
        // Orders 1 and 2 fix the expected order b, a; b is disabled.
        await AddItem(id, P + "b", 1, isDisabled: true);
        await AddItem(id, P + "a", 2);
        await AddItem(await AddCategory(P + "other"), P + "c");
        // Without isDisabled the disabled item is still listed; the item under P + "other" is left
        // out, so code here matches the category exactly, unlike the list filter.
        Assert.Equal([P + "b", P + "a"], Values(await Get($"dictionary-item/list-by-category?code={P}")));
        // isDisabled=false keeps only enabled items.
        Assert.Equal([P + "a"], Values(await Get($"dictionary-item/list-by-category?code={P}&isDisabled=false")));
        await AddCategory(P + "empty");
        // A category with no items gives an empty array rather than an error.
        Assert.Empty(Values(await Get($"dictionary-item/list-by-category?code={P}empty")));
    }

    [Fact]
    public async Task Deletes_topic_deletes_every_value_of_a_category()
    {
        var id = await AddCategory(P);
        await AddItem(id, P + "a");
        await AddItem(id, P + "b");
        // The Deletes topic takes the bare category id as its message, not a request object.
        await Publish("RenneVik.Dictionary.DictionaryItem:Deletes", id);
        await Eventually(async () => (await Post("dictionary-item/list", new { categoryId = id })).GetArrayLength() == 0);
        // Only the items go: the category itself is still listed.
        Assert.Single(Values(await Post("dictionary-category/list", new { code = P })));
    }

    [Fact]
    public async Task Sync_adds_updates_and_deletes_and_publishes_its_result()
    {
        var categoryId = await AddCategory(P);
        // The local function captures categoryId, so every sync targets the same category.
        Task<SyncResult> Sync(long businessId, bool isDeleted, string name) =>
            PublishSync("RenneVik.Dictionary.DictionaryItem:Sync", businessId, isDeleted, new SetDictionaryItemRequest { CategoryId = categoryId, Name = name, Code = P, Value = "1" });

        var added = await Sync(0, false, P);
        Assert.Equal(SyncStatus.Success, added.SyncStatus);
        Assert.Equal(P, (await Get($"dictionary-item/get?id={added.BusinessId}")).GetProperty("name").GetString());
        Assert.Equal(SyncStatus.Success, (await Sync(added.BusinessId, false, P + "new")).SyncStatus);
        Assert.Equal(P + "new", (await Get($"dictionary-item/get?id={added.BusinessId}")).GetProperty("name").GetString());
        // The sync delete removes the item from the list.
        Assert.Equal(SyncStatus.Success, (await Sync(added.BusinessId, true, P)).SyncStatus);
        Assert.Empty(Values(await Post("dictionary-item/list", new { code = P })));
    }
}

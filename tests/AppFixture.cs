/*
 * Runs the program in-process against its own PostgreSQL database, and gives tests helpers that
 * call its HTTP API and send it CAP sync messages. The fixture's constructor drops the test
 * database before the host is built. ConfigureWebHost then points the program at that database and
 * registers SyncResultSubscriber, which puts every published SyncResult into one static queue
 * shared by all tests. Every ApiTest subclass shares a single AppFixture through the xUnit
 * collection, so those tests run one after another on the same host and database. PublishSync
 * marks its request with a random id and the subscriber's topic, publishes it, then polls the
 * queue until the result with that id arrives.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using DotNetCore.CAP;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using RenneVik.Request;

namespace RenneVik.Dictionary.Tests;

/// <summary>The real program on a PostgreSQL database of its own, made fresh for each run.</summary>
public sealed class AppFixture : WebApplicationFactory<Program>
{
    /// <summary>
    /// The database name must stay the same as the one dropped in the constructor, or old data
    /// would survive between runs.
    /// </summary>
    public const string ConnectionString = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Database=renne_dictionary_test";

    public AppFixture()
    {
        // The connection goes to the maintenance database "postgres", because PostgreSQL will not
        // drop the database a session is connected to.
        using var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(ConnectionString) { Database = "postgres" }.ConnectionString);
        connection.Open();
        // WITH (FORCE) ends any sessions still open on the test database, such as one from an
        // earlier run that did not exit, so the drop does not fail.
        new NpgsqlCommand("DROP DATABASE IF EXISTS renne_dictionary_test WITH (FORCE)", connection).ExecuteNonQuery();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // This overrides the program's "Default" connection string, so the program uses only the
        // test database.
        builder.UseSetting("ConnectionStrings:Default", ConnectionString);
        // The subscriber is added to the container, where CAP looks for ICapSubscribe services, so
        // that Receive gets bound to Topic.
        builder.ConfigureTestServices(services => services.AddTransient<SyncResultSubscriber>());
    }
}

/// <summary>Takes the sync results that the services publish.</summary>
public class SyncResultSubscriber : ICapSubscribe
{
    public const string Topic = "RenneVik.Dictionary.Tests:SyncResult";
    /// <summary>
    /// The queue is static and is never emptied, so it holds the results of every test in the run;
    /// each test picks out its own result by the request id.
    /// </summary>
    public static readonly ConcurrentQueue<SyncResult> Results = new();

    [CapSubscribe(Topic, Group = "Tests")]
    public void Receive(SyncResult result) => Results.Enqueue(result);
}

[CollectionDefinition(nameof(AppFixture))]
public class AppCollection : ICollectionFixture<AppFixture>;

[Collection(nameof(AppFixture))]
public abstract class ApiTest(AppFixture app)
{
    private readonly HttpClient _client = app.CreateClient();

    /// <summary>A prefix that keeps each test's codes and names apart.</summary>
    protected readonly string P = Guid.NewGuid().ToString("N")[..8];

    protected async Task<JsonElement> Send(HttpMethod method, string url, object? body = null, HttpStatusCode status = HttpStatusCode.OK)
    {
        // Every url is relative to "api/dict/", so a test passes only the part after the module,
        // such as "dictionary-item/list".
        using var response = await _client.SendAsync(new HttpRequestMessage(method, "api/dict/" + url) { Content = body is null ? null : JsonContent.Create(body) });
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(status == response.StatusCode, $"{method} {url}: {response.StatusCode} {text}");
        // An empty body, such as from an action that returns nothing, gives a default JsonElement
        // instead of a parse error.
        return text.Length == 0 ? default : JsonDocument.Parse(text).RootElement;
    }

    protected Task<JsonElement> Get(string url) => Send(HttpMethod.Get, url);
    protected Task<JsonElement> Post(string url, object body) => Send(HttpMethod.Post, url, body);

    /// <summary>
    /// The response is expected to be 400 with a JSON "code" property, the shape
    /// FriendlyExceptionFilter returns for an Oops error.
    /// </summary>
    protected async Task AssertError(string code, HttpMethod method, string url, object? body = null) =>
        Assert.Equal(code, (await Send(method, url, body, HttpStatusCode.BadRequest)).GetProperty("code").GetString());

    /// <summary>
    /// ToString is used so that numeric and string values compare alike as text; a row without the
    /// property throws.
    /// </summary>
    protected static IEnumerable<string?> Values(JsonElement array, string name = "code") =>
        array.EnumerateArray().Select(x => x.GetProperty(name).ToString()).ToList();

    protected async Task<long> AddCategory(string code, int order = 0)
    {
        Assert.True((await Post("dictionary-category/set", new { name = code, code, order })).GetBoolean());
        // The set call returns only true or false, so the new id is read back by listing on the
        // code; callers put P into codes, which makes the first match the row just added.
        return (await Post("dictionary-category/list", new { code }))[0].GetProperty("id").GetInt64();
    }

    protected async Task<long> AddItem(long categoryId, string code, int order = 0, bool isDisabled = false)
    {
        Assert.True((await Post("dictionary-item/set", new { categoryId, name = code, code, value = code, order, isDisabled })).GetBoolean());
        return (await Post("dictionary-item/list", new { code }))[0].GetProperty("id").GetInt64();
    }

    protected Task Publish<T>(string topic, T payload) => app.Services.GetRequiredService<ICapPublisher>().PublishAsync(topic, payload);

    /// <summary>Sends a sync request and gives the result that the service published.</summary>
    protected async Task<SyncResult> PublishSync<T>(string topic, long businessId, bool isDeleted, T data)
    {
        var request = new SyncRequest<T>
        {
            Id = Random.Shared.NextInt64(), TableName = P, BusinessId = businessId, IsDeleted = isDeleted, Data = data, ResultEventId = SyncResultSubscriber.Topic
        };
        await Publish(topic, request);
        // The service answers asynchronously on SyncResultSubscriber.Topic, so the test waits
        // until the result carrying this request's random id is in the queue.
        await Eventually(() => Task.FromResult(SyncResultSubscriber.Results.Any(r => r.Id == request.Id)));
        return SyncResultSubscriber.Results.Single(r => r.Id == request.Id);
    }

    /// <summary>Waits until a message has had its effect.</summary>
    protected static async Task Eventually(Func<Task<bool>> condition)
    {
        // The condition is checked up to 100 times with a 100 ms pause between checks, about ten
        // seconds in total, and the final Assert checks it once more so that a timeout fails the
        // test.
        for (var i = 0; i < 100 && !await condition(); i++) await Task.Delay(100);
        Assert.True(await condition());
    }
}

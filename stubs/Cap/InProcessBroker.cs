// Stand-in for a CAP message broker (RabbitMQ, Kafka and the like; no CAP transport is served by the registry
// here): an in-process broker that delivers each published message to every consumer group subscribed to its name.
using System.Collections.Concurrent;
using System.Threading.Channels;
using DotNetCore.CAP.Messages;
using DotNetCore.CAP.Transport;
using Microsoft.Extensions.DependencyInjection;

namespace DotNetCore.CAP;

public static class InProcessBrokerExtensions
{
    public static CapOptions UseInProcessBroker(this CapOptions options)
    {
        options.RegisterExtension(new InProcessBrokerExtension());
        return options;
    }

    private sealed class InProcessBrokerExtension : ICapOptionsExtension
    {
        public void AddServices(IServiceCollection services)
        {
            services.AddSingleton(new CapMessageQueueMakerService("InProcess"));
            services.AddSingleton<InProcessBroker>();
            services.AddSingleton<ITransport>(provider => provider.GetRequiredService<InProcessBroker>());
            services.AddSingleton<IConsumerClientFactory>(provider => provider.GetRequiredService<InProcessBroker>());
        }
    }
}

public sealed class InProcessBroker : ITransport, IConsumerClientFactory
{
    private readonly ConcurrentDictionary<string, Channel<TransportMessage>> _queues = new();
    private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, byte>> _subscriptions = new();

    public BrokerAddress BrokerAddress { get; } = new("InProcess", "localhost");

    public Task<OperateResult> SendAsync(TransportMessage message)
    {
        foreach (var group in _subscriptions.GetValueOrDefault(message.GetName())?.Keys ?? [])
        {
            var headers = new Dictionary<string, string?>(message.Headers) { [Headers.Group] = group };
            Queue(group).Writer.TryWrite(new TransportMessage(headers, message.Body));
        }
        return Task.FromResult(OperateResult.Success);
    }

    public Task<IConsumerClient> CreateAsync(string groupName, byte groupConcurrent) =>
        Task.FromResult<IConsumerClient>(new ConsumerClient(this, groupName));

    private Channel<TransportMessage> Queue(string group) => _queues.GetOrAdd(group, _ => Channel.CreateUnbounded<TransportMessage>());

    private sealed class ConsumerClient(InProcessBroker broker, string group) : IConsumerClient
    {
        public BrokerAddress BrokerAddress => broker.BrokerAddress;
        public Func<TransportMessage, object?, Task>? OnMessageCallback { get; set; }
        public Action<LogMessageEventArgs>? OnLogCallback { get; set; }

        public Task<ICollection<string>> FetchTopicsAsync(IEnumerable<string> topicNames) => Task.FromResult<ICollection<string>>(topicNames.ToList());

        public Task SubscribeAsync(IEnumerable<string> topics)
        {
            foreach (var topic in topics) broker._subscriptions.GetOrAdd(topic, _ => new()).TryAdd(group, 0);
            return Task.CompletedTask;
        }

        public async Task ListeningAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            await foreach (var message in broker.Queue(group).Reader.ReadAllAsync(cancellationToken))
            {
                await OnMessageCallback!(message, null);
            }
        }

        /// <summary>
        /// Commit and reject do nothing here: a message is removed from its channel when read, so a
        /// rejected one is never delivered again, unlike CAP's RabbitMQ client, which acknowledges
        /// on commit and requeues on reject.
        /// </summary>
        public Task CommitAsync(object? sender) => Task.CompletedTask;
        public Task RejectAsync(object? sender) => Task.CompletedTask;
        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }
}

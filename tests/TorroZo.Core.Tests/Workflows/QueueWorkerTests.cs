/*
 * These tests start the queue hosts (JobRunner, JobProcessor, WorkflowEventHandler,
 * JobEventHandler) against the broker configured in OeCore.Instance. Events are queued first, then
 * each host is started on a background task, and TestHost.Until polls until the test processors
 * have recorded what they received. Processor and Handler keep what they see in static collections
 * that are shared across tests, so each test keys its events with a fresh id. A core whose
 * RabbitMqPort is 1 makes the host constructors throw.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using TorroZo.Common.Sales.Workflows;
using TorroZo.Common.Workflows;
using TorroZo.Core.Sales.JobProcessors;
using TorroZo.Core.Sales.Workflows;
using TorroZo.Core.Workflows;

namespace TorroZo.Core.Tests.WorkflowTests;

public class QueueWorkerTests
{
    /// <summary>
    /// The failure threshold defaults to 1, so an event queued with more failed attempts than that
    /// counts as a hard failure.
    /// </summary>
    public class TestEvent : IWorkflowEvent
    {
        public string EventId { get; set; }
        public int FailedAttemptsThreshold { get; set; } = 1;
        public int FailedAttemptsSinceLastSuccessfulRun { get; set; }
        public DateTime ScheduledNextRunOnUtc { get; set; }
    }

    /// <summary>
    /// Adds nothing to WorkflowJobEvent, so it only gives the job event its own queue type.
    /// </summary>
    public class TestJobEvent : WorkflowJobEvent;

    public class Processor : JobProcessor<TestEvent>
    {
        public static readonly ConcurrentDictionary<string, DateTime> Seen = new();
        /// <summary>
        /// TryAdd keeps the first time each EventId is processed; a repeat delivery returns false
        /// and leaves that time unchanged.
        /// </summary>
        protected override Task<bool> ProcessAsync(TestEvent message) => Task.FromResult(Seen.TryAdd(message.EventId, DateTime.UtcNow));
    }

    public class Handler : JobEventHandler<TestJobEvent>
    {
        public static readonly ConcurrentBag<string> Seen = new();
        protected override Task<bool> HandleAsync(TestJobEvent message)
        {
            Seen.Add(message.EntityId);
            return Task.FromResult(true);
        }
    }

    public class Runner : TorroZo.Core.Jobs.IJobRunner
    {
        public static int Runs;
        /// <summary>
        /// Interlocked keeps the shared counter exact if runners run on several threads.
        /// </summary>
        public void Run() => Interlocked.Increment(ref Runs);
    }

    [Fact]
    public void JobRunnerRunsEachRegisteredRunnerAndNeedsTheBroker()
    {
        Assert.Throws<TorroZoException>(() => new TorroZo.Core.Jobs.JobRunner(new OeCore { RabbitMqPort = 1 }));
        // The same runner is registered twice, so Run calls it twice.
        new TorroZo.Core.Jobs.JobRunner(OeCore.Instance).Register<Runner>().Register<Runner>().Run();
        Assert.Equal(2, Runner.Runs);
    }

    [Fact]
    public async Task WorkersConsumeDueEventsLaterScheduledOnesAndDropHardFailures()
    {
        Assert.Throws<TorroZoException>(() => new JobProcessor(new OeCore { RabbitMqPort = 1 }));
        OeCore.Instance.MessageQueueNamePrefix = $"test{Environment.ProcessId}_"; // apart from other runs on this broker
        var id = TestHost.NewId().ToString();
        var queuedOn = DateTime.UtcNow;
        OeCore.Instance.QueueJob(new TestEvent { EventId = id + "now" });
        OeCore.Instance.QueueJob(new TestEvent { EventId = id + "later", ScheduledNextRunOnUtc = DateTime.UtcNow.AddSeconds(3) });
        OeCore.Instance.QueueJob(new TestEvent { EventId = id + "failed", FailedAttemptsSinceLastSuccessfulRun = 2 });
        OeCore.Instance.QueueJob(new TestJobEvent { EntityId = id, FailedAttemptsThreshold = 1 });
        // each host and listener holds a pool thread for good, as a worker host does
        ThreadPool.GetMinThreads(out var workers, out var io);
        // Raising the pool minimum to at least 32 lets the pool start new threads at once, so the
        // blocked hosts don't hold up the polling and the HTTP listener.
        ThreadPool.SetMinThreads(Math.Max(workers, 32), io);
        _ = Task.Run(() => new JobProcessor(OeCore.Instance).Register<Processor>().Process());
        _ = Task.Run(() => new WorkflowEventHandler(OeCore.Instance).Register<Handler>().Handle());

        Assert.True(await TestHost.Until(() => Processor.Seen.ContainsKey(id + "now") && Handler.Seen.Contains(id) && Processor.Seen.ContainsKey(id + "later")));
        // The delayed event must not be processed before its scheduled time, three seconds after
        // queuing.
        Assert.True(Processor.Seen[id + "later"] >= queuedOn.AddSeconds(3));
        // Two failed attempts exceed the threshold of 1, so this event is dropped unprocessed.
        Assert.False(Processor.Seen.ContainsKey(id + "failed"));
    }

    /// <summary>
    /// A logger that keeps every formatted message in order, so a test can count specific log
    /// lines.
    /// </summary>
    private sealed class Captured : ILogger
    {
        public readonly ConcurrentQueue<string> Lines = new();
        public IDisposable BeginScope<TState>(TState state) => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel level, EventId id, TState state, Exception e, Func<TState, Exception, string> formatter) => Lines.Enqueue(formatter(state, e));
    }

    [Fact]
    public async Task TheJobEventHandlerHostRunsTheCreateOrderConsumersAndTheRetryQueue()
    {
        OeCore.Instance.MessageQueueNamePrefix = $"test{Environment.ProcessId}_";
        var id = TestHost.NewId().ToString();
        var log = new Captured();
        var previous = OeCore.Logger;
        // The global logger is swapped for the capturing one and restored in finally, so later
        // tests don't log into this instance.
        OeCore.Logger = log;
        try
        {
            OeCore.Instance.QueueJob(new CreateOrderEvent { EventId = id, FailedAttemptsThreshold = 1 });
            OeCore.Instance.QueueJob(new CreateOrderJobEvent { EntityId = id, FailedAttemptsThreshold = 1 });
            // The event is published straight to TestEvent's retry queue with zero delay, to check
            // that the host also consumes retry queues.
            await OeCore.Instance.RabbitMq.PublishAsync(OeCore.Instance.GetMessageQueueName<TestEvent>(retry: true),
                Newtonsoft.Json.JsonConvert.SerializeObject(new TestEvent { EventId = id + "retry" }), TimeSpan.Zero);
            ThreadPool.GetMinThreads(out var workers, out var io);
            ThreadPool.SetMinThreads(Math.Max(workers, 32), io);
            _ = Task.Run(() => new JobEventHandler(OeCore.Instance).Register<SalesOrderJobProcessor>().Register<SalesOrderJobEventHandler>()
                .Register<Processor>().Handle());
            // The test waits for two "not implemented" lines from the create-order consumers and
            // for the retried event to reach Processor.
            Assert.True(await TestHost.Until(() => log.Lines.Count(l => l == "I am not implemented yet") == 2 && Processor.Seen.ContainsKey(id + "retry")));
        }
        finally
        {
            OeCore.Logger = previous;
        }
    }
}

/*
 * Hosts RabbitMq-driven job processors. JobEventHandler collects IJobProcessor instances through
 * chained Register calls. Handle then runs each processor's Run on its own task and blocks until
 * all finish. The generic base JobEventHandler<T> makes Run start three listeners for event type
 * T. Each message is filtered through base rules on the failure threshold and future scheduling
 * before the subclass's HandleAsync sees it.
 */
using TorroZo.Common;
using TorroZo.Common.Compliance;
using TorroZo.Common.Workflows;
using TorroZo.Restme;

namespace TorroZo.Core.Workflows
{
    public sealed class JobEventHandler : IJobEventHandler
    {
        public OeCore            OeCore { get; set; }
        /// <summary>
        /// Construction fails with a TorroZoException unless the shared core's RabbitMq reports
        /// initialized, so processors are only registered once a broker connection exists.
        /// </summary>
        public JobEventHandler(OeCore oeCore)
        {
            if (oeCore.RabbitMq.Initialized == false)
            {
                throw new TorroZoException("Job handler require active rabbmitMq. Failed.");
            }
            OeCore            = oeCore;
            Handlers          = new List<IJobProcessor>();
            HandlerTasks      = new List<Task>();
        }
        /// <summary>
        /// Register fills Handlers in call order, and Handle adds one task per entry to
        /// HandlerTasks.
        /// </summary>
        public List<IJobProcessor> Handlers     { get; set; }
        public List<Task>          HandlerTasks { get; set; }
        /// <summary>
        /// Creates T through its public parameterless constructor and returns this so calls can be
        /// chained; any creation failure is logged, and that processor is skipped.
        /// </summary>
        public JobEventHandler Register<T>() where T : IJobProcessor
        {
            try
            {
                var handler = (T)Activator.CreateInstance(typeof(T));
                if (handler != null)
                {
                    Handlers.Add(handler);
                }
                else
                {
                    throw new TorroZoException("Cannot instantiate job handler T");
                }
            }
            catch (Exception e)
            {
                TorroZo.OeCore.LogError("Error: Registering job handler failed for T : " + e.Message, e);
            }
            return this;
        }
        /// <summary>
        /// Starts each registered processor's Run on a thread-pool task and records the task in
        /// HandlerTasks.
        /// </summary>
        public void Handle()
        {
            foreach (var handler in Handlers)
            {
                try
                {
                    HandlerTasks.Add(Task.Run(() =>
                    {
                        handler.Run();
                    }));
                }
                catch (Exception ex)
                {
                    TorroZo.OeCore.LogCritical($"Adding job handler failed: Type: {handler?.GetType()?.Name};" +
                                              $" \n Failure: {ex?.Message} ", ex);
                }
            }
            // Blocks the caller until every Run returns; an exception thrown inside a Run surfaces
            // here as an AggregateException, not in the catch above.
            Task.WaitAll(HandlerTasks.ToArray());
        }
    }

    public abstract class JobEventHandler<T> : IJobProcessor where T : WorkflowJobEvent
    {
        /// <summary>
        /// Subclass processing for one message; any exception it throws is logged and turned into
        /// false by the callback in Run.
        /// </summary>
        protected abstract Task<bool> HandleAsync(T message);

        public void Run()
        {
            string queueName    = OeCore.Instance.GetMessageQueueName<T>();
            string exchangeName = OeCore.Instance.GetMessageQueueExchangeName<T>().Trim();
            OeCore.LogDebug($"Listening RabbitMq Exchange: {exchangeName}, " +
                            $"Queue: {queueName}");
            // Callback handed to every listener; messages settled by the base rules return true
            // without reaching HandleAsync.
            Func<T, Task<bool>> onMessage = async (message) =>
                                            {
                                                if (IsHardFailOnBaseRules(message))
                                                {
                                                    return true;
                                                }
                                                try
                                                {
                                                    return await HandleAsync(message);
                                                }
                                                catch (Exception e)
                                                {
                                                    OeCore.LogError("Unexpected error: " + e.Message, e);
                                                    return false;
                                                }
                                            };
            var listenerTasks = new List<Task>();
            // Three queues per event type, each with its own task and the same callback: for
            // example, queue Orders also yields Orders_Retry and Orders_Scheduled.
            foreach (var queueSuffix in new List<string> { "", "_Retry", "_Scheduled" })
            {
                listenerTasks.Add(Task.Run(() =>
                {
                    OeCore.InstanceDefault.RabbitMq.Dome<T>(onMessage,
                                                            () =>
                                                            {
                                                                return Task.FromResult(false);
                                                            },
                                                            exchangeName,
                                                            queueName + queueSuffix,
                                                            null,
                                                            1,
                                                            true,
                                                            false,
                                                            false,
                                                            "direct");
                }));
            }
            // Run returns only after all three listener tasks complete.
            Task.WaitAll(listenerTasks.ToArray());
        }

        /// <summary>
        /// True means the message skips HandleAsync: it is null, fails the EntityId check, exceeds
        /// its failure threshold, or was requeued for a later run.
        /// </summary>
        private static bool IsHardFailOnBaseRules(T msg)
        {
            // Example: a threshold of 3 with 3 failures since the last success still passes, while
            // 4 failures does not.
            if (msg is not null && msg.EntityId.IsNotNullOrEmpty() &&
                msg.FailedAttemptsThreshold >= msg.FailedAttemptsSinceLastSuccessfulRun)
            {
                if (msg.ScheduledNextRunOnUtc.IsValidSqlDateTime() &&
                    msg.ScheduledNextRunOnUtc > DateTime.UtcNow)
                {
                    // A ScheduledNextRunOnUtc that passes IsValidSqlDateTime and lies in the
                    // future sends the message back through QueueJob instead of processing it now.
                    OeCore.InstanceDefault.QueueJob<T>(msg);
                    return true;
                }
                return false;
            }
            return true;
        }
    }
}

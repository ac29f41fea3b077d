/*
 * Base for a queue consumer of one workflow event type. Run listens on three queues derived from
 * the type's default queue name (the plain one plus _Retry and _Scheduled variants), each bound to
 * the type's exchange on its own task. It blocks until all three listeners return. Each received
 * message passes IsHardFailOnBaseRules first and reaches the subclass's ProcessAsync only when
 * those rules let it through. An exception from ProcessAsync is logged and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorroZo.Common.Workflows;

namespace TorroZo.Core.Workflows;

public abstract class JobProcessor<T> : IJobProcessor where T : IWorkflowEvent
{
    protected abstract Task<bool> ProcessAsync(T message);

    public void Run()
    {
        var queueDefaultName = OeCore.Instance.GetMessageQueueName<T>(false, false);
        var exchangeName = OeCore.Instance.GetMessageQueueExchangeName<T>().Trim();
        OeCore.LogDebug($"Listening RabbitMq Exchange: {exchangeName}, " +
                        $"Queue: {queueDefaultName}");
        var tasks = new List<Task>();
        // The empty suffix makes the first listener use the default queue name itself.
        var queueNameSuffix = new List<string>(new[] { "", "_Retry", "_Scheduled" });
        foreach (var queueSuffix in queueNameSuffix)
        {
            tasks.Add(Task.Run(() =>
            {
                OeCore.InstanceDefault.RabbitMq.Dome<T>(
                    async message =>
                    {
                        // if message id is not empty and has failed for more than threshold count and 
                        // scheduled time gone beyond retry time
                        if (IsHardFailOnBaseRules(message))
                        {
                            return true;
                        }

                        try
                        {
                            return await ProcessAsync(message);
                        }
                        catch (Exception e)
                        {
                            OeCore.LogError("Unexpected error: " + e.Message, e);
                            return false;
                        }
                    },
                    () => Task.FromResult(false),
                    exchangeName,
                    queueDefaultName + queueSuffix,
                    null,
                    1,
                    true,
                    false,
                    false,
                    "direct"
                );
            }));
        }

        Task.WaitAll(tasks.ToArray());
    }

    /// <summary>
    /// Method is prebuilt processing of failure and scheduled to process in future
    /// </summary>
    /// <param name="msg"></param>
    /// <returns></returns>
    private static bool IsHardFailOnBaseRules(T msg)
    {
        // Returns true, so the message skips ProcessAsync, when it is null, has no EventId, or its
        // failures exceed the threshold: with a threshold of 3, three failures continue and four
        // stop. A message within the threshold whose valid ScheduledNextRunOnUtc lies in the
        // future is queued again through QueueJob and also returns true; otherwise false.
        if (msg != null
            && msg.EventId.IsNotNullOrEmpty()
            && msg.FailedAttemptsThreshold >= msg.FailedAttemptsSinceLastSuccessfulRun)
        {
            if (msg.ScheduledNextRunOnUtc.IsValidSqlDateTime() && msg.ScheduledNextRunOnUtc > DateTime.UtcNow)
            {
                OeCore.InstanceDefault.QueueJob(msg);
                return true;
            }

            return false;
        }

        return true;
    }
}

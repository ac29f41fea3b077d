/*
 * Hosts a set of job runners. Each runner type is registered through its parameterless
 * constructor, then Process starts every registered runner on its own thread-pool task and blocks
 * until all of them return. Construction fails when OeCore's RabbitMq connection is not
 * initialized.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorroZo.Common.Workflows;

namespace TorroZo.Core.Workflows;

public sealed class JobProcessor
{
    public JobProcessor(OeCore oeCore)
    {
        if (!oeCore.RabbitMq.Initialized)
        {
            throw new TorroZoException("Job runner require active rabbmitMq. Failed.", false);
        }

        OeCore = oeCore;
        Runners = new List<IJobProcessor>();
        RunnerTasks = new List<Task>();
    }

    public OeCore OeCore { get; set; }
    public List<IJobProcessor> Runners { get; set; }
    public List<Task> RunnerTasks { get; set; }

    public JobProcessor Register<T>() where T : IJobProcessor
    {
        try
        {
            // Activator.CreateInstance<T> needs a public parameterless constructor; any failure is
            // logged and the runner skipped, and this is still returned so registrations can be
            // chained.
            var runner = Activator.CreateInstance<T>();
            if (runner == null)
            {
                throw new TorroZoException("Cannot instantiate runner T", false);
            }

            Runners.Add(runner);
        }
        catch (Exception e)
        {
            OeCore.LogError("Error: Registering job runner failed for T : " + e.Message, e);
        }

        return this;
    }


    public void Process()
    {
        foreach (var runner in Runners)
        {
            try
            {
                RunnerTasks.Add(Task.Run(() =>
                {
                    runner.Run();
                }));
            }
            catch (Exception e)
            {
                OeCore.LogCritical($"Adding runner job failed: Type: {runner?.GetType()?.Name};" +
                                    $" \n Failure: {e?.Message} ", e);
            }
        }

        // Blocks the calling thread; if a runner throws, WaitAll rethrows it as an
        // AggregateException once every runner has finished.
        Task.WaitAll(RunnerTasks.ToArray());
    }
}

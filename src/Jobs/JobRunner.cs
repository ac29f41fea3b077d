/*
 * Starts each registered IJobRunner on its own thread-pool task and blocks the caller until they
 * all finish. Runners are added by type through chained Register calls, and these must happen
 * before Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace TorroZo.Core.Jobs
{
    public class JobRunner
    {
        public OE OE { get; set; }

        public JobRunner(OE oe)
        {
            // Construction fails with TorroZoException unless the RabbitMq client on the given OE
            // reports that it is initialized.
            if (oe.RabbitMq.Initialized == false)
                throw new TorroZoException("Job runner require active rabbmitMq. Failed.", false);
            OE = oe;
            Runners = new List<IJobRunner>();
            RunnerTasks = new List<Task>();
        }

        public List<IJobRunner> Runners { get; set; }
        public List<Task> RunnerTasks { get; set; }

        public JobRunner Register<T>() where T : IJobRunner
        {
            // Activator needs T to have a public parameterless constructor.
            T runner = (T)Activator.CreateInstance(typeof(T))!;
            Runners.Add(runner);
            return this;
        }

        public void Run()
        {
            foreach (var runner in Runners)
            {
                try
                {
                    RunnerTasks.Add(Task.Run(() => runner.Run()));
                }
                catch (Exception e)
                {
                    OE.LogCritical($"Adding runner job failed: Type: {runner?.GetType()?.Name};" +
                                   $" \n Failure: {e?.Message} ", e);
                }   
            }
            // Blocks until every runner returns; an exception thrown inside a runner is not caught
            // by the try above but surfaces here as an AggregateException.
            Task.WaitAll(RunnerTasks.ToArray());
        }
    }

    public interface IJobRunner
    {
        void Run();
    }
}

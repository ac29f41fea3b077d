/*
 * Starts every registered job processor on the thread pool and blocks until all have finished.
 * Register creates each processor through its parameterless constructor and stores it with no task
 * yet, so every Register call must come before Handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TorroZo.Core.Workflows
{
    public sealed class WorkflowEventHandler : IWorkflowEventHandler
    {
        public OeCore OeCore { get; set; }

        /// <summary>
        /// Construction fails unless the core's RabbitMq connection reports Initialized.
        /// </summary>
        public WorkflowEventHandler(OeCore oeCore)
        {
            if (!oeCore.RabbitMq.Initialized)
            {
                throw new TorroZoException("Job handler require active rabbmitMq. Failed.");
            }

            OeCore     = oeCore;
            Processors = new();
        }

        private Dictionary<IJobProcessor, Task> Processors { get; set; }

        /// <summary>
        /// Returns this for chaining even when creation fails; such failures, including the one
        /// thrown just below, are only logged.
        /// </summary>
        public WorkflowEventHandler Register<T>() where T : IJobProcessor
        {
            try
            {
                if (Activator.CreateInstance<T>() is { } processor)
                {
                    Processors.Add(processor, null);
                }
                else
                {
                    throw new TorroZoException("Cannot instantiate job handler T");
                }
            }
            catch (Exception e)
            {
                OeCore.LogError($"Error: Registering job handler failed for T : {e.Message}", e);
            }

            return this;
        }

        public void Handle()
        {
            foreach (var processor in Processors.Keys)
            {
                try
                {
                    // The try guards only the start of the task; an exception from Run itself
                    // surfaces when WaitAll rethrows it inside an AggregateException.
                    Processors[processor] = Task.Run(() =>
                    {
                        processor.Run();
                    });
                }
                catch (Exception e)
                {
                    OeCore.LogCritical($"Adding job handler failed: Type: {processor?.GetType()?.Name};" +
                                       $" \n Failure: {e?.Message} ", e);
                }
            }

            // With no registered processors, WaitAll gets an empty array and returns at once.
            Task.WaitAll(Processors.Select(c => c.Value).ToArray());
        }
    }
}

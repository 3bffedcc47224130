/*
 * Adapts IProgress of UpdateProgress to a Unity event, so listeners added to ProgressChanged
 * receive every report. Report passes each value straight to OnProgressChanged. That method
 * invokes the event on the caller's thread and discards any exception a listener throws, so
 * reporting never fails.
 */
using System;
using UnityEngine.Events;
using MHLab.Patch.Core.Client.Progresses;

namespace MHLab.Patch.Utilities
{
    public sealed class ProgressReporterEvent : UnityEvent<UpdateProgress>
    {
        
    }

    public sealed class ProgressReporter : IProgress<UpdateProgress>
    {
        public ProgressReporterEvent ProgressChanged;

        public ProgressReporter()
        {
            this.ProgressChanged = new ProgressReporterEvent();
        }

        private void OnProgressChanged(UpdateProgress progress)
        {
            // Copying to a local means the null check and the invoke use the same instance.
            var handler = ProgressChanged;
            if (handler != null)
            {
                try
                {
                    // Runs on whichever thread called Report.
                    handler.Invoke(progress);
                }
                catch
                {
                }
            }
        }

        public void Report(UpdateProgress value)
        {
            OnProgressChanged(value);
        }
    }
}

/*
 * A progress model that only shows a finished state for a while. With a positive delay, it starts
 * as DoneSucessfully, and StartProcess blocks for that delay before clearing the status to None.
 * With a zero or negative delay, it starts at None and StartProcess returns at once. It always
 * returns true.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ValidationForm
{
    public class ProgressDoneModel : ProgressModel
    {
        private readonly TimeSpan _delay;

        public ProgressDoneModel(TimeSpan delay)
        {
            _delay = delay;
            if (_delay > TimeSpan.Zero)
            {
                ProgressStatus = ProgressStatus.DoneSucessfully;
            }
            else
            {
                ProgressStatus = ProgressStatus.None;
            }
        }

        public override bool StartProcess()
        {
            if (_delay > TimeSpan.Zero)
            {
                Task.Run(() =>
                {
                    // Wait blocks the calling thread for the whole delay. ProgressView calls
                    // StartProcess from a BackgroundWorker, so the window stays responsive during
                    // the wait.
                    Thread.Sleep(_delay);
                }).Wait();

                ProgressStatus = ProgressStatus.None;
            }
            
            return true;
        }
    }
}

/*
 * Runs a callback on thread-pool tasks: after the due time, a loop invokes it with the given state
 * and then waits one period, until this source's own token is cancelled; disposing cancels first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GalroVex
{
    internal sealed class Timer : CancellationTokenSource
    {
        internal Timer(
            Action<object> callback, object state,
            int millisecondsDueTime, int millisecondsPeriod,
            bool waitForCallbackBeforeNextPeriod = false)
        {
            // The continuation runs only if the first delay completes, so cancelling before the
            // due time means the callback never runs.
            Task.Delay(millisecondsDueTime, Token).ContinueWith(async (t, s) =>
            {
                var tuple = (Tuple<Action<object>, object>)s;
                while (!IsCancellationRequested)
                {
                    if (waitForCallbackBeforeNextPeriod) tuple.Item1(tuple.Item2);
                    else Task.Run(() => tuple.Item1(tuple.Item2));
                    await Task.Delay(millisecondsPeriod, Token).ConfigureAwait(false);
                }
            },
            Tuple.Create(callback, state), CancellationToken.None,
            TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Cancel();
            base.Dispose(disposing);
        }
    }
}

// Stand-in for Cysharp UniTask's player loop runner: pending Yield/Delay timers, ticked once a frame after coroutines.
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    internal static class PlayerLoop
    {
        private static readonly List<Timer> _timers = new();

        static PlayerLoop()
        {
            UnityHost.AfterCoroutines += Tick;
            UnityHost.Resetting += _timers.Clear;
        }

        // A zero-second timer is a Yield: it completes on the first tick of a later frame.
        public static UniTask Schedule(double seconds, bool unscaled, CancellationToken cancellationToken)
        {
            var source = new UniTaskCompletionSource();
            if (cancellationToken.IsCancellationRequested)
            {
                source.TrySetCanceled(cancellationToken);
                return source.Task;
            }

            _timers.Add(new Timer
            {
                Source = source,
                Seconds = seconds,
                Unscaled = unscaled,
                Frame = Time.frameCount,
                Token = cancellationToken
            });
            return source.Task;
        }

        private static void Tick()
        {
            Timer[] timers = _timers.ToArray();
            foreach (Timer timer in timers)
            {
                bool canceled = timer.Token.IsCancellationRequested;
                if (!canceled)
                {
                    // Not in the frame that created it, as UniTask's Update runner.
                    if (timer.Frame == Time.frameCount)
                    {
                        continue;
                    }

                    // Summed in double so that 60 frames of 1/60 s make a full second.
                    timer.Elapsed += timer.Unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                    if (timer.Elapsed < timer.Seconds)
                    {
                        continue;
                    }
                }

                _timers.Remove(timer);
                try
                {
                    if (canceled)
                    {
                        timer.Source.TrySetCanceled(timer.Token);
                    }
                    else
                    {
                        timer.Source.TrySetResult();
                    }
                }
                catch (System.Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        private sealed class Timer
        {
            public UniTaskCompletionSource Source;
            public double Seconds;
            public double Elapsed;
            public bool Unscaled;
            public int Frame;
            public CancellationToken Token;
        }
    }
}

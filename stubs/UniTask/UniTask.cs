// Stand-in for Cysharp UniTask: UniTask/UniTaskVoid awaitables, Yield and Delay on the frame loop.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        Update
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly UniTaskCompletionSource _source;

        internal UniTask(UniTaskCompletionSource source)
        {
            _source = source;
        }

        /// <summary>
        /// The timing argument is ignored in this stub, which always schedules on its own frame
        /// loop with no delay, unlike UniTask, which resumes at the requested player-loop timing.
        /// </summary>
        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken)
        {
            return PlayerLoop.Schedule(0f, false, cancellationToken);
        }

        public static UniTask Delay(
            TimeSpan delayTimeSpan,
            bool ignoreTimeScale = false,
            CancellationToken cancellationToken = default)
        {
            return PlayerLoop.Schedule(delayTimeSpan.TotalSeconds, ignoreTimeScale, cancellationToken);
        }

        public Awaiter GetAwaiter()
        {
            return new Awaiter(_source);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTaskCompletionSource _source;

            internal Awaiter(UniTaskCompletionSource source)
            {
                _source = source;
            }

            public bool IsCompleted => _source == null || _source.IsDone;

            public void GetResult()
            {
                _source?.GetResult();
            }

            public void OnCompleted(Action continuation)
            {
                _source.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                _source.OnCompleted(continuation);
            }
        }
    }

    // Returned by `async UniTaskVoid` methods: fire and forget, failures are logged by the builder.
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }
}

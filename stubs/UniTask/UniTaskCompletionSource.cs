// Stand-in for Cysharp UniTask's UniTaskCompletionSource: a promise completed by hand; continuations run synchronously.
using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource
    {
        private Action _continuation;
        private ExceptionDispatchInfo _error;

        public UniTask Task => new UniTask(this);

        internal bool IsDone { get; private set; }

        public bool TrySetResult()
        {
            return TryComplete(null);
        }

        public bool TrySetCanceled(CancellationToken cancellationToken = default)
        {
            return TryComplete(new OperationCanceledException(cancellationToken));
        }

        public bool TrySetException(Exception exception)
        {
            return TryComplete(exception);
        }

        internal void OnCompleted(Action continuation)
        {
            if (IsDone)
            {
                continuation();
            }
            else
            {
                _continuation += continuation;
            }
        }

        internal void GetResult()
        {
            if (!IsDone)
            {
                throw new InvalidOperationException("UniTask is not completed yet.");
            }

            _error?.Throw();
        }

        private bool TryComplete(Exception error)
        {
            if (IsDone)
            {
                return false;
            }

            IsDone = true;
            _error = error != null ? ExceptionDispatchInfo.Capture(error) : null;
            Action continuation = _continuation;
            _continuation = null;
            continuation?.Invoke();
            return true;
        }
    }
}

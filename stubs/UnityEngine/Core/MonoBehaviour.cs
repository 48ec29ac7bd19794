// Stand-in for UnityEngine.MonoBehaviour, Coroutine and the coroutine yield instructions (Unity engine).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _started;
        internal bool _enableNotified;

        // Runs the routine up to its first yield now; the frame loop resumes it.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null.");
                return null;
            }

            if (!_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }

            var coroutine = new Coroutine(this, routine);
            UnityHost.s_coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine._owner == this)
            {
                routine.Stop();
            }
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private int _resumeFrame;
        private double _resumeTime = double.NegativeInfinity;
        internal bool _done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal void Stop()
        {
            _done = true;
            _stack.Clear();
        }

        internal bool Ready => !_done && Time.frameCount >= _resumeFrame && Time.s_unscaledTime >= _resumeTime;

        // Advances until the routine waits or ends; a nested IEnumerator runs to its end before its parent resumes.
        internal void Step()
        {
            _resumeTime = double.NegativeInfinity;
            while (!_done && _stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e, _owner);
                    Stop();
                    break;
                }

                if (_done)
                {
                    break;
                }

                if (!moved)
                {
                    _stack.Pop();
                    continue;
                }

                // Anything else yielded, including another Coroutine, resumes on the next frame in
                // this stub, unlike Unity, which waits for a yielded Coroutine to finish.
                switch (top.Current)
                {
                    case IEnumerator nested:
                        _stack.Push(nested);
                        continue;
                    case WaitForSecondsRealtime wait:
                        _resumeTime = Time.s_unscaledTime + wait.waitTime;
                        break;
                }

                _resumeFrame = Time.frameCount + 1;
                return;
            }

            _done = true;
        }
    }

    public sealed class WaitForSecondsRealtime
    {
        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }
    }
}

// Stand-in for Unity's player (host side), the one file of host calls: runs frames, loads registered scenes, makes prefab
// assets, resets between tests, feeds input and sets the screen size.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class UnityHost
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Object> s_pendingDestroy = new List<Object>();

        // While above zero, Awake/OnEnable wait (scene build, Instantiate) and run together afterwards.
        internal static int s_suspend;

        internal static bool InFrame { get; private set; }

        // UniTask continuations run here, after coroutines and before LateUpdate.
        internal static event Action AfterCoroutines;

        // Input devices clear their this-frame flags here.
        internal static event Action FrameEnded;

        // Other stand-ins drop their per-run state here.
        internal static event Action Resetting;

        // One frame: Start for new behaviours, Update, coroutines, AfterCoroutines, LateUpdate, pending destroys, a pending scene load, FrameEnded.
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            if (InFrame)
            {
                throw new InvalidOperationException("RunFrame cannot run inside a frame.");
            }

            InFrame = true;
            try
            {
                // Time advances by the step given, not by measured frame time as in Unity.
                Time.Advance(deltaTime);
                // Unlike Unity, no FixedUpdate step runs.
                RunStarts();
                foreach (MonoBehaviour mb in s_behaviours.ToArray())
                {
                    if (mb._started && mb._enableNotified && !mb._destroyed)
                    {
                        Send(mb, "Update");
                    }
                }

                foreach (Coroutine coroutine in s_coroutines.ToArray())
                {
                    if (coroutine.Ready)
                    {
                        coroutine.Step();
                    }
                }

                s_coroutines.RemoveAll(c => c._done);
                AfterCoroutines?.Invoke();
                foreach (MonoBehaviour mb in s_behaviours.ToArray())
                {
                    if (mb._started && mb._enableNotified && !mb._destroyed)
                    {
                        Send(mb, "LateUpdate");
                    }
                }

                ProcessDestroys();
                SceneManager.RunPendingLoad();
                ProcessDestroys();
                FrameEnded?.Invoke();
            }
            finally
            {
                InFrame = false;
            }
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                RunFrame();
            }
        }

        public static void RunSeconds(float seconds)
        {
            const float deltaTime = 1f / 60f;
            for (double elapsed = 0d; elapsed + 1e-6 < seconds; elapsed += deltaTime)
            {
                RunFrame(deltaTime);
            }
        }

        // The builder creates the scene's objects; their Awake/OnEnable run after it returns, as when Unity loads a scene.
        public static void RegisterScene(string name, Action build)
        {
            SceneManager.s_builders[name] = build;
        }

        // Unloads the current scene (OnDisable/OnDestroy) and builds the named one now; inside a frame, at the frame's end.
        public static void LoadScene(string name)
        {
            if (!SceneManager.s_builders.ContainsKey(name))
            {
                throw new ArgumentException($"Scene '{name}' is not registered.", nameof(name));
            }

            if (InFrame)
            {
                SceneManager.LoadScene(name, LoadSceneMode.Single);
            }
            else
            {
                SceneManager.LoadNow(name);
            }
        }

        // A prefab asset: it and everything added or parented under it get no callbacks and are not found by Find*;
        // its instances are ordinary scene objects. Add components after creating it.
        public static GameObject CreatePrefabAsset(string name)
        {
            var go = new GameObject(name);
            go._isPrefabAsset = true;
            return go;
        }

        // Destroys every object now (with OnDisable/OnDestroy), forgets registered scenes and resets time.
        public static void Reset()
        {
            InFrame = false;
            s_suspend = 0;
            foreach (GameObject go in s_objects.ToArray())
            {
                if (!go._destroyed && go._transform._parent == null)
                {
                    DestroyNow(go);
                }
            }

            s_objects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_pendingDestroy.Clear();
            Time.Reset();
            SceneManager.Reset();
            Resetting?.Invoke();
        }

        private static void RunStarts()
        {
            bool any = true;
            for (int pass = 0; any && pass < 100; pass++)
            {
                any = false;
                foreach (MonoBehaviour mb in s_behaviours.ToArray())
                {
                    if (!mb._started && mb._enableNotified && !mb._destroyed)
                    {
                        mb._started = true;
                        any = true;
                        Send(mb, "Start");
                    }
                }
            }
        }

        private static void ProcessDestroys()
        {
            while (s_pendingDestroy.Count > 0)
            {
                Object[] batch = s_pendingDestroy.ToArray();
                s_pendingDestroy.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void QueueDestroy(Object obj) => s_pendingDestroy.Add(obj);

        // Host-side input: plays the player's hands, read through Pointer.current, Keyboard.current and the legacy Input.
        // Moves the pointer in screen pixels; the moves of one frame add up to its delta.
        public static void PointerMove(Vector2 position)
        {
            var pointer = Pointer.current;
            pointer.delta.Set(pointer.delta.ReadValue() + position - pointer.position.ReadValue());
            pointer.position.Set(position);
        }

        public static void PointerDown() => Pointer.current.press.Set(true);

        public static void PointerUp() => Pointer.current.press.Set(false);

        // The pointer is a finger: the legacy Input reports it as touch 0 while pressed.
        public static void SetTouch(bool isTouch) => Pointer.IsTouch = isTouch;

        public static void KeyDown(Key key) => Keyboard.current.Control(key).Set(true);

        public static void KeyUp(Key key) => Keyboard.current.Control(key).Set(false);

        // Mouse wheel for the legacy Input.mouseScrollDelta (notches; positive y scrolls up).
        public static void MouseScroll(Vector2 delta) => Input.AddScroll(delta);

        // Host-side screen and cameras: the screen size, how often a camera rendered.
        public static void SetScreenSize(int width, int height)
        {
            Screen._width = Mathf.Max(1, width);
            Screen._height = Mathf.Max(1, height);
        }

        public static int GetRenderCount(Camera camera) => camera._renderCount;
    }
}

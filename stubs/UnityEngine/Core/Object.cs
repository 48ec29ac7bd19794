// Stand-in for UnityEngine.Object (Unity engine): identity, name, destroyed-equals-null, Instantiate, Destroy, FindObjectsByType.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    public enum FindObjectsInactive
    {
        Exclude,
        Include
    }

    public class Object
    {
        private static int s_nextInstanceId;
        private readonly int _instanceId = ++s_nextInstanceId;
        private string _name = string.Empty;
        internal bool _destroyed;
        internal bool _destroyPending;
        internal bool _dying;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        public HideFlags hideFlags { get; set; }

        internal virtual string GetName() => _name;

        internal virtual void SetName(string value) => _name = value ?? string.Empty;

        public int GetInstanceID() => _instanceId;

        public override string ToString() => _destroyed ? "null" : $"{name} ({GetType().FullName})";

        public override int GetHashCode() => _instanceId;

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return _destroyed;
            }

            return other is Object o && Compare(this, o);
        }

        public static bool operator ==(Object x, Object y) => Compare(x, y);

        public static bool operator !=(Object x, Object y) => !Compare(x, y);

        private static bool Compare(Object x, Object y)
        {
            bool xNull = (object)x == null;
            bool yNull = (object)y == null;
            if (xNull && yNull)
            {
                return true;
            }

            if (yNull)
            {
                // Here only a destroyed object equals null; Unity also treats an object with no
                // native counterpart, such as a component made with new, as null.
                return x._destroyed;
            }

            if (xNull)
            {
                return y._destroyed;
            }

            return ReferenceEquals(x, y);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var clone = UnityHost.Clone(original, out Transform t);
            t?.SetParent(parent, false);
            UnityHost.FinishClone(t);
            return clone;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, position, rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var clone = UnityHost.Clone(original, out Transform t);
            if (t != null)
            {
                t.SetParent(parent, false);
                t.SetPositionAndRotation(position, rotation);
            }

            UnityHost.FinishClone(t);
            return clone;
        }

        // Unity destroys at the end of the current frame (after LateUpdate).
        public static void Destroy(Object obj)
        {
            if (obj == null || obj._destroyPending)
            {
                return;
            }

            obj._destroyPending = true;
            UnityHost.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                // This stub takes no allowDestroyingAssets argument and never refuses, whereas
                // Unity refuses to destroy an asset unless that argument is true.
                UnityHost.DestroyNow(obj);
            }
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            IEnumerable<T> found = UnityHost.FindLive<T>(findObjectsInactive == FindObjectsInactive.Include);
            if (sortMode == FindObjectsSortMode.InstanceID)
            {
                found = found.OrderBy(o => o.GetInstanceID());
            }

            return found.ToArray();
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return UnityHost.FindLive<T>(false).FirstOrDefault();
        }
    }
}

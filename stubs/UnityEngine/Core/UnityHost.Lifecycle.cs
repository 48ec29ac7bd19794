// Stand-in for Unity's object lifecycle (Unity engine internals): messages, activation, destruction, Find and Instantiate's copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class UnityHost
    {
        private const BindingFlags DeclaredInstance =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        // Calls the most derived parameterless method of that name, public or not; exceptions are logged as Unity does.
        internal static void Send(MonoBehaviour mb, string message)
        {
            Type type = mb.GetType();
            if (!s_messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, DeclaredInstance, null, Type.EmptyTypes, null);
                }

                s_messages[(type, message)] = method;
            }

            if (method == null)
            {
                return;
            }

            try
            {
                if (method.Invoke(mb, null) is IEnumerator routine)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, mb);
            }
        }

        internal static Component CreateComponent(GameObject go, Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = go;
            go._components.Add(component);
            if (component is MonoBehaviour mb)
            {
                s_behaviours.Add(mb);
            }

            return component;
        }

        internal static void ComponentAdded(Component component)
        {
            if (component is MonoBehaviour mb && s_suspend == 0)
            {
                SyncBehaviour(mb);
            }
        }

        // AddComponent<RectTransform>: the new transform takes the old one's pose, parent slot and children.
        internal static Transform ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go._transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t._gameObject = go;
            t.CopyPoseFrom(old);
            t._parent = old._parent;
            if (old._parent != null)
            {
                old._parent._children[old._parent._children.IndexOf(old)] = t;
            }

            foreach (Transform child in old._children)
            {
                child._parent = t;
                t._children.Add(child);
            }

            old._children.Clear();
            old._parent = null;
            old._destroyed = true;
            go._components[0] = t;
            go._transform = t;
            return t;
        }

        internal static void ActivityChanged(Transform t, bool nowActive)
        {
            if (nowActive)
            {
                SyncTree(t);
            }
            else
            {
                Deactivate(t);
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (behaviour is not MonoBehaviour mb)
            {
                return;
            }

            if (mb._enabled)
            {
                if (mb._awoken && s_suspend == 0)
                {
                    SyncBehaviour(mb);
                }
            }
            else if (mb._enableNotified)
            {
                mb._enableNotified = false;
                Send(mb, "OnDisable");
            }
        }

        internal static void SyncAll()
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go._transform._parent == null)
                {
                    SyncTree(go._transform);
                }
            }
        }

        // Awake once and OnEnable for each behaviour of an active hierarchy, parent first, component by component.
        private static void SyncTree(Transform t)
        {
            GameObject go = t._gameObject;
            if (s_suspend > 0 || go._destroyed || go._dying || !go.activeInHierarchy)
            {
                return;
            }

            foreach (Component c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    SyncBehaviour(mb);
                }
            }

            foreach (Transform child in t._children.ToArray())
            {
                SyncTree(child);
            }
        }

        private static void SyncBehaviour(MonoBehaviour mb)
        {
            if (mb._destroyed || mb._dying || mb._gameObject._dying || !mb._gameObject.activeInHierarchy)
            {
                return;
            }

            if (!mb._awoken)
            {
                mb._awoken = true;
                Send(mb, "Awake");
            }

            if (mb._enabled && !mb._enableNotified && !mb._destroyed && mb._gameObject.activeInHierarchy)
            {
                mb._enableNotified = true;
                Send(mb, "OnEnable");
            }
        }

        // The hierarchy became inactive: coroutines stop, enabled behaviours get OnDisable.
        private static void Deactivate(Transform t)
        {
            foreach (Component c in t._gameObject._components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                    if (mb._enableNotified)
                    {
                        mb._enableNotified = false;
                        Send(mb, "OnDisable");
                    }
                }
            }

            foreach (Transform child in t._children.ToArray())
            {
                if (child._gameObject._activeSelf)
                {
                    Deactivate(child);
                }
            }
        }

        private static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine coroutine in s_coroutines)
            {
                if (coroutine._owner == mb)
                {
                    coroutine.Stop();
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed || obj._dying)
            {
                return;
            }

            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform:
                    obj._destroyPending = false;
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component component:
                    DestroyComponent(component);
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        // OnDisable for the enabled ones, then OnDestroy for the awoken ones, then the whole hierarchy is gone.
        private static void DestroyGameObject(GameObject go)
        {
            var tree = new List<GameObject>();
            CollectTree(go._transform, tree);
            foreach (GameObject g in tree)
            {
                g._dying = true;
            }

            Deactivate(go._transform);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g._components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb._awoken && !mb._destroyed && !mb._dying)
                    {
                        mb._dying = true;
                        Send(mb, "OnDestroy");
                    }
                }
            }

            foreach (GameObject g in tree)
            {
                foreach (Component c in g._components)
                {
                    c._destroyed = true;
                    if (c is MonoBehaviour mb)
                    {
                        StopCoroutines(mb);
                        s_behaviours.Remove(mb);
                    }
                }

                g._destroyed = true;
                s_objects.Remove(g);
            }

            go._transform._parent?._children.Remove(go._transform);
        }

        private static void DestroyComponent(Component component)
        {
            component._dying = true;
            if (component is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                if (mb._enableNotified)
                {
                    mb._enableNotified = false;
                    Send(mb, "OnDisable");
                }

                if (mb._awoken)
                {
                    Send(mb, "OnDestroy");
                }

                s_behaviours.Remove(mb);
            }

            component._gameObject._components.Remove(component);
            component._destroyed = true;
        }

        private static void CollectTree(Transform t, List<GameObject> into)
        {
            into.Add(t._gameObject);
            foreach (Transform child in t._children)
            {
                CollectTree(child, into);
            }
        }

        // Live scene objects in creation order: no prefab assets, inactive ones only when asked.
        internal static IEnumerable<T> FindLive<T>(bool includeInactive) where T : Object
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go._destroyed || go.IsPrefabAsset || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }

                if (go is T found)
                {
                    yield return found;
                    continue;
                }

                foreach (Component c in go._components.ToArray())
                {
                    if (c is T match && !c._destroyed)
                    {
                        yield return match;
                    }
                }
            }
        }

        // Instantiate: copies the hierarchy and components with callbacks held until FinishClone.
        internal static T Clone<T>(T original, out Transform cloneRoot) where T : Object
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            // Unity can instantiate any UnityEngine.Object, such as a ScriptableObject or a
            // material; this stub accepts only a GameObject or a component and throws
            // NotSupportedException for the rest.
            GameObject source = original as GameObject ?? (original as Component)?._gameObject
                ?? throw new NotSupportedException("Only GameObjects and components can be instantiated here.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            s_suspend++;
            try
            {
                GameObject clone = CloneTree(source, map);
                clone.name = source.name + "(Clone)";
                foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                {
                    if (pair.Key is Component)
                    {
                        CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
                    }
                }

                cloneRoot = clone._transform;
                return (T)map[original];
            }
            catch
            {
                s_suspend--;
                throw;
            }
        }

        internal static void FinishClone(Transform cloneRoot)
        {
            s_suspend--;
            SyncTree(cloneRoot);
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name)
            {
                _activeSelf = source._activeSelf,
                layer = source.layer,
                tag = source.tag,
                hideFlags = source.hideFlags
            };
            if (source._transform.GetType() != typeof(Transform))
            {
                ReplaceTransform(go, source._transform.GetType());
            }

            go._transform.CopyPoseFrom(source._transform);
            map[source] = go;
            map[source._transform] = go._transform;
            for (int i = 1; i < source._components.Count; i++)
            {
                Component original = source._components[i];
                Component copy = CreateComponent(go, original.GetType());
                if (original is Behaviour behaviour)
                {
                    ((Behaviour)copy)._enabled = behaviour._enabled;
                }

                map[original] = copy;
            }

            foreach (Transform child in source._transform._children)
            {
                GameObject childCopy = CloneTree(child._gameObject, map);
                childCopy._transform._parent = go._transform;
                go._transform._children.Add(childCopy._transform);
            }

            return go;
        }

        // Game types copy Unity's serialized fields (public or [SerializeField], not readonly, not [NonSerialized]);
        // stand-in types (this assembly) copy all their fields but [NonSerialized]. Delegates are never copied.
        private static void CopyFields(object source, object target, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != typeof(object) && !IsCoreBase(t); t = t.BaseType)
            {
                bool standIn = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in t.GetFields(DeclaredInstance))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute)) || IsDelegateLike(field.FieldType)
                        || (!standIn && (field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField)) || field.IsDefined(typeof(SerializeReference))))))
                    {
                        continue;
                    }

                    field.SetValue(target, CopyValue(field.GetValue(source), map));
                }
            }
        }

        private static bool IsCoreBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        private static bool IsDelegateLike(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t))
            {
                return true;
            }

            if (t.IsArray)
            {
                return IsDelegateLike(t.GetElementType());
            }

            return t.IsGenericType && Array.Exists(t.GetGenericArguments(), IsDelegateLike);
        }

        // Object references inside the copied hierarchy point at their copies; lists, arrays and [Serializable] types
        // (not the runtime library's) are copied; everything else is shared.
        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string)
            {
                return value;
            }

            if (value is Object obj)
            {
                return map.TryGetValue(obj, out object mapped) ? mapped : obj;
            }

            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum)
            {
                return value;
            }

            // A plain serializable object that two fields share is copied once and stays shared in
            // the clone, whereas Unity's serializer, outside [SerializeReference], gives each
            // field its own copy.
            if (map.TryGetValue(value, out object done))
            {
                return done;
            }

            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }

                return copy;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyValue(item, map));
                }

                return copy;
            }

            if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
            {
                object copy = type.IsValueType || type.GetConstructor(DeclaredInstance, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                if (!type.IsValueType)
                {
                    map[value] = copy;
                }

                CopyFields(value, copy, type, map);
                return copy;
            }

            // Values of any other type, such as a Dictionary or HashSet in a public field, end up
            // as the same instance in original and clone here; Unity does not serialize such
            // fields, so its clone keeps whatever its own field initializer made.
            return value;
        }
    }
}

// Stand-in for UnityEngine.GameObject (Unity engine): components, activity, layer, tag, scene and component look-ups.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        internal bool _isPrefabAsset;
        internal int _sceneHandle;

        public GameObject(string name)
        {
            this.name = name;
            _sceneHandle = SceneManager.CreationSceneHandle;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            UnityHost.s_objects.Add(this);
        }

        public Transform transform => _transform;

        public bool activeSelf => _activeSelf;

        // Prefab assets are never active in a hierarchy: they are not in a scene.
        public bool activeInHierarchy => !IsPrefabAsset && ActiveInChain;

        internal bool ActiveInChain
        {
            get
            {
                for (Transform t = _transform; t != null; t = t._parent)
                {
                    if (!t._gameObject._activeSelf)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        internal bool IsPrefabAsset => _transform.root._gameObject._isPrefabAsset;

        /// <summary>
        /// Any int is stored in this stub, unlike Unity, which accepts only layers 0 to 31 and logs
        /// an error otherwise.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted in this stub, unlike Unity, where setting a tag that is not
        /// defined throws.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public Scene scene => IsPrefabAsset ? default : new Scene(_transform.root._gameObject._sceneHandle);

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }

            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy)
            {
                UnityHost.ActivityChanged(_transform, !was);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError($"AddComponent: cannot add '{componentType.Name}' to '{name}'.");
                return null;
            }

            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogError($"AddComponent: '{name}' already has a '{componentType.Name}' (DisallowMultipleComponent).");
                return null;
            }

            foreach (RequireComponent require in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                Type required = require.m_Type0;
                if (required != null && !required.IsAbstract && GetComponent(required) == null)
                {
                    AddComponent(required);
                }
            }

            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return componentType == _transform.GetType() ? _transform : UnityHost.ReplaceTransform(this, componentType);
            }

            Component component = UnityHost.CreateComponent(this, componentType);
            UnityHost.ComponentAdded(component);
            return component;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }

            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T found)
                {
                    return found;
                }
            }

            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(_transform, includeInactive, found, true);
            return found.Count > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(_transform, includeInactive, found, false);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t != null; t = t._parent)
            {
                if (t._gameObject.activeInHierarchy && t._gameObject.GetComponent<T>() is T found)
                {
                    return found;
                }
            }

            return default;
        }

        private static bool Collect<T>(Transform t, bool includeInactive, List<T> found, bool firstOnly)
        {
            if (!includeInactive && !t._gameObject.activeInHierarchy)
            {
                return false;
            }

            foreach (Component c in t._gameObject._components)
            {
                if (c is T match)
                {
                    found.Add(match);
                    if (firstOnly)
                    {
                        return true;
                    }
                }
            }

            foreach (Transform child in t._children)
            {
                if (Collect(child, includeInactive, found, firstOnly))
                {
                    return true;
                }
            }

            return false;
        }
    }
}

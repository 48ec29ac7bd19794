// Stand-in for UnityEngine.Transform (Unity engine): local pose, world pose through the parent chain (TRS), hierarchy and sibling order.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only Self is defined here; Unity's Space enum also has World, with the value 0.
    /// </summary>
    public enum Space
    {
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        protected internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get => _localPosition;
            set => _localPosition = value;
        }

        /// <summary>
        /// Set-only in this stub, whereas Unity's localRotation can also be read; the local
        /// rotation is reached here only through localEulerAngles, rotation or CopyPoseFrom.
        /// </summary>
        public Quaternion localRotation
        {
            set => _localRotation = Normalize(value);
        }

        /// <summary>
        /// Set-only in this stub, whereas Unity's localScale can also be read; the stored scale
        /// shows only through lossyScale and the point transforms.
        /// </summary>
        public Vector3 localScale
        {
            set => _localScale = value;
        }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 localEulerAngles
        {
            get => _localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 up => rotation * Vector3.up;

        public Vector3 right => rotation * Vector3.right;

        public Transform parent => _parent;

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t._parent != null)
                {
                    t = t._parent;
                }

                return t;
            }
        }

        public int childCount => _children.Count;

        public int hierarchyCount => CountSubtree(root);

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, while Unity
        /// throws a UnityException for a child index out of bounds.
        /// </summary>
        public Transform GetChild(int index) => _children[index];

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            Transform newParent = parent == null ? null : parent;
            if (newParent == _parent)
            {
                return;
            }

            if (newParent != null && newParent.IsChildOf(this))
            {
                Debug.LogError($"SetParent: '{name}' cannot become a child of its own descendant.");
                return;
            }

            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = _gameObject.activeInHierarchy;
            _gameObject._sceneHandle = root._gameObject._sceneHandle;
            _parent?._children.Remove(this);
            _parent = newParent;
            newParent?._children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                _localScale = newParent == null ? worldScale : Divide(worldScale, newParent.lossyScale);
            }

            if (wasActive != _gameObject.activeInHierarchy)
            {
                UnityHost.ActivityChanged(this, !wasActive);
            }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.rotation = rotation;
            this.position = position;
        }

        // Space.Self is the only space the game names.
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            localRotation = _localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 inParent = _localPosition + _localRotation * Vector3.Scale(_localScale, position);
            return _parent == null ? inParent : _parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 inParent = _parent == null ? position : _parent.InverseTransformPoint(position);
            return Divide(Quaternion.Inverse(_localRotation) * (inParent - _localPosition), _localScale);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t._parent)
            {
                if (t == parent)
                {
                    return true;
                }
            }

            return false;
        }

        // Root objects report their order among their scene's roots; reordering roots is not modelled.
        public int GetSiblingIndex()
        {
            if (_parent != null)
            {
                return _parent._children.IndexOf(this);
            }

            int index = 0;
            foreach (GameObject go in UnityHost.s_objects)
            {
                if (go == _gameObject)
                {
                    return index;
                }

                if (go._transform._parent == null && go._sceneHandle == _gameObject._sceneHandle)
                {
                    index++;
                }
            }

            return index;
        }

        public void SetSiblingIndex(int index)
        {
            if (_parent == null)
            {
                return;
            }

            _parent._children.Remove(this);
            _parent._children.Insert(Mathf.Clamp(index, 0, _parent._children.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        internal void CopyPoseFrom(Transform other)
        {
            _localPosition = other._localPosition;
            _localRotation = other._localRotation;
            _localScale = other._localScale;
        }

        private static int CountSubtree(Transform t)
        {
            int count = 1;
            foreach (Transform child in t._children)
            {
                count += CountSubtree(child);
            }

            return count;
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }

        private static Quaternion Normalize(Quaternion q)
        {
            float length = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return length < 1e-12f ? Quaternion.identity : new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }
    }
}

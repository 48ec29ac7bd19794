/*
 * Wraps a string id that is trimmed before it is compared or hashed ordinally, so " a " and "a"
 * are equal and hash alike. A null or whitespace-only value counts as empty and invalid.
 */
using System;

namespace RalriLio.Game.Configuration
{
    [Serializable]
    public struct ContentId : IEquatable<ContentId>
    {
        [UnityEngine.SerializeField]
        private string _value;

        public ContentId(string value)
        {
            _value = value;
        }

        public bool IsValid => Text.Length > 0;

        private string Text => _value?.Trim() ?? string.Empty;

        public bool Equals(ContentId other) => string.Equals(Text, other.Text, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is ContentId other && Equals(other);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Text);

        public override string ToString() => Text;
    }
}

/*
 * Base for serialized content entries, giving each an id and display name, set in the inspector or
 * by subclasses through InitializeIdentity.
 */
using System;

namespace RalriLio.Game.Configuration
{
    [Serializable]
    public abstract class ContentDefinition
    {
        [UnityEngine.SerializeField]
        private ContentId _id;

        [UnityEngine.SerializeField]
        private string _displayName;

        public ContentId Id => _id;
        public string DisplayName => _displayName;

        protected void InitializeIdentity(ContentId id, string displayName)
        {
            _id = id;
            _displayName = displayName;
        }
    }
}

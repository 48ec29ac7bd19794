using UnityEngine;

namespace RalriLio.Battlefield
{
    /// <summary>Marks the ground renderers that IsometricGroundCapture draws; they live on this object's layer.</summary>
    [DisallowMultipleComponent]
    public sealed class GroundCaptureSource : MonoBehaviour
    {
        /// <summary>
        /// Read live, so moving the object to another layer changes it.
        /// </summary>
        public int CaptureLayer => gameObject.layer;
    }
}

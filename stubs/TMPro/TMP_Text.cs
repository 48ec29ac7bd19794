// Stand-in for TextMesh Pro's TMP_Text (TMPro package): a plain text graphic that counts forced mesh updates.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public int MeshUpdateCount { get; private set; }

        // TMP skips an inactive text unless told to ignore the active state.
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            if (ignoreActiveState || isActiveAndEnabled)
            {
                // Counts only; TMP regenerates the mesh.
                MeshUpdateCount++;
            }
        }
    }
}

// Stand-ins for TextMesh Pro's TMP_Text and TextMeshPro (TMPro package): plain text graphics that count forced mesh updates.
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
                MeshUpdateCount++;
            }
        }
    }

    public class TextMeshPro : TMP_Text
    {
    }
}

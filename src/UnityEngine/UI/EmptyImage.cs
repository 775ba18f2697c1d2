using UnityEngine.Sprites;

namespace UnityEngine.UI
{
    /// <summary>
    /// Empty image is signal to empty graphics
    /// </summary>
    public class EmptyImage : MaskableGraphic
    {
        protected EmptyImage()
        {
            useLegacyMeshGeneration = false;
        }

        /// <summary>
        /// Draws nothing, yet as a Graphic it still catches raycasts, giving an invisible hit area.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            toFill.Clear();
        }
    }
}

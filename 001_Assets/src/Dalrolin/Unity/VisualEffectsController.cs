namespace Dalrolin.Unity
{
    using UnityEngine;

    /// <summary>
    /// The image effect of the visual effects camera: its picture goes through the visual effects
    /// material (noise, distortion, black level) into the virtual screen's render texture, and from
    /// there through the virtual screen material to the camera's target.
    /// </summary>
    public class VisualEffectsController : MonoBehaviour
    {
        private Material visualEffectsMaterial;
        private Material virtualScreenMaterial;
        private RenderTexture virtualScreenRenderTexture;

        /// <summary>
        /// While set, the picture is copied through unchanged.
        /// </summary>
        public bool DisableVisualEffects { get; set; }

        public void SetVisualEffectsParameters(Material visualEffectsMaterial, Material virtualScreenMaterial, RenderTexture virtualScreenRenderTexture)
        {
            this.visualEffectsMaterial = visualEffectsMaterial;
            this.virtualScreenMaterial = virtualScreenMaterial;
            this.virtualScreenRenderTexture = virtualScreenRenderTexture;
        }

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (DisableVisualEffects || visualEffectsMaterial == null || virtualScreenRenderTexture == null)
            {
                Graphics.Blit(source, destination);
                return;
            }

            Graphics.Blit(source, virtualScreenRenderTexture, visualEffectsMaterial);
            Graphics.Blit(virtualScreenRenderTexture, destination, virtualScreenMaterial);
        }
    }
}

using System;
using UnityEngine;

namespace Engineer.PostProcess
{
    /// <summary>
    /// Chains image-effect passes over one frame: each Blit renders into a second texture and
    /// makes it the ActiveBuffer, so the next pass reads the previous result. The frame's source
    /// texture is never written; the two working textures are temporary ones, released on
    /// Dispose.
    /// </summary>
    public sealed class EffectBuffer : IDisposable
    {
        private readonly RenderTexture source;
        private readonly RenderTexture[] workingBuffers = new RenderTexture[2];
        private int nextBuffer;

        public EffectBuffer(RenderTexture source)
        {
            this.source = source;
            ActiveBuffer = source;
        }

        /// <summary>
        /// The latest result; the source until a pass has run.
        /// </summary>
        public RenderTexture ActiveBuffer { get; private set; }

        /// <summary>
        /// Runs the material's pass over the active buffer.
        /// </summary>
        public void Blit(Material material, int pass)
        {
            Blit(ActiveBuffer, material, pass);
        }

        /// <summary>
        /// Renders the texture through the material's pass into the chain; without a material the
        /// texture is copied in as it is.
        /// </summary>
        public void Blit(Texture texture, Material material, int pass)
        {
            var target = TakeWorkingBuffer();

            if (material == null)
            {
                Graphics.Blit(texture, target);
            }
            else
            {
                Graphics.Blit(texture, target, material, pass);
            }

            ActiveBuffer = target;
        }

        /// <summary>
        /// Alternates between the two working textures, so the target is never the texture being
        /// read.
        /// </summary>
        private RenderTexture TakeWorkingBuffer()
        {
            if (workingBuffers[nextBuffer] == null)
            {
                workingBuffers[nextBuffer] = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
            }

            var target = workingBuffers[nextBuffer];
            nextBuffer = 1 - nextBuffer;
            target.DiscardContents();
            return target;
        }

        public void Dispose()
        {
            for (int i = 0; i < workingBuffers.Length; i++)
            {
                if (workingBuffers[i] != null)
                {
                    RenderTexture.ReleaseTemporary(workingBuffers[i]);
                    workingBuffers[i] = null;
                }
            }
            ActiveBuffer = source;
        }
    }
}

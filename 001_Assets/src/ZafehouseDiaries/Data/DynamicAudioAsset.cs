/*
 * Decodes audio entries by writing the raw bytes to a temporary file, loading the clip from that
 * path with SoundLoader, and deleting the file whether or not loading succeeds. Disposal destroys
 * the Unity clip.
 */
using System;
using System.IO;
using Dalrolin.Unity;
using Dalrolin.Unity.IO;
using UnityEngine;

namespace ZafehouseDiaries.Data
{
    public class DynamicAudioAsset : DynamicAsset<AudioClip>
    {
        #region Overrides

        public override AudioClip LoadBackingAsset(byte[] data)
        {
            string tempPath = Path.GetTempFileName();
            File.WriteAllBytes(tempPath, data);

            try
            {
                return SoundLoader.LoadSound(tempPath);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                File.Delete(tempPath);
            }
        }

        public override void DisposeOfAsset(AudioClip asset)
        {
            UnityEngine.Object.Destroy(asset);
        }

        #endregion
    }
}

/*
 * Turns a module entry's raw bytes into a Texture2D through TextureLoader when first requested,
 * and destroys that Unity texture when the cached asset is disposed.
 */
using System;
using Dalrolin.Collections.Generic;
using Dalrolin.Data;
using Dalrolin.Unity;
using Dalrolin.Unity.IO;
using UnityEngine;

namespace ZafehouseDiaries.Data
{
    public class DynamicTextureAsset : DynamicAsset<Texture2D>
    {
        #region Overrides

        public override Texture2D LoadBackingAsset(byte[] data)
        {
            return TextureLoader.LoadTexture(data, false);
        }

        public override void DisposeOfAsset(Texture2D asset)
        {
            UnityEngine.Object.Destroy(asset);
        }

        #endregion
    }
}

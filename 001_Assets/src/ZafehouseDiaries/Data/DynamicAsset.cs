/*
 * Wraps an asset stored inside a module's zip archive so that it is decoded only on first use.
 * Configure records the module and entry path. The Asset getter fetches the raw bytes through the
 * module and hands them to the subclass's LoadBackingAsset. Dispose passes the cached object to
 * DisposeOfAsset and clears it.
 */
using System;
using Dalrolin.Unity;
using Dalrolin.Unity.IO;
using UnityEngine;

namespace ZafehouseDiaries.Data
{
    public abstract class DynamicAsset<T> : IDisposable where T : class
    {
        private Module source;

        private string pathInModule;

        private T backingAsset;

        public string Name { get; protected set; }

        public T Asset
        {
            get
            {
                if (backingAsset == null)
                {
                    // Configure must have run first. After Dispose has cleared the cache, the next
                    // read loads the asset from the module again.
                    backingAsset = LoadBackingAsset(source.GetRawAssetDataFromModule(pathInModule));
                }

                return backingAsset;
            }
        }

        public void Configure(Module sourceModule, string pathToFileInModule, string name = null)
        {
            source = sourceModule;
            pathInModule = pathToFileInModule;

            Name = !string.IsNullOrEmpty(name) ? name : pathInModule;
        }

        #region Abstract

        public abstract T LoadBackingAsset(byte[] data);

        public abstract void DisposeOfAsset(T asset);

        #endregion

        #region Operators

        public static implicit operator T(DynamicAsset<T> asset)
        {
            if (asset == null)
            {
                return null;
            }

            return asset.Asset;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            if (backingAsset != null)
            {
                DisposeOfAsset(backingAsset);
            }

            backingAsset = null;
        }

        #endregion
    }
}

// Engine stand-in: AssetBundle (its assets come from BundleLoader) and AssetBundleRequest.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        internal readonly List<Object> assets = new List<Object>();

        /// <summary>The first asset in the file.</summary>
        public Object mainAsset { get { return assets.FirstOrDefault(); } }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

        /// <summary>By name and type; a GameObject asset also answers for a component type on its root.</summary>
        public Object LoadAsset(string name, Type type)
        {
            foreach (var asset in assets)
            {
                if (asset == null || asset.name != name) continue;
                if (type.IsInstanceOfType(asset)) return asset;
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(type) && go.GetComponent(type) != null) return go.GetComponent(type);
            }
            return null;
        }

        /// <summary>Done at once.</summary>
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest(LoadAsset(name, type)); }

        /// <summary>With true the loaded assets are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var asset in assets) DestroyImmediate(asset);
            assets.Clear();
            DestroyImmediate(this);
        }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset) { this.asset = asset; }
        public Object asset { get; private set; }
    }
}

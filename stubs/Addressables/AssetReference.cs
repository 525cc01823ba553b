// Stand-in for Unity's Addressables package (UnityEngine.AddressableAssets): AssetReference and its typed forms. A
// reference is the serialized GUID of an Addressable asset; its runtime key is that GUID as a Hash128 (invalid when
// empty), and it holds the asset once a loader has set it.
using System;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReferenceT<TObject> where TObject : Object
    {
        [SerializeField]
        protected string m_AssetGUID = "";

        [NonSerialized]
        private TObject m_Asset;

        public AssetReferenceT() { }

        public AssetReferenceT(string guid)
        {
            m_AssetGUID = guid ?? "";
        }

        public virtual string AssetGUID
        {
            get { return m_AssetGUID; }
        }

        public Hash128 RuntimeKey
        {
            get { return string.IsNullOrEmpty(m_AssetGUID) ? default(Hash128) : Hash128.Parse(m_AssetGUID); }
        }

        /// <summary>The loaded asset, or null while none is set.</summary>
        public TObject Asset
        {
            get { return m_Asset; }
        }

        public void SetAsset(TObject asset)
        {
            m_Asset = asset;
        }

        /// <summary>For logs: the asset's name when loaded, else the GUID.</summary>
        public string DebugName
        {
            get { return m_Asset != null ? m_Asset.name + " [" + m_AssetGUID + "]" : "[" + m_AssetGUID + "]"; }
        }

        public override string ToString()
        {
            return DebugName;
        }

        /// <summary>
        /// A typed reference is usable where the game asks for an untyped one (the same GUID).
        /// </summary>
        public static implicit operator AssetReference(AssetReferenceT<TObject> reference)
        {
            if (reference == null) return null;
            return reference as AssetReference ?? new AssetReference(reference.m_AssetGUID);
        }
    }

    [Serializable]
    public class AssetReference : AssetReferenceT<Object>
    {
        public AssetReference() { }

        public AssetReference(string guid) : base(guid) { }
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReference
    {
        public AssetReferenceGameObject() { }

        public AssetReferenceGameObject(string guid) : base(guid) { }
    }
}

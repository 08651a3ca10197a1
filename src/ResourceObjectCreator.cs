/*
 * Extends ObjectCreator's pool element with an asset bundle name, a prefab name and a locale. Each
 * is a private serialized string behind a plain get/set property, and the elements are kept in the
 * pools array.
 */
using UnityEngine;

public class ResourceObjectCreator : ObjectCreator
{

    /// <summary>
    /// Marked serializable so Unity stores each element of pools together with its three private
    /// fields.
    /// </summary>
    [System.Serializable]
    public class PoolElement : ObjectCreator.PoolElement
    {
        [SerializeField]
        private string _assetBundleName;
        [SerializeField]
        private string _prefabName;
        [SerializeField]
        private string _locale;

        public string assetBundleName
        {
            get
            {
                return _assetBundleName;
            }

            set
            {
                _assetBundleName = value;
            }
        }

        public string prefabName
        {
            get
            {
                return _prefabName;
            }

            set
            {
                _prefabName = value;
            }
        }

        public string locale
        {
            get
            {
                return _locale;
            }

            set
            {
                _locale = value;
            }
        }
    }

    /// <summary>
    /// Filled in the Inspector, one element per pool.
    /// </summary>
    public PoolElement[] pools;
}

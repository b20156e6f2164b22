// Stand-in for Fungus's CustomTag: an enabled tag's start/end symbols are replaced in Say text.
using System.Collections.Generic;
using UnityEngine;

namespace Fungus
{
    public class CustomTag : MonoBehaviour
    {
        [SerializeField] protected string tagStartSymbol;
        [SerializeField] protected string tagEndSymbol;
        [SerializeField] protected string replaceTagStartWith;
        [SerializeField] protected string replaceTagEndWith;

        public static List<CustomTag> activeCustomTags = new List<CustomTag>();

        public virtual string TagStartSymbol { get { return tagStartSymbol; } }
        public virtual string TagEndSymbol { get { return tagEndSymbol; } }
        public virtual string ReplaceTagStartWith { get { return replaceTagStartWith; } }
        public virtual string ReplaceTagEndWith { get { return replaceTagEndWith; } }

        protected virtual void OnEnable()
        {
            if (!activeCustomTags.Contains(this))
            {
                activeCustomTags.Add(this);
            }
        }

        protected virtual void OnDisable()
        {
            activeCustomTags.Remove(this);
        }
    }
}

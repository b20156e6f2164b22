/*
 * Base for a component that keeps a serialized list of child components of one type and treats the
 * active one as live. The list can be filled by hand or by CollectChildComponents, which scans
 * direct children only. Awake can collect the children and can deactivate all of them.
 * LiveComponent returns the first entry whose own object is active, and the lookups by name or by
 * reference scan the list in order. ReadOnlyAttribute is an empty marker property attribute.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZalnoFen
{
    public class ReadOnlyAttribute : PropertyAttribute { }

    public abstract class ComponentCollection<TComponent> : MonoBehaviour where TComponent : Component
    {
        public string CollectionName { get { if (!string.IsNullOrEmpty(collectionName)) return collectionName; return name; } }

        public virtual void CollectChildComponents()
        {
            components.Clear();
            // Enumerating a transform yields only its direct children. A child without a
            // TComponent is skipped.
            foreach (Transform t in transform)
            {
                var comp = t.GetComponent<TComponent>();
                if (comp)
                    components.Add(comp);
            }
        }

        public virtual TComponent LiveComponent
        {
            get
            {
                TComponent live = null;
                // activeSelf ignores the parent's state. The first active entry wins, and the
                // result is null if none is active or the list is empty. An entry that is not a
                // TComponent converts to null through as, and the scan continues.
                for (int i = 0; live == null && i < components.Count; ++i)
                    if (components[i].gameObject.activeSelf)
                        live = components[i] as TComponent;

                return live;
            }
        }

        public virtual TComponent GetChildByName(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            TComponent found = null;
            // The match is exact and case-sensitive, and the first match in list order is
            // returned.
            for (int i = 0; found == null && i < components.Count; ++i)
                if (components[i].name.Equals(name))
                    found = components[i] as TComponent;

            return found;
        }

        public virtual bool OwnsChild(TComponent renderer)
        {
            bool contains = false;
            // The comparison runs in the increment clause, before ++i. The condition then stops
            // the loop once a match is found. An empty list returns false.
            for (int i = 0; !contains && i < components.Count; contains = components[i] == renderer, ++i) ;
            return contains;
        }

        [SerializeField]
        protected List<Component> components = new List<Component>();
        [SerializeField]
        private string collectionName;
        [SerializeField]
        private bool collectChildrenOnAwake;
        [SerializeField]
        private bool deactivateChildrenOnAwake = true;

        protected virtual void Awake()
        {
            if (collectChildrenOnAwake)
                CollectChildComponents();

            // Deactivates every direct child, not only the collected ones. LiveComponent therefore
            // returns null until a child is activated again.
            if (deactivateChildrenOnAwake)
                foreach (Transform child in transform)
                    child.gameObject.SetActive(false);
        }
    }
}

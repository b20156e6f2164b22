// Stand-in for UnityEngine.Transform: local/world position, rotation, scale through the parent chain; hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        protected Transform()
        {
        }

        internal static Transform CreateDefault()
        {
            return new Transform();
        }

        public virtual Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public virtual Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public virtual Vector3 localScale { get { return localScl; } set { localScl = value; } }

        public Vector3 position
        {
            get { return parentRef == null ? localPosition : parentRef.TransformPoint(localPosition); }
            set { localPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentRef == null ? localRotation : parentRef.rotation * localRotation; }
            set { localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return parentRef == null ? localScale : Vector3.Scale(parentRef.lossyScale, localScale); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

        public Transform parent
        {
            get { return parentRef; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentRef != null)
                {
                    t = t.parentRef;
                }
                return t;
            }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return children[index];
        }

        public IEnumerator GetEnumerator()
        {
            // This enumerates a copy of the child list taken here, so reparenting children inside
            // a foreach still visits every original child. Unity's enumerator reads the live
            // children by index and can skip some.
            return children.ToList().GetEnumerator();
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentRef == null ? local : parentRef.TransformPoint(local);
        }

        public Vector3 TransformPoint(float x, float y, float z)
        {
            return TransformPoint(new Vector3(x, y, z));
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentRef == null ? p : parentRef.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            Vector3 s = localScale;
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        // The affine map of InverseTransformPoint as a matrix (columns: the mapped axes, then the mapped origin).
        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Vector3 o = InverseTransformPoint(Vector3.zero);
                Vector3 x = InverseTransformPoint(Vector3.right) - o, y = InverseTransformPoint(Vector3.up) - o, z = InverseTransformPoint(Vector3.forward) - o;
                return new Matrix4x4
                {
                    m00 = x.x, m10 = x.y, m20 = x.z,
                    m01 = y.x, m11 = y.y, m21 = y.z,
                    m02 = z.x, m12 = z.y, m22 = z.z,
                    m03 = o.x, m13 = o.y, m23 = o.z, m33 = 1f
                };
            }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this || (p != null && p.IsChildOf(this)))
            {
                return;
            }
            if (p is null || p.destroyed)
            {
                p = null;
            }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            SceneRec oldScene = root.gameObject.sceneRec;
            if (parentRef != null)
            {
                parentRef.children.Remove(this);
            }
            else
            {
                gameObject.MoveToScene(null);
            }
            parentRef = p;
            if (p != null)
            {
                p.children.Add(this);
            }
            else
            {
                gameObject.MoveToScene(oldScene ?? Engine.SceneForNewObjects());
            }
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ps.x == 0 ? ws.x : ws.x / ps.x, ps.y == 0 ? ws.y : ws.y / ps.y, ps.z == 0 ? ws.z : ws.z / ps.z);
            }
            Engine.RefreshTree(gameObject);
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                t = t.children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentRef)
            {
                if (t == p)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetSiblingIndex(int index)
        {
            if (parentRef != null)
            {
                List<Transform> l = parentRef.children;
                l.Remove(this);
                l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
            }
            else if (gameObject.sceneRec != null)
            {
                List<GameObject> l = gameObject.sceneRec.roots;
                l.Remove(gameObject);
                l.Insert(Math.Max(0, Math.Min(index, l.Count)), gameObject);
            }
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        // AddComponent of a Transform subclass: the new transform takes this one's place.
        internal void ReplaceWith(Transform t)
        {
            GameObject go = gameObject;
            t.gameObjectRef = go;
            t.localPos = localPos;
            t.localRot = localRot;
            t.localScl = localScl;
            t.parentRef = parentRef;
            if (parentRef != null)
            {
                parentRef.children[parentRef.children.IndexOf(this)] = t;
            }
            t.children.AddRange(children);
            foreach (Transform c in children)
            {
                c.parentRef = t;
            }
            children.Clear();
            go.components[go.components.IndexOf(this)] = t;
            int gi = Engine.allComponents.IndexOf(this);
            if (gi >= 0)
            {
                Engine.allComponents[gi] = t;
            }
            else
            {
                Engine.allComponents.Add(t);
            }
            go.transformRef = t;
            destroyed = true;
        }
    }
}

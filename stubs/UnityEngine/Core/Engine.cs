// Stand-in for the Unity player loop and object registry (internal): activation, destruction, frame phases.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<Component> allComponents = new List<Component>();
        internal static readonly List<Coroutine> allCoroutines = new List<Coroutine>();
        static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
        static readonly List<AsyncOperation> nextFrameOps = new List<AsyncOperation>();
        internal static int updatePhase;
        internal static int fixedPhase;
        internal static int endOfFramePhase;

        internal static void CompleteNextFrame(AsyncOperation op)
        {
            nextFrameOps.Add(op);
        }

        internal static SceneRec SceneForNewObjects()
        {
            return SceneManager.building ?? SceneManager.Active();
        }

        internal static SceneRec DontDestroyScene()
        {
            return SceneManager.DontDestroy();
        }

        internal static IEnumerable<GameObject> LoadedRoots()
        {
            return SceneManager.LoadedRecs(true).SelectMany(s => s.roots.ToArray());
        }

        // Sends Awake / OnEnable / OnDisable as activation state of one component requires.
        internal static void RefreshComponent(Component c)
        {
            if (c.destroyed || c.gameObjectRef == null)
            {
                return;
            }
            // Objects of a scene still being built (or of a copy being made) wake when it is complete.
            SceneRec rec = c.gameObjectRef.transformRef.root.gameObject.sceneRec;
            if (rec == null || !rec.isLoaded)
            {
                return;
            }
            if (!c.awoken && c.gameObjectRef.activeInHierarchy)
            {
                c.awoken = true;
                Messages.Send(c, "Awake");
            }
            bool live = c.IsLive && c.awoken;
            if (live && !c.enableSent)
            {
                c.enableSent = true;
                Messages.Send(c, "OnEnable");
            }
            else if (!live && c.enableSent)
            {
                c.enableSent = false;
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                }
                Messages.Send(c, "OnDisable");
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                RefreshComponent(c);
            }
            foreach (Transform child in go.transformRef.children.ToArray())
            {
                RefreshTree(child.gameObject);
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
            {
                return LoadedRoots().SelectMany(r => r.SelfAndDescendants(includeInactive)).Cast<Object>().ToList();
            }
            var loaded = new HashSet<SceneRec>(SceneManager.LoadedRecs(true));
            return allComponents.Where(c => type.IsInstanceOfType(c) && !c.destroyed && loaded.Contains(c.transform.root.gameObject.sceneRec)
                && (includeInactive || c.IsLive)).Cast<Object>().ToList();
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t <= 0f)
            {
                obj.pendingDestroy = true;
            }
            destroyQueue.Add((obj, Time.time + t));
        }

        internal static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = destroyQueue.Where(d => d.due <= Time.time || d.obj.pendingDestroy).ToList();
                if (due.Count == 0)
                {
                    return;
                }
                destroyQueue.RemoveAll(d => due.Contains(d));
                foreach (var d in due)
                {
                    if (!d.obj.destroyed)
                    {
                        DestroyNow(d.obj);
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the Transform component of a GameObject is not permitted.");
                    return;
                }
                DestroyComponent(c, true);
            }
            else
            {
                obj.destroyed = true;
                if (obj is ScriptableObject)
                {
                    Messages.Send(obj, "OnDisable");
                    Messages.Send(obj, "OnDestroy");
                }
            }
        }

        static void DestroyComponent(Component c, bool remove)
        {
            if (c.destroyed)
            {
                return;
            }
            if (c.enableSent)
            {
                c.enableSent = false;
                (c as MonoBehaviour)?.StopAllCoroutines();
                Messages.Send(c, "OnDisable");
            }
            if (c.awoken)
            {
                Messages.Send(c, "OnDestroy");
            }
            (c as MonoBehaviour)?.StopAllCoroutines();
            c.destroyed = true;
            allComponents.Remove(c);
            if (remove)
            {
                c.gameObjectRef.components.Remove(c);
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            // OnDisable for the whole tree first (as deactivation), then OnDestroy.
            var tree = go.SelfAndDescendants(true).ToList();
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c.enableSent)
                    {
                        c.enableSent = false;
                        (c as MonoBehaviour)?.StopAllCoroutines();
                        Messages.Send(c, "OnDisable");
                    }
                }
            }
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components.ToArray())
                {
                    DestroyComponent(c, false);
                }
                g.destroyed = true;
            }
            Transform t = go.transformRef;
            if (t.parentRef != null)
            {
                t.parentRef.children.Remove(t);
            }
            go.MoveToScene(null);
        }

        internal static void DestroyAllIn(SceneRec rec)
        {
            foreach (GameObject root in rec.roots.ToArray())
            {
                DestroyNow(root);
            }
        }

        internal static void ResetWorld()
        {
            foreach (SceneRec rec in SceneManager.AllRecs().ToArray())
            {
                DestroyAllIn(rec);
            }
            foreach (Component c in allComponents.ToArray())
            {
                c.destroyed = true;
            }
            allComponents.Clear();
            allCoroutines.Clear();
            destroyQueue.Clear();
            nextFrameOps.Clear();
            updatePhase = fixedPhase = endOfFramePhase = 0;
        }

        static void Each(string message, Func<Component, bool> filter = null)
        {
            foreach (Component c in allComponents.ToArray())
            {
                if (c.IsLive && c.awoken && (filter == null || filter(c)))
                {
                    Messages.Send(c, message);
                }
            }
        }

        internal static void RunStarts()
        {
            for (int guard = 0; guard < 20; guard++)
            {
                var pending = allComponents.Where(c => !c.started && c.IsLive && c.awoken).ToList();
                if (pending.Count == 0)
                {
                    return;
                }
                foreach (Component c in pending)
                {
                    if (!c.started && c.IsLive)
                    {
                        c.started = true;
                        Messages.Send(c, "Start");
                    }
                }
            }
        }

        static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine co in allCoroutines.ToArray())
            {
                if (!co.done && ready(co))
                {
                    co.Advance();
                }
            }
            allCoroutines.RemoveAll(c => c.done);
        }

        internal static void Step(float dt)
        {
            Time.Advance(dt);
            updatePhase++;
            EngineHooks.CallInputBeginFrame();
            SceneManager.ProcessPending();
            foreach (AsyncOperation op in nextFrameOps.ToArray())
            {
                op.Complete();
            }
            nextFrameOps.Clear();
            RunStarts();
            // Exactly one FixedUpdate runs per Step whatever dt is, while Unity runs it zero or
            // more times per frame to keep pace with Time.fixedDeltaTime.
            fixedPhase++;
            Each("FixedUpdate", c => c.started);
            EngineHooks.CallPhysicsStep();
            ResumeCoroutines(c => c.ReadyAfterFixed());
            RunStarts();
            Each("Update", c => c.started);
            ResumeCoroutines(c => c.ReadyInUpdate());
            EngineHooks.CallTweenUpdate();
            Each("LateUpdate", c => c.started);
            endOfFramePhase++;
            ResumeCoroutines(c => c.ReadyAtEndOfFrame());
            if (Application.quitRequested && !Application.quitMessageSent)
            {
                Application.quitMessageSent = true;
                Each("OnApplicationQuit");
            }
            ProcessDestroys();
        }
    }
}

// Stand-in for UnityEngine.SceneManagement: scenes built in code by registered builders, loaded/unloaded in the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    internal class SceneRec
    {
        static int nextHandle;
        internal readonly int handle = ++nextHandle;
        internal string name;
        internal string path;
        internal int buildIndex;
        internal bool isLoaded;
        internal readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly SceneRec rec;

        internal Scene(SceneRec rec)
        {
            this.rec = rec;
        }

        internal SceneRec Rec { get { return rec; } }
        public int handle { get { return rec == null ? 0 : rec.handle; } }
        public string name { get { return rec?.name; } }
        public string path { get { return rec?.path; } }
        public int buildIndex { get { return rec == null ? -1 : rec.buildIndex; } }
        public bool isLoaded { get { return rec != null && rec.isLoaded; } }

        public bool Equals(Scene other) { return handle == other.handle; }
        public override bool Equals(object obj) { return obj is Scene s && Equals(s); }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        internal class Registration
        {
            public string name;
            public string path;
            public int buildIndex;
            public Action<Scene> builder;
        }

        class Pending
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation op;
            public SceneRec unload;
        }

        internal static readonly List<Registration> registered = new List<Registration>();
        static readonly List<SceneRec> scenes = new List<SceneRec>();
        static readonly List<Pending> pending = new List<Pending>();
        static SceneRec active;
        static SceneRec dontDestroy;
        internal static SceneRec building;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        internal static SceneRec Active()
        {
            if (active == null || !scenes.Contains(active))
            {
                active = scenes.FirstOrDefault();
                if (active == null)
                {
                    active = new SceneRec { name = "Untitled", path = "", buildIndex = -1, isLoaded = true };
                    scenes.Add(active);
                }
            }
            return active;
        }

        internal static SceneRec DontDestroy()
        {
            return dontDestroy ?? (dontDestroy = new SceneRec { name = "DontDestroyOnLoad", path = "", buildIndex = -1, isLoaded = true });
        }

        internal static IEnumerable<SceneRec> LoadedRecs(bool withDontDestroy)
        {
            foreach (SceneRec s in scenes.ToArray())
            {
                yield return s;
            }
            if (withDontDestroy && dontDestroy != null)
            {
                yield return dontDestroy;
            }
        }

        internal static IEnumerable<SceneRec> AllRecs()
        {
            return LoadedRecs(true);
        }

        // The world is reset by unloading every scene as the player does, so the game's
        // sceneUnloaded listeners let go of what they tracked.
        internal static void UnloadAll()
        {
            foreach (SceneRec s in scenes.ToArray())
            {
                Unload(s);
            }
        }

        internal static void Reset()
        {
            scenes.Clear();
            pending.Clear();
            registered.Clear();
            active = null;
            dontDestroy = null;
            building = null;
        }

        internal static void Register(string name, Action<Scene> builder, string path)
        {
            registered.RemoveAll(r => r.name == name);
            registered.Add(new Registration { name = name, builder = builder, path = path ?? "Assets/Scenes/" + name + ".unity", buildIndex = registered.Count });
        }

        static Registration Find(string nameOrPath)
        {
            // Unity takes a scene's name or its path, with or without "Assets/" and ".unity".
            return registered.FirstOrDefault(r => r.name == nameOrPath || r.path == nameOrPath
                || r.path == "Assets/" + nameOrPath + ".unity" || r.path == nameOrPath + ".unity");
        }

        static string NameOf(int buildIndex)
        {
            Registration r = registered.FirstOrDefault(x => x.buildIndex == buildIndex);
            if (r == null)
            {
                // An index with no registered scene throws here, at the call; Unity instead logs
                // an error and loads nothing.
                throw new ArgumentException("Scene with build index " + buildIndex + " is not registered");
            }
            return r.name;
        }

        public static int sceneCount { get { return scenes.Count; } }

        public static Scene GetActiveScene()
        {
            return new Scene(Active());
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.Rec == null || !scenes.Contains(scene.Rec) || !scene.isLoaded)
            {
                return false;
            }
            active = scene.Rec;
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(scenes[index]);
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(scenes.FirstOrDefault(s => s.name == name || s.path == name));
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            return new Scene(scenes.FirstOrDefault(s => s.buildIndex == buildIndex));
        }

        [Obsolete("Use SceneManager.sceneCount and SceneManager.GetSceneAt(int index) to loop the all scenes instead.")]
        public static Scene[] GetAllScenes()
        {
            return scenes.Select(s => new Scene(s)).ToArray();
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // As in Unity, the load completes at the start of the next frame.
            pending.Add(new Pending { name = sceneName, mode = mode, op = new AsyncOperation() });
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            LoadScene(NameOf(sceneBuildIndex), mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var p = new Pending { name = sceneName, mode = mode, op = new AsyncOperation() };
            pending.Add(p);
            return p.op;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return LoadSceneAsync(NameOf(sceneBuildIndex), mode);
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.Rec == null || !scenes.Contains(scene.Rec))
            {
                return null;
            }
            // Unity refuses to unload the last loaded scene and returns null, but this stub queues
            // the unload of any loaded scene, the last one included.
            var p = new Pending { unload = scene.Rec, op = new AsyncOperation() };
            pending.Add(p);
            return p.op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        }

        // Frame loop: loads and unloads in order. A load whose allowSceneActivation is false waits at 0.9 (it
        // does not hold back the others).
        internal static void ProcessPending()
        {
            foreach (Pending p in pending.ToArray())
            {
                if (p.unload != null)
                {
                    pending.Remove(p);
                    Unload(p.unload);
                    p.op.Complete();
                    continue;
                }
                if (!p.op.loaded)
                {
                    p.op.loaded = true;
                    // Progress goes straight to 0.9 on the first frame the load is processed,
                    // while in Unity it rises over the frames the load takes.
                    p.op.progress = 0.9f;
                }
                if (p.op.allowSceneActivation)
                {
                    pending.Remove(p);
                    LoadNow(p.name, p.mode);
                    p.op.Complete();
                }
            }
        }

        internal static Scene LoadNow(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneRec s in scenes.ToArray())
                {
                    Unload(s);
                }
            }
            Registration reg = Find(name);
            if (reg == null)
            {
                // A name with no registered builder still yields a new, empty, loaded scene, and
                // sceneLoaded is still raised. In Single mode the other scenes have already been
                // unloaded by this point. Unity logs an error for a scene that is not in the build
                // and loads nothing.
                Console.WriteLine("StandIn: scene '" + name + "' has no registered builder: it loads empty.");
            }
            var rec = new SceneRec
            {
                name = reg?.name ?? System.IO.Path.GetFileNameWithoutExtension(name),
                path = reg?.path ?? "Assets/Scenes/" + name + ".unity",
                buildIndex = reg?.buildIndex ?? -1
            };
            scenes.Add(rec);
            if (mode == LoadSceneMode.Single)
            {
                active = rec;
            }
            Scene scene = new Scene(rec);
            SceneRec outer = building;
            building = rec;
            try
            {
                reg?.builder?.Invoke(scene);
            }
            finally
            {
                building = outer;
            }
            rec.isLoaded = true;
            foreach (GameObject root in rec.roots.ToArray())
            {
                Engine.RefreshTree(root);
            }
            sceneLoaded?.Invoke(scene, mode);
            return scene;
        }

        static void Unload(SceneRec rec)
        {
            if (!scenes.Contains(rec))
            {
                return;
            }
            Engine.DestroyAllIn(rec);
            scenes.Remove(rec);
            rec.isLoaded = false;
            if (active == rec)
            {
                active = scenes.FirstOrDefault();
            }
            sceneUnloaded?.Invoke(new Scene(rec));
        }
    }
}

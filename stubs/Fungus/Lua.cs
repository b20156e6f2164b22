// Stand-in for Fungus's Lua support on MoonSharp: LuaEnvironment, LuaEnvironmentInitializer, LuaUtils, LuaScript, LuaStore.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;
using UnityEngine;

namespace Fungus
{
    public class LuaEnvironment : MonoBehaviour
    {
        [Tooltip("Lua files that scripts can load with require().")]
        [SerializeField] protected List<TextAsset> luaScriptFiles = new List<TextAsset>();

        protected Script interpreter;
        protected bool initialised;

        public virtual Script Interpreter { get { return interpreter; } }

        // The scene's LuaEnvironment, or a new one (with LuaUtils) when there is none.
        public static LuaEnvironment GetLua()
        {
            var luaEnv = FindObjectOfType<LuaEnvironment>();
            if (luaEnv == null)
            {
                var go = new GameObject("LuaEnvironment");
                luaEnv = go.AddComponent<LuaEnvironment>();
                go.AddComponent<LuaUtils>();
            }
            return luaEnv;
        }

        public static void LogException(string decoratedMessage, string debugInfo)
        {
            var sb = new StringBuilder(decoratedMessage);
            sb.Append('\n');
            var lines = (debugInfo ?? "").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                sb.Append(i + 1).Append(": ").Append(lines[i].TrimEnd('\r')).Append('\n');
            }
            Debug.LogError(sb.ToString());
        }

        public virtual void InitEnvironment()
        {
            if (initialised)
            {
                return;
            }
            interpreter = new Script(CoreModules.Preset_Complete);
            interpreter.Options.DebugPrint = s => Debug.Log(s);
            InitLuaScriptFiles();
            foreach (var initializer in GetComponents<LuaEnvironmentInitializer>())
            {
                initializer.Initialize();
            }
            initialised = true;
        }

        protected virtual void InitLuaScriptFiles()
        {
            interpreter.Options.ScriptLoader = new TextAssetScriptLoader(luaScriptFiles);
        }

        // The most recently loaded chunk's source, as the interpreter holds it.
        protected virtual string GetSourceCode()
        {
            return interpreter != null && interpreter.SourceCodeCount > 0 ? interpreter.GetSourceCode(interpreter.SourceCodeCount - 1).Code : "";
        }

        public virtual Closure LoadLuaFunction(string luaString, string friendlyName)
        {
            InitEnvironment();
            var initializer = GetComponent<LuaEnvironmentInitializer>();
            string processed = initializer != null ? initializer.PreprocessScript(luaString) : luaString;

            DynValue result = null;
            try
            {
                result = interpreter.LoadString(processed, null, friendlyName);
            }
            catch (InterpreterException e)
            {
                LogException(e.DecoratedMessage, luaString);
            }
            if (result == null || result.Type != DataType.Function)
            {
                Debug.LogError("Failed to create Lua function from Lua string");
                return null;
            }
            return result.Function;
        }

        public virtual void DoLuaString(string luaString, string friendlyName, bool runAsCoroutine, Action<DynValue> onComplete = null)
        {
            RunLuaFunction(LoadLuaFunction(luaString, friendlyName), runAsCoroutine, onComplete);
        }

        public virtual void RunLuaFunction(Closure fn, bool runAsCoroutine, Action<DynValue> onComplete = null)
        {
            if (fn == null)
            {
                if (onComplete != null) onComplete(null);
                return;
            }
            if (runAsCoroutine)
            {
                StartCoroutine(RunLuaCoroutine(fn, onComplete));
                return;
            }
            DynValue returnValue = null;
            try
            {
                returnValue = fn.Call();
            }
            catch (InterpreterException e)
            {
                LogException(e.DecoratedMessage, GetSourceCode());
            }
            if (onComplete != null) onComplete(returnValue);
        }

        // Resumes the Lua coroutine once a frame; a yielded C# IEnumerator is run to its end first.
        protected virtual IEnumerator RunLuaCoroutine(Closure closure, Action<DynValue> onComplete = null)
        {
            DynValue co = interpreter.CreateCoroutine(closure);
            DynValue returnValue = null;
            while (co.Coroutine.State != CoroutineState.Dead)
            {
                try
                {
                    returnValue = co.Coroutine.Resume();
                }
                catch (InterpreterException e)
                {
                    LogException(e.DecoratedMessage, GetSourceCode());
                    break;
                }
                var nested = returnValue != null && returnValue.Type == DataType.UserData ? returnValue.UserData.Object as IEnumerator : null;
                yield return nested != null ? StartCoroutine(nested) : null;
            }
            if (onComplete != null) onComplete(returnValue);
        }

        protected class TextAssetScriptLoader : ScriptLoaderBase
        {
            readonly List<TextAsset> files;

            public TextAssetScriptLoader(List<TextAsset> files)
            {
                this.files = files;
                ModulePaths = new[] { "?" };
            }

            TextAsset Find(string name)
            {
                foreach (var file in files)
                {
                    if (file != null && (file.name == name || file.name == name + ".lua" || file.name + ".lua" == name))
                    {
                        return file;
                    }
                }
                return null;
            }

            public override object LoadFile(string file, Table globalContext)
            {
                var asset = Find(file);
                return asset != null ? asset.text : null;
            }

            public override bool ScriptFileExists(string name)
            {
                return Find(name) != null;
            }
        }
    }

    public abstract class LuaEnvironmentInitializer : MonoBehaviour
    {
        public abstract void Initialize();

        public abstract string PreprocessScript(string input);
    }

    // Registers the `fungus` table, with the LuaStore's table as fungus.store and the global `store`.
    public class LuaUtils : LuaEnvironmentInitializer
    {
        public override void Initialize()
        {
            var luaEnv = GetComponent<LuaEnvironment>();
            var interpreter = luaEnv.Interpreter;
            // Only an empty fungus table is made here, whereas Fungus's LuaUtils fills it with its
            // helper module and registered types, so Lua code that calls those helpers through
            // fungus finds nil in this stub.
            var fungusTable = new Table(interpreter);
            interpreter.Globals["fungus"] = fungusTable;
            var store = LuaStore.Instance;
            if (store != null)
            {
                store.AddBindings(luaEnv);
                interpreter.Globals["store"] = store.PrimeTable;
            }
        }

        public override string PreprocessScript(string input)
        {
            return input;
        }
    }

    public class LuaScript : MonoBehaviour
    {
        [SerializeField] protected LuaEnvironment luaEnvironment;
        [SerializeField] protected TextAsset luaFile;
        [TextArea(10, 20)] [SerializeField] protected string luaScript = "";
        [SerializeField] protected bool runAsCoroutine = true;

        protected string friendlyName = "";
        protected bool initialised;
        protected Closure luaFunction;

        public static string GetPath(Transform transform)
        {
            if (transform.parent == null)
            {
                return transform.name;
            }
            return GetPath(transform.parent) + "/" + transform.name;
        }

        protected virtual string GetLuaString()
        {
            string s = "";
            if (luaFile != null)
            {
                s = luaFile.text;
            }
            if (luaScript.Length > 0)
            {
                s += "\n" + luaScript;
            }
            return s;
        }

        protected virtual void InitLuaScript()
        {
            if (initialised)
            {
                return;
            }
            if (luaEnvironment == null)
            {
                luaEnvironment = LuaEnvironment.GetLua();
            }
            friendlyName = GetPath(transform) + ".LuaScript";
            luaFunction = luaEnvironment.LoadLuaFunction(GetLuaString(), friendlyName);
            initialised = true;
        }

        protected virtual void Start()
        {
            InitLuaScript();
        }

        public virtual void OnExecute()
        {
            InitLuaScript();
            if (luaEnvironment == null)
            {
                Debug.LogWarning("No Lua Environment found");
                return;
            }
            luaEnvironment.RunLuaFunction(luaFunction, runAsCoroutine);
        }
    }

    public class LuaStore : MonoBehaviour
    {
        protected static LuaStore instance;

        protected Table primeTable;
        protected bool initialized;

        public static LuaStore Instance { get { return instance; } }

        public Table PrimeTable { get { return primeTable; } }

        internal static void ResetInstance()
        {
            instance = null;
        }

        protected virtual void Start()
        {
            Init();
        }

        // The first store claims the single instance and owns a prime table shared by all Lua scripts.
        protected virtual bool Init()
        {
            if (initialized)
            {
                return true;
            }
            if (instance == null)
            {
                // Fungus's LuaStore keeps its first instance across scene loads with
                // DontDestroyOnLoad; this stub does not, so the store and its prime table are
                // destroyed along with their scene.
                instance = this;
            }
            else if (instance != this)
            {
                Destroy(gameObject);
                return false;
            }
            primeTable = DynValue.NewPrimeTable().Table;
            initialized = true;
            return true;
        }

        public virtual void AddBindings(LuaEnvironment luaEnv)
        {
            if (!Init())
            {
                return;
            }
            var fungusTable = luaEnv.Interpreter.Globals.Get("fungus");
            if (fungusTable.Type == DataType.Table)
            {
                fungusTable.Table["store"] = primeTable;
            }
        }
    }
}

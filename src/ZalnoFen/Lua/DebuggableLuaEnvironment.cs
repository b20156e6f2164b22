using System;
using System.Collections;
using Fungus;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Debugging;
using MoonSharp.Interpreter.Loaders;
using UnityEngine;

namespace ZalnoFen.Lua {
	
    /// <summary>
    /// A LuaEnvironment that reports both load errors and runtime errors through
    /// LuaEnvironment.LogException, using decorated messages.
    /// </summary>
    public class DebuggableLuaEnvironment : LuaEnvironment {
        [SerializeField]
        protected bool waitForDebugger;
        
        #region Public members
        
        /// <summary>
        /// Repeat calls return early. The flag is set only after every initializer has run, so an
        /// exception in one leaves it unset and the next call builds a new interpreter.
        /// </summary>
        public override void InitEnvironment() {
            if (initialised) {
                return;
            }

            // Change the Debug logging handler so that calls to the Lua print() function get routed to the Unity console
            Script.DefaultOptions.DebugPrint = s => { Debug.Log(s); };
            
            // Preset_Complete gives scripts every MoonSharp core module, including io and os.
            interpreter = new Script(CoreModules.Preset_Complete);
            
            // Build a list of lua files in persistant storage
            InitLuaScriptFiles();

            // Init any custom environment components, e.g. vars, console others(?)
            LuaEnvironmentInitializer[] inits = GetComponents<LuaEnvironmentInitializer>();
            // Initializers run after the interpreter exists, so they can register globals on it.
            foreach (LuaEnvironmentInitializer c in inits) {
                c.Initialize();
            }

            initialised = true;
        }
		
        public override MoonSharp.Interpreter.Closure LoadLuaFunction(string luaString, string friendlyName) {
            
            // Call InitLua if it hasn't already been called
            this.InitEnvironment();

            // Run pre-processing steps on the Lua string
            string processedString;
            // Only the first LuaEnvironmentInitializer on this object preprocesses the script.
            LuaEnvironmentInitializer initializer = this.GetComponent<LuaEnvironmentInitializer>();
            if (initializer != null) {
                processedString = initializer.PreprocessScript(luaString);
            } else {
                processedString = luaString;
            }
            
            // Create a Lua closure from the Lua string
            DynValue result = null;
            try {
				result = interpreter.LoadString(processedString, null, friendlyName);
            }
            catch (InterpreterException e) {
                // The error is logged against the unprocessed text, so the listing shows what the
                // author wrote.
                LuaEnvironment.LogException(e.DecoratedMessage, luaString);
            }

            // A load failure returns null. RunLuaFunction treats null by calling onComplete(null).
            if (result == null || result.Type != DataType.Function) {
                Debug.LogError("Failed to create Lua function from Lua string");
                return null;
            }

            return result.Function;
		}
        
        /// <summary>
        /// Executes a Lua script file in the lua environment.
        /// </summary>
        /// <param name="asset">A text asset containing the Lua script.</param>
        /// <param name="runAsCoroutine">Set to <color=blue>true</color> to allow use of 'wait' call in script.</param>
        /// <param name="onComplete">Callback which is returned after the Lua script finishes executing.</param>
        public virtual void RunLuaFile(TextAsset asset, bool runAsCoroutine, Action<DynValue> onComplete = null) {
            if (!asset) {
                if (onComplete != null) {
                    onComplete(null);
                }
                return;
            }

            // Both branches load the text with the asset name as the chunk name. Outside the
            // editor, the overridable DoLuaString path is taken instead.
            if (!Application.isEditor) {
                this.DoLuaString(asset.text, asset.name, runAsCoroutine, onComplete);
            }
            else {
                Closure fn = this.LoadLuaFunction(asset.text, asset.name);
                this.RunLuaFunction(fn, runAsCoroutine, onComplete);
            }
        }
        
        public override void DoLuaString(string luaString, string friendlyName, bool runAsCoroutine, Action<DynValue> onComplete = null) {
            Closure fn = this.LoadLuaFunction(luaString, friendlyName);
            this.RunLuaFunction(fn, runAsCoroutine, onComplete);
		}
		
        public override void RunLuaFunction(Closure fn, bool runAsCoroutine, Action<DynValue> onComplete = null) {
			if (fn == null) {
				if (onComplete != null) {
					onComplete(null);
				}
				return;
			}
			
			// Need to run the closure once to let it load, so the interpreter can execute the functions within
			if (runAsCoroutine) {
				this.StartCoroutine(RunLuaCoroutine(fn, onComplete));
			}
			else {
				// After a runtime error, onComplete still runs, with null.
				DynValue returnValue = null;
				try {
					returnValue = fn.Call();
				}
				catch (InterpreterException ex) {
					LuaEnvironment.LogException(ex.DecoratedMessage, this.GetSourceCode());
				}
				if (onComplete != null) {
					onComplete(returnValue);
				}
			}
		}
		
		protected override IEnumerator RunLuaCoroutine(Closure closure, Action<DynValue> onComplete = null) {
			DynValue co = interpreter.CreateCoroutine(closure);
            DynValue returnValue = null;
			// The coroutine is resumed once per frame until it dies. If a resume throws,
			// returnValue keeps the previous resume's value, and onComplete receives that value.
			while (co.Coroutine.State != CoroutineState.Dead) {
				try {
                    returnValue = co.Coroutine.Resume();
                }
				catch (InterpreterException ex) {
					LuaEnvironment.LogException(ex.DecoratedMessage, this.GetSourceCode());
				}
				yield return null;
            }
            if (onComplete != null) {
                onComplete(returnValue);
            }
        }
		
        #endregion
    }
	
}

/*
 * Runs a Lua text asset through the LuaScript pipeline, choosing between two paths. In the editor
 * with a DebuggableLuaEnvironment, nothing is preloaded, and each execution hands the asset to
 * RunLuaFile, which loads it under the asset's name. Otherwise the code is compiled once during
 * initialisation under the object's path name, and that stored function is rerun on every
 * execution.
 */
using Fungus;
using MoonSharp.Interpreter;
using UnityEngine;

namespace ZalnoFen.Lua {
	/// <summary>
	/// A loaded Lua script (file or embedded text) that can be executed by a LuaEnvironment.
	/// </summary>
	public class DebuggableLuaScript : LuaScript {

		protected DebuggableLuaEnvironment DebuggableEnv {
			get { return this.luaEnvironment as DebuggableLuaEnvironment; }
		}

		protected bool RunAsFile {
			// Both conditions must hold; a plain LuaEnvironment or a player build takes the
			// preload path.
			get { return this.DebuggableEnv != null && Application.isEditor; }
		}
		
		protected override string GetLuaString() {
			if (!luaFile) {
				return "";
			}
			
			return luaFile.text;
		}
		
        protected override void InitLuaScript() {
            if (initialised) {
                return;
            }

            if (luaEnvironment == null) {
                luaEnvironment = LuaEnvironment.GetLua();
            }

            if (luaEnvironment == null) {
                Debug.LogError("No Lua Environment found");
                return;
            }

            luaEnvironment.InitEnvironment();
            friendlyName = GetPath(transform) + ".LuaScript";
            
            // On the file path luaFunction is left unset, so OnExecute must not fall back to it.
            if (!this.RunAsFile) {
                // if not running as a separate file, then preload the Lua code.
                string luaString = GetLuaString();
                luaFunction = luaEnvironment.LoadLuaFunction(luaString, friendlyName);
            }

			initialised = true;
        }

        public override void OnExecute() {
            // Checked before initialisation, so a script without a file never initialises or
            // touches the environment here.
            if (!luaFile) {
                Debug.LogError("No lua file provided", gameObject);
                return;
            }
            
            InitLuaScript();

            if (luaEnvironment == null) {
                Debug.LogWarning("No Lua Environment found");
                return;
            }
            
			if (!this.RunAsFile) {
				// utilize preloaded code
				luaEnvironment.RunLuaFunction(luaFunction, runAsCoroutine);
			}
			else {
				this.DebuggableEnv.RunLuaFile(luaFile, runAsCoroutine);
			}
        }
	}
	
}

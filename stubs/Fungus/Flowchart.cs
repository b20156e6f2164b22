// Stand-in for Fungus's Flowchart: blocks, event handlers and variables are components on its GameObject.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Fungus
{
    public class Flowchart : MonoBehaviour, ISubstitutionHandler
    {
        const string SubstituteVariableRegexString = "{\\$.*?}";

        [SerializeField] protected string localizationId = "";
        protected List<Command> selectedCommands = new List<Command>();
        protected StringSubstituter stringSubstituter;

        public virtual string LocalizationId { get { return string.IsNullOrEmpty(localizationId) ? name : localizationId; } }

        protected virtual void OnEnable()
        {
            StringSubstituter.RegisterHandler(this);
        }

        protected virtual void OnDisable()
        {
            StringSubstituter.UnregisterHandler(this);
        }

        public virtual Block FindBlock(string blockName)
        {
            foreach (var block in GetComponents<Block>())
            {
                if (block.BlockName == blockName)
                {
                    return block;
                }
            }
            return null;
        }

        public virtual void ExecuteBlock(string blockName)
        {
            var block = FindBlock(blockName);
            if (block == null)
            {
                Debug.LogError("Block " + blockName + " does not exist");
                return;
            }
            ExecuteBlock(block);
        }

        // Runs the block's commands in a coroutine on this flowchart; refuses a block that is already running.
        public virtual bool ExecuteBlock(Block block, int commandIndex = 0, Action onComplete = null)
        {
            if (block == null)
            {
                Debug.LogError("Block must not be null");
                return false;
            }
            // Unlike Fungus, which logs an error and refuses a block on another GameObject, this
            // stub runs such a block in this flowchart's coroutine.
            if (block.IsExecuting())
            {
                Debug.LogWarning(block.BlockName + " cannot be called/executed, it is already running.");
                return false;
            }
            StartCoroutine(block.Execute(commandIndex, onComplete));
            return true;
        }

        public virtual bool HasExecutingBlocks()
        {
            foreach (var block in GetComponents<Block>())
            {
                if (block.IsExecuting())
                {
                    return true;
                }
            }
            return false;
        }

        public virtual void StopAllBlocks()
        {
            foreach (var block in GetComponents<Block>())
            {
                if (block.IsExecuting())
                {
                    block.Stop();
                }
            }
        }

        // Runs every block whose MessageReceived handler listens for this message.
        public virtual void SendFungusMessage(string messageName)
        {
            foreach (var handler in GetComponents<MessageReceived>())
            {
                handler.OnSendFungusMessage(messageName);
            }
        }

        public static void BroadcastFungusMessage(string messageName)
        {
            foreach (var flowchart in FindObjectsOfType<Flowchart>())
            {
                flowchart.SendFungusMessage(messageName);
            }
        }

        public T GetVariable<T>(string key) where T : Variable
        {
            foreach (var variable in GetComponents<T>())
            {
                if (variable != null && variable.Key == key)
                {
                    return variable;
                }
            }
            Debug.LogWarning("Variable " + key + " not found.");
            return null;
        }

        protected TValue GetValue<TVariable, TValue>(string key) where TVariable : VariableBase<TValue>
        {
            var variable = GetVariable<TVariable>(key);
            return variable != null ? variable.Value : default(TValue);
        }

        protected void SetValue<TVariable, TValue>(string key, TValue value) where TVariable : VariableBase<TValue>
        {
            var variable = GetVariable<TVariable>(key);
            if (variable != null)
            {
                variable.Value = value;
            }
        }

        public virtual bool GetBooleanVariable(string key) { return GetValue<BooleanVariable, bool>(key); }

        public virtual int GetIntegerVariable(string key) { return GetValue<IntegerVariable, int>(key); }

        public virtual void SetIntegerVariable(string key, int value) { SetValue<IntegerVariable, int>(key, value); }

        public virtual string GetStringVariable(string key)
        {
            var variable = GetVariable<StringVariable>(key);
            return variable != null ? variable.Value : "";
        }

        public virtual void SetStringVariable(string key, string value) { SetValue<StringVariable, string>(key, value); }

        public virtual void ClearSelectedCommands()
        {
            selectedCommands.Clear();
        }

        // Replaces {$Name} with this flowchart's variables, then runs every registered substitution handler
        // (other flowcharts' public variables, game handlers).
        public virtual string SubstituteVariables(string input)
        {
            if (stringSubstituter == null)
            {
                stringSubstituter = new StringSubstituter();
            }
            var sb = stringSubstituter._StringBuilder;
            sb.Length = 0;
            sb.Append(input);

            bool changed = false;
            foreach (Match match in Regex.Matches(input, SubstituteVariableRegexString))
            {
                string key = match.Value.Substring(2, match.Value.Length - 3);
                foreach (var variable in GetComponents<Variable>())
                {
                    if (variable != null && variable.Scope == VariableScope.Private && variable.Key == key)
                    {
                        sb.Replace(match.Value, variable.ToString());
                        changed = true;
                    }
                }
            }

            changed |= stringSubstituter.SubstituteStrings(sb);
            return changed ? sb.ToString() : input;
        }

        public virtual bool SubstituteStrings(StringBuilder input)
        {
            bool modified = false;
            foreach (Match match in Regex.Matches(input.ToString(), SubstituteVariableRegexString))
            {
                string key = match.Value.Substring(2, match.Value.Length - 3);
                foreach (var variable in GetComponents<Variable>())
                {
                    if (variable != null && variable.Scope != VariableScope.Private && variable.Key == key)
                    {
                        input.Replace(match.Value, variable.ToString());
                        modified = true;
                    }
                }
            }
            return modified;
        }
    }
}

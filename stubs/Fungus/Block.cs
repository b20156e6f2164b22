// Stand-in for Fungus's Block: a named list of commands on a Flowchart's GameObject, run in order by a coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fungus
{
    public enum ExecutionState
    {
        Idle,
        Executing
    }

    public class Block : MonoBehaviour
    {
        [SerializeField] protected string blockName = "New Block";
        [SerializeField] protected EventHandler eventHandler;
        [SerializeField] protected List<Command> commandList = new List<Command>();

        protected ExecutionState executionState;
        protected Command activeCommand;
        protected int executionCount;
        protected int jumpToCommandIndex = -1;
        int runId;

        public virtual string BlockName { get { return blockName; } set { blockName = value; } }

        public virtual EventHandler _EventHandler { get { return eventHandler; } set { eventHandler = value; } }

        public virtual List<Command> CommandList { get { return commandList; } }

        public virtual Command ActiveCommand { get { return activeCommand; } }

        public virtual int ExecutionCount { get { return executionCount; } }

        public virtual int JumpToCommandIndex { set { jumpToCommandIndex = value; } }

        protected virtual void Awake()
        {
            SetExecutionInfo();
        }

        protected virtual void SetExecutionInfo()
        {
            for (int i = 0; i < commandList.Count; i++)
            {
                if (commandList[i] != null)
                {
                    commandList[i].ParentBlock = this;
                    commandList[i].CommandIndex = i;
                }
            }
        }

        public virtual Flowchart GetFlowchart()
        {
            return GetComponent<Flowchart>();
        }

        public virtual bool IsExecuting()
        {
            return executionState == ExecutionState.Executing;
        }

        public virtual void StartExecution()
        {
            GetFlowchart().ExecuteBlock(this);
        }

        // Each command gets OnEnter and holds the block until it calls Continue (which may jump) or the block stops.
        // Disabled commands, comments and labels are skipped. The block ends when the index runs past the end.
        public virtual IEnumerator Execute(int commandIndex = 0, Action onComplete = null)
        {
            if (executionState != ExecutionState.Idle)
            {
                Debug.LogWarning(BlockName + " cannot be called/executed, it is already running.");
                yield break;
            }

            int run = ++runId;
            executionState = ExecutionState.Executing;
            executionCount++;
            SetExecutionInfo();

            int i = commandIndex;
            while (run == runId && executionState == ExecutionState.Executing && i >= 0 && i < commandList.Count)
            {
                var command = commandList[i];
                if (command == null || !command.enabled || command is Comment || command is Label)
                {
                    i++;
                    continue;
                }

                command.ParentBlock = this;
                command.CommandIndex = i;
                activeCommand = command;
                jumpToCommandIndex = -1;
                command.IsExecuting = true;
                command.Execute();

                while (run == runId && executionState == ExecutionState.Executing && jumpToCommandIndex == -1)
                {
                    yield return null;
                }
                command.IsExecuting = false;
                i = jumpToCommandIndex;
            }

            if (run == runId)
            {
                executionState = ExecutionState.Idle;
                activeCommand = null;
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        public virtual void Stop()
        {
            var command = activeCommand;
            executionState = ExecutionState.Idle;
            activeCommand = null;
            jumpToCommandIndex = int.MaxValue;
            if (command != null)
            {
                command.IsExecuting = false;
                command.OnStopExecuting();
            }
        }
    }
}

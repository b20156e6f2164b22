/*
 * Deletes a flowchart's event handlers and its blocks, along with each block's commands, using
 * deferred destruction in play mode and immediate destruction in edit mode.
 */
using UnityEngine;
using Fungus;

public static class FlowchartExtensions {
    public static void Clear(this Flowchart flowchart) {
        var handlers = flowchart.GetComponents<EventHandler>();
        foreach (var handler in handlers) {

            // Destroy is deferred to the end of the frame, and DestroyImmediate is the form Unity
            // requires outside play mode.
            if (Application.isPlaying) {
                Object.Destroy(handler);
            } else {
                Object.DestroyImmediate(handler);
            }
        }

        var blocks = flowchart.GetComponents<Block>();
        foreach (var block in blocks) {
            // Deletes only blocks that report this flowchart as their owner.
            if (flowchart == block.GetFlowchart()) {
                block.Delete();
            }
        }
    }


    public static void Delete(this Block block) {
        // Reads the flowchart before the block is destroyed, so its selection can still be cleared
        // afterwards.
        Flowchart flowchart = block.GetFlowchart();

        foreach (var command in block.CommandList) {
            if (Application.isPlaying) {
                Object.Destroy(command);
            } else {
                Object.DestroyImmediate(command);
            }
        }

        if (Application.isPlaying) {
            Object.Destroy(block);
        } else {
            Object.DestroyImmediate(block);
        }

        // Clears the selection so it holds none of the commands just destroyed.
        flowchart.ClearSelectedCommands();
    }
}

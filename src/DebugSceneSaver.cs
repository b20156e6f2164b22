/*
 * Builds save-file names by joining a scene name and a block name with an underscore; the
 * component requires a Flowchart, and its lifecycle hooks are empty.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Fungus;

[RequireComponent(typeof(Flowchart))]
public class DebugSceneSaver : MonoBehaviour
{

    private Block knownBlock;

    /// <summary>
    /// E.g. scene "Intro" and block "Start" give "Intro_Start".
    /// </summary>
    public static string GetSaveFileName(Scene scene, string blockName)
        => $"{scene.name}_{blockName}";

    protected virtual void Awake() {
    }

    protected virtual void OnDestroy() {
    }

    protected virtual void Update() {
    }

}

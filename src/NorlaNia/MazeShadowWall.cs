/*
 * Swaps a wall's material by mode whenever it is enabled, in the editor as well as in play. In
 * play mode it gets the play material and casts shadows only, so the wall itself is not drawn.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace NorlaNia
{
  [ExecuteInEditMode]
  [RequireComponent(typeof(MeshRenderer))]
  public class MazeShadowWall : MonoBehaviour
  {
    [SerializeField]
    private Material editModeMaterial;

    [SerializeField]
    private Material playModeMaterial;

    [HideInInspector]
    [SerializeField]
    private bool changeShadowCasingMode;

    [HideInInspector]
    [SerializeField]
    private bool useTwoSidedRendering;

    private MeshRenderer meshRenderer;
    private MeshRenderer MeshRenderer
    {
      get
      {
        if (!this.meshRenderer)
        {
          return this.meshRenderer = this.GetComponent<MeshRenderer>();
        }
        return this.meshRenderer;
      }
    }

    protected void OnEnable()
    {
      var mat = Application.isPlaying ? this.playModeMaterial : this.editModeMaterial;
      if (!mat)
      {
        // With no play material the renderer is switched off. In edit mode a missing material
        // leaves the renderer as it is.
        if (Application.isPlaying)
        {
          this.MeshRenderer.enabled = false;
        }
        return;
      }

      this.MeshRenderer.sharedMaterial = mat;

      if (Application.isPlaying)
      {
        this.MeshRenderer.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
      }
    }
  }
}

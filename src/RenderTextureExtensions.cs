/*
 * Extension methods that clear a render texture's color and depth to a given color, with black as
 * the default.
 */
using UnityEngine;

public static class RenderTextureExtensions
{
    public static void ColorFill(this RenderTexture renderTexture)
    {
        renderTexture.ColorFill(Color.black);
    }

    public static void ColorFill(this RenderTexture renderTexture, Color color)
    {
        // Saves and restores the active render target so later rendering still goes where it went
        // before.
        RenderTexture tempRenderTexture = RenderTexture.active;
        RenderTexture.active = renderTexture;
        GL.Clear(true, true, color);
        RenderTexture.active = tempRenderTexture;
    }
}

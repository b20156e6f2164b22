/*
 * Cycles a UI Image through a list of sprites at a set frame rate, looping back to the first one.
 * The image is shown only while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImageAnimator : MonoBehaviour
{
    public Sprite[] sprites = new Sprite[]{};

    public int fps = 30;

    public bool flipXDuringAnimation = false;
    public bool flipYDuringAnimation = false;

    private Image image;
    private float secondsPerFrame;
    private float timer;
    private int currentIdx;

    protected virtual void Awake() {
    }

    /// <summary>
    /// Each time the component is enabled, the animation restarts from the first sprite with a
    /// fresh timer.
    /// </summary>
    protected virtual void OnEnable() {
        timer = 0;
        currentIdx = 0;
        image = GetComponent<Image>();
        image.enabled = true;

        // Set initial sprite
        if (sprites.Length > 0) {
            image.sprite = sprites[0];
        }
    }
    protected virtual void OnDisable() {
        image = GetComponent<Image>();
        image.enabled = false;
    }

    protected virtual void Update() {
        // With no sprites, the image keeps whatever sprite it already had.
        if (sprites.Length == 0) return;

        // Animate at FPS-speed, looping through animations;
        secondsPerFrame = 1f / fps;
        timer += Time.deltaTime;

        // Advances at most one sprite per update and resets the timer to zero, dropping any
        // leftover time. E.g. at fps 30 (about 0.033 s per sprite) and 50 updates per second, a
        // sprite changes after two updates (0.04 s).
        if (timer >= secondsPerFrame)
        {
            // The index wraps with modulo, e.g. with 4 sprites, index 3 goes back to 0.
            currentIdx = (currentIdx + 1) % sprites.Length;
            image.sprite = sprites[currentIdx];
            timer = 0f;
        }
    }


}

// Stand-in for the iTween helper bundled with Fungus: only AudioUpdate (ease an AudioSource's volume/pitch toward targets).
using UnityEngine;

public static class iTween
{
    // Called every frame: each call moves the values a frame's share of the way, so they settle within about `time`.
    public static void AudioUpdate(GameObject target, float volume, float pitch, float time)
    {
        var audioSource = target.GetComponent<AudioSource>();
        if (audioSource == null)
        {
            Debug.LogError("iTween Error: AudioUpdate requires an AudioSource.");
            return;
        }
        float t = time <= 0f ? 1f : Mathf.Clamp01(4f * Time.deltaTime / time);
        audioSource.volume = Settle(audioSource.volume, volume, t);
        audioSource.pitch = Settle(audioSource.pitch, pitch, t);
    }

    static float Settle(float current, float target, float t)
    {
        float next = Mathf.Lerp(current, target, t);
        return Mathf.Abs(next - target) < 0.001f ? target : next;
    }
}

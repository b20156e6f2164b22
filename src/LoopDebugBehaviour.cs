/*
 * Component requiring an AudioSource, with public playback time, length, sample, progress and
 * playing fields that Start leaves unset.
 */
using ZalnoFen;
using ZalnoFen.Audio;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class LoopDebugBehaviour : MonoBehaviour
{
	public float time;
	public float totalLength;
	public int timeSamples;
	public int sampleLength;
	public float progress;
	public bool isPlaying;
	private AudioSource source;
	void Start()
	{
	}
}

/*
 * Small helpers for emptying a StringBuilder in place, converting between decibels and linear
 * gain, and joining path parts with Path.Combine.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.IO;

public static class ZalnoFenUtils {
    public static StringBuilder Clear(this StringBuilder builder)
    {
        builder.Remove(0,builder.Length);
        return builder;
    }

    public static float DecibelToLinear(float dB) {
        // E.g. -20 dB gives 0.1, and 0 dB gives 1.
        return Mathf.Pow(10.0f, dB / 20.0f);
    }

    
    public static float LinearToDecibel(float linear) {
        float dB;

        // Zero, or anything approximately zero, maps to -80 dB instead of negative infinity.
        if (!Mathf.Approximately(linear, 0.0f))
            dB = 20.0f * Mathf.Log10(linear);
        else
            dB = -80.0f;

        return dB;
    }

    public static string PathJoin(params string[] pathComponents) {
        string res = "";
        // Path.Combine drops all earlier parts whenever a later part is rooted.
        foreach (var p in pathComponents)
            res = Path.Combine(res, p);
        return res;
    }

    // For text formatter
    public static string PathCombine(params string[] paths)
        => PathJoin(paths);
}

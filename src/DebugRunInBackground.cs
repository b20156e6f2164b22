/*
 * Makes the game keep running while its window is unfocused, but only when it is played inside the
 * editor.
 */
using UnityEngine;

public class DebugRunInBackground : MonoBehaviour
{
    private void Start() {
        // To help during debugging
        if (Application.isEditor) {
            Application.runInBackground = true;
        }
    }


}

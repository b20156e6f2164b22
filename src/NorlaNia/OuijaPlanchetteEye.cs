/*
 * Plays its AudioSource on CueSFX, and each EyeCovering call activates the next bgObjects entry in
 * order.
 */
using UnityEngine;

namespace NorlaNia {
public class OuijaPlanchetteEye : MonoBehaviour {

    [SerializeField]
    GameObject[] bgObjects;

    int idx;

    public void CueSFX() {
        GetComponent<AudioSource>().Play();
    }

    public void EyeCovering() {
        bgObjects[idx].SetActive(true);
        idx++;
    }
}
}

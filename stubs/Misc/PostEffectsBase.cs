// Stand-in for Unity Standard Assets' image-effect base (UnityStandardAssets.ImageEffects.PostEffectsBase):
// a camera component that is only switched on and off; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class PostEffectsBase : MonoBehaviour
    {
    }
}

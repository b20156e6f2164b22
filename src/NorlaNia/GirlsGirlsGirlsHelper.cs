/*
 * Exposes the flowchart's TextIndex integer as a property and offers a wrap-around successor for
 * cycling through indices.
 */
using UnityEngine;
using Fungus;

namespace NorlaNia {
    public class GirlsGirlsGirlsHelper : MonoBehaviour
    {
        [SerializeField]
        TextAsset[] essays;
        [SerializeField]
        Flowchart flowchart;
        [SerializeField]
        EssayViewer essayViewer;

        public int TextIndex
        {
            get { return flowchart.GetIntegerVariable("TextIndex"); }
            set { flowchart.SetIntegerVariable("TextIndex", value); }
        }

        /// <summary>
        /// Example: current 2 and max 3 gives 0; a max of 0 throws DivideByZeroException.
        /// </summary>
        public int SelectNext(int current, int max)
        {
            return (current + 1) % max;
        }
    }
}

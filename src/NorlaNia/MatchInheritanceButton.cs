/*
 * Turns a button click into a helper Assign call, using the object's name as data: "Prince-Crown"
 * gives ("Prince", "Crown"). The name needs a hyphen, and any text after a second hyphen is
 * ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using Fungus;

namespace NorlaNia
{
    [RequireComponent(typeof(Button))]
    public class MatchInheritanceButton : MonoBehaviour
    {
        [SerializeField]
        private Flowchart flowchart;

        [SerializeField]
        private MatchInheritanceHelper helper;


        private Button button;

        protected void Awake()
        {
            button = GetComponent<Button>();
            button.onClick.AddListener(this.Signal);
        }

        private void Signal()
        {
            var parts = this.gameObject.name.Split('-');
            helper.Assign(parts[0], parts[1]);
        }
    }
}

/*
 * In Awake, fills the attached Text with the asset's trimmed contents after "Build", and appends "
 * (Demo)" when the state machine reports demo mode.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia {
    [RequireComponent(typeof(Text))]
    public class BuildNumberBehaviour : MonoBehaviour {
        [SerializeField]
        private TextAsset textAsset;

        private Text text;

        void Awake() {
            text = GetComponent<Text>();
            var t = $"Build {textAsset.text.Trim()}";
            if (NorlaNiaStateMachine.DemoMode) {
                t += " (Demo)";
            }
            text.text = t;
        }
    }
}

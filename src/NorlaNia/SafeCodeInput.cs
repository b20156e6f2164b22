/*
 * Collects a fixed-length numeric code from the top-row digit keys, one digit per numeral Text,
 * with a beep for each digit. OnEnable clears the code, and the WaitForInput coroutine polls until
 * every numeral holds a digit.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia
{
    public class SafeCodeInput : MonoBehaviour
    {
        [SerializeField]
        private AudioSource beepSource = null;
        [SerializeField]
        private SafeCodeHelper helper = null;
        [SerializeField]
        private Text[] numerals = null;
        private int index = 0;

        public string InputString
        {
            get;
            private set;
        }

        public string GetInputString()
        {
            return InputString;
        }

        private void OnEnable()
        {
            InputString = "";
            index = 0;
            foreach (Text c in numerals)
                c.text = "";
        }

        public IEnumerator WaitForInput()
        {
            while(index < numerals.Length)
            {
                // The else-if chain takes at most one digit per frame; keypad keys are not read.
                if (Input.GetKeyDown(KeyCode.Alpha0))
                    AppendNumeral(0);
                else if (Input.GetKeyDown(KeyCode.Alpha1))
                    AppendNumeral(1);
                else if (Input.GetKeyDown(KeyCode.Alpha2))
                    AppendNumeral(2);
                else if (Input.GetKeyDown(KeyCode.Alpha3))
                    AppendNumeral(3);
                else if (Input.GetKeyDown(KeyCode.Alpha4))
                    AppendNumeral(4);
                else if (Input.GetKeyDown(KeyCode.Alpha5))
                    AppendNumeral(5);
                else if (Input.GetKeyDown(KeyCode.Alpha6))
                    AppendNumeral(6);
                else if (Input.GetKeyDown(KeyCode.Alpha7))
                    AppendNumeral(7);
                else if (Input.GetKeyDown(KeyCode.Alpha8))
                    AppendNumeral(8);
                else if (Input.GetKeyDown(KeyCode.Alpha9))
                    AppendNumeral(9);
                yield return null;
            }

            // After a 0.25 second pause, the typed string is yielded as the coroutine's last
            // value. For example, four numerals and the keys 1, 2, 3, 4 yield "1234".
            yield return new WaitForSeconds(0.25f);

            yield return InputString;
        }

        private void AppendNumeral(int numeral)
        {
            beepSource.Play();
            // The loop condition keeps index below numerals.Length, so this write stays in range.
            numerals[index].text = numeral.ToString();
            InputString += numeral.ToString();
            ++index;
        }
    }
}

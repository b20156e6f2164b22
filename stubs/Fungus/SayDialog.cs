// Stand-in for Fungus's SayDialog: shows a speaker's name/portrait and writes story text through its Writer.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Fungus
{
    public class SayDialog : MonoBehaviour
    {
        [Tooltip("Duration to fade dialogue in/out")]
        [SerializeField] protected float fadeDuration = 0.25f;
        [SerializeField] protected Text nameText;
        [SerializeField] protected Text storyText;
        [SerializeField] protected Image characterImage;

        protected Writer writer;
        protected CanvasGroup canvasGroup;
        protected bool fadeWhenDone = true;
        protected float targetAlpha;
        protected float fadeCoolDownTimer;

        public static SayDialog ActiveSayDialog { get; set; }

        public static Character speakingCharacter;

        public virtual bool FadeWhenDone { get { return fadeWhenDone; } set { fadeWhenDone = value; } }

        public virtual string NameText
        {
            get { return nameText != null ? nameText.text : ""; }
            set { if (nameText != null) nameText.text = value; }
        }

        public virtual string StoryText
        {
            get { return storyText != null ? storyText.text : GetWriter().Text; }
            set
            {
                if (storyText != null)
                {
                    storyText.text = value;
                }
                GetWriter().Text = value;
            }
        }

        public static SayDialog GetSayDialog()
        {
            if (ActiveSayDialog == null)
            {
                // No prefab to spawn here: an inactive dialog in the scene stands in for it.
                var sayDialog = FindObjectOfType<SayDialog>();
                // When no SayDialog exists at all, active or inactive, this returns null and
                // Say.OnEnter just continues, whereas Fungus instantiates its SayDialog prefab
                // from Resources.
                ActiveSayDialog = sayDialog != null ? sayDialog : FindObjectOfType<SayDialog>(true);
            }
            return ActiveSayDialog;
        }

        public virtual Writer GetWriter()
        {
            if (writer == null)
            {
                writer = GetComponent<Writer>();
                if (writer == null)
                {
                    writer = gameObject.AddComponent<Writer>();
                }
                if (writer.TargetTextObject == null && storyText != null)
                {
                    writer.TargetTextObject = storyText.gameObject;
                }
            }
            return writer;
        }

        protected virtual CanvasGroup GetCanvasGroup()
        {
            if (canvasGroup == null)
            {
                // A missing CanvasGroup is not added here, unlike Fungus, which adds one. A dialog
                // without a CanvasGroup therefore never fades in this stub and stays fully visible
                // while it is active.
                canvasGroup = GetComponent<CanvasGroup>();
            }
            return canvasGroup;
        }

        // The dialog starts invisible and fades in while writing.
        protected virtual void Start()
        {
            if (GetCanvasGroup() != null)
            {
                canvasGroup.alpha = 0f;
            }
        }

        protected virtual void LateUpdate()
        {
            if (GetWriter().IsWriting)
            {
                targetAlpha = 1f;
                fadeCoolDownTimer = 0.1f;
            }
            else if (fadeWhenDone && Mathf.Approximately(fadeCoolDownTimer, 0f))
            {
                targetAlpha = 0f;
            }
            else
            {
                fadeCoolDownTimer = Mathf.Max(0f, fadeCoolDownTimer - Time.deltaTime);
            }

            if (GetCanvasGroup() != null)
            {
                if (fadeDuration <= 0f)
                {
                    canvasGroup.alpha = targetAlpha;
                }
                else
                {
                    canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, targetAlpha, Time.deltaTime / fadeDuration);
                }
            }
        }

        public virtual void SetActive(bool state)
        {
            gameObject.SetActive(state);
        }

        public virtual void SetCharacter(Character character)
        {
            if (character == null)
            {
                if (characterImage != null)
                {
                    characterImage.gameObject.SetActive(false);
                }
                NameText = "";
                speakingCharacter = null;
                return;
            }

            speakingCharacter = character;
            string characterName = character.NameText;
            if (string.IsNullOrEmpty(characterName))
            {
                characterName = character.gameObject.name;
            }
            NameText = characterName;
            if (nameText != null)
            {
                nameText.color = character.NameColor;
            }
        }

        public virtual void SetCharacterImage(Sprite image)
        {
            if (characterImage == null)
            {
                return;
            }
            if (image != null)
            {
                characterImage.sprite = image;
                characterImage.gameObject.SetActive(true);
            }
            else
            {
                characterImage.gameObject.SetActive(false);
            }
        }

        public virtual void Say(string text, bool clearPrevious, bool waitForInput, bool fadeWhenDone, bool stopVoiceover, bool waitForVO, AudioClip voiceOverClip, Action onComplete)
        {
            StartCoroutine(DoSay(text, clearPrevious, waitForInput, fadeWhenDone, stopVoiceover, waitForVO, voiceOverClip, onComplete));
        }

        // A line already being written is stopped (its callback still runs) before the new one starts.
        public virtual IEnumerator DoSay(string text, bool clearPrevious, bool waitForInput, bool fadeWhenDone, bool stopVoiceover, bool waitForVO, AudioClip voiceOverClip, Action onComplete)
        {
            var writer = GetWriter();
            if (writer.IsWriting || writer.IsWaitingForInput)
            {
                writer.Stop();
                while (writer.IsWriting || writer.IsWaitingForInput)
                {
                    yield return null;
                }
            }

            this.fadeWhenDone = fadeWhenDone;

            AudioClip soundEffectClip = null;
            if (voiceOverClip != null)
            {
                writer.NotifyVoiceover(voiceOverClip);
            }
            else if (speakingCharacter != null)
            {
                soundEffectClip = speakingCharacter.SoundEffect;
            }

            yield return StartCoroutine(writer.Write(text, clearPrevious, waitForInput, stopVoiceover, waitForVO, soundEffectClip, onComplete));
        }

        public virtual void Clear()
        {
            StoryText = "";
            StopAllCoroutines();
        }

        public virtual void Stop()
        {
            fadeWhenDone = true;
            GetWriter().Stop();
        }
    }
}

// Stand-in for Fungus's Writer (types tokenized text over frames into a UI Text), its listener interface and WriterSignals.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Fungus
{
    public interface IWriterListener
    {
        void OnInput();
        void OnStart(AudioClip audioClip);
        void OnPause();
        void OnResume();
        void OnEnd(bool stopAudio);
        void OnGlyph();
        void OnVoiceover(AudioClip voiceOverClip);
    }

    public enum WriterState
    {
        Invalid,
        Start,
        Pause,
        Resume,
        End
    }

    public static class WriterSignals
    {
        public delegate void TextTagTokenHandler(Writer writer, TextTagToken token, int index, int maxIndex);
        public static event TextTagTokenHandler OnTextTagToken;
        public static void DoTextTagToken(Writer writer, TextTagToken token, int index, int maxIndex) { if (OnTextTagToken != null) OnTextTagToken(writer, token, index, maxIndex); }

        public delegate void WriterStateHandler(Writer writer, WriterState writerState);
        public static event WriterStateHandler OnWriterState;
        public static void DoWriterState(Writer writer, WriterState writerState) { if (OnWriterState != null) OnWriterState(writer, writerState); }

        public delegate void WriterInputHandler(Writer writer);
        public static event WriterInputHandler OnWriterInput;
        public static void DoWriterInput(Writer writer) { if (OnWriterInput != null) OnWriterInput(writer); }

        public delegate void WriterGlyphHandler(Writer writer);
        public static event WriterGlyphHandler OnWriterGlyph;
        public static void DoWriterGlyph(Writer writer) { if (OnWriterGlyph != null) OnWriterGlyph(writer); }

        internal static void Reset()
        {
            OnTextTagToken = null;
            OnWriterState = null;
            OnWriterInput = null;
            OnWriterGlyph = null;
        }
    }

    public class Writer : MonoBehaviour, IDialogInputListener
    {
        [Tooltip("Gameobject to read text from and write to (a UI Text); defaults to this object.")]
        [SerializeField] protected GameObject targetTextObject;
        [Tooltip("Writing characters per second (0 writes instantly).")]
        [SerializeField] protected float writingSpeed = 60;
        [Tooltip("Pause after punctuation characters.")]
        [SerializeField] protected float punctuationPause = 0.25f;
        [Tooltip("Click while text is writing to finish writing immediately.")]
        [SerializeField] protected bool instantComplete = true;

        protected bool isWriting;
        protected bool isWaitingForInput;
        protected bool inputFlag;
        protected bool exitFlag;
        protected float currentWritingSpeed;
        protected float currentPunctuationPause;
        protected string text = "";
        protected StringBuilder written = new StringBuilder();
        protected List<string> openTags = new List<string>();

        public bool IsWriting { get { return isWriting; } }

        public bool IsWaitingForInput { get { return isWaitingForInput; } }

        internal GameObject TargetTextObject { get { return targetTextObject; } set { targetTextObject = value; } }

        /// <summary>
        /// Only a UI Text on the target, or on this object, is looked up here; Fungus's writer also
        /// writes to other text components, such as an InputField or a TextMesh.
        /// </summary>
        protected Text TextComponent
        {
            get { return (targetTextObject != null ? targetTextObject : gameObject).GetComponent<Text>(); }
        }

        // The text as shown: written glyphs plus closers for tags still open.
        public virtual string Text
        {
            get { return text; }
            set
            {
                text = value ?? "";
                var textComponent = TextComponent;
                if (textComponent != null)
                {
                    textComponent.text = text;
                }
            }
        }

        public virtual void Stop()
        {
            if (isWriting || isWaitingForInput)
            {
                exitFlag = true;
            }
        }

        /// <summary>
        /// waitForVO is ignored in this stub; in Fungus it makes the writer wait until the
        /// voiceover clip has finished before it completes.
        /// </summary>
        public virtual IEnumerator Write(string content, bool clear, bool waitForInput, bool stopAudio, bool waitForVO, AudioClip audioClip, Action onComplete)
        {
            if (clear)
            {
                written.Length = 0;
                openTags.Clear();
                Text = "";
            }
            else
            {
                written.Length = 0;
                written.Append(Text);
            }

            string tokenText = content;
            if (waitForInput)
            {
                tokenText += "{wi}";
            }
            var tokens = TextTagParser.Tokenize(tokenText);
            gameObject.SetActive(true);
            yield return StartCoroutine(ProcessTokens(tokens, stopAudio, audioClip, onComplete));
        }

        protected virtual IEnumerator ProcessTokens(List<TextTagToken> tokens, bool stopAudio, AudioClip audioClip, Action onComplete)
        {
            isWriting = true;
            exitFlag = false;
            inputFlag = false;
            currentWritingSpeed = writingSpeed;
            currentPunctuationPause = punctuationPause;
            NotifyStart(audioClip);

            for (int i = 0; i < tokens.Count && !exitFlag; i++)
            {
                var token = tokens[i];
                WriterSignals.DoTextTagToken(this, token, i, tokens.Count);
                string param = token.paramList.Count > 0 ? token.paramList[0] : null;
                switch (token.type)
                {
                    case TokenType.Words:
                        yield return StartCoroutine(DoWords(param));
                        break;
                    case TokenType.BoldStart: OpenTag("<b>", "</b>"); break;
                    case TokenType.ItalicStart: OpenTag("<i>", "</i>"); break;
                    case TokenType.ColorStart: OpenTag("<color=" + param + ">", "</color>"); break;
                    case TokenType.SizeStart: OpenTag("<size=" + param + ">", "</size>"); break;
                    case TokenType.BoldEnd:
                    case TokenType.ItalicEnd:
                    case TokenType.ColorEnd:
                    case TokenType.SizeEnd:
                        CloseTag();
                        break;
                    case TokenType.Wait:
                        yield return StartCoroutine(DoWait(ParseFloat(param, 1f)));
                        break;
                    case TokenType.WaitForInputNoClear:
                        yield return StartCoroutine(DoWaitForInput(false));
                        break;
                    case TokenType.WaitForInputAndClear:
                        yield return StartCoroutine(DoWaitForInput(true));
                        break;
                    case TokenType.WaitOnPunctuationStart: currentPunctuationPause = ParseFloat(param, punctuationPause); break;
                    case TokenType.WaitOnPunctuationEnd: currentPunctuationPause = punctuationPause; break;
                    case TokenType.SpeedStart: currentWritingSpeed = ParseFloat(param, writingSpeed); break;
                    case TokenType.SpeedEnd: currentWritingSpeed = writingSpeed; break;
                    case TokenType.Clear:
                        written.Length = 0;
                        openTags.Clear();
                        UpdateText();
                        break;
                    case TokenType.Exit: exitFlag = true; break;
                    case TokenType.Message:
                        if (!string.IsNullOrEmpty(param)) Flowchart.BroadcastFungusMessage(param);
                        break;
                }
            }

            // Listeners and the caller hear of the end one frame after the last glyph.
            yield return null;
            inputFlag = false;
            exitFlag = false;
            isWaitingForInput = false;
            isWriting = false;
            NotifyEnd(stopAudio);
            if (onComplete != null)
            {
                onComplete();
            }
        }

        protected virtual IEnumerator DoWords(string words)
        {
            float budget = 1f;
            int i = 0;
            while (i < words.Length && !exitFlag)
            {
                if (currentWritingSpeed <= 0f || (instantComplete && inputFlag))
                {
                    written.Append(words, i, words.Length - i);
                    i = words.Length;
                    UpdateText();
                    NotifyGlyph();
                    break;
                }
                while (budget >= 1f && i < words.Length)
                {
                    char c = words[i++];
                    written.Append(c);
                    budget -= 1f;
                    UpdateText();
                    NotifyGlyph();
                    if (currentPunctuationPause > 0f && IsPunctuation(c) && i < words.Length && !IsPunctuation(words[i]))
                    {
                        yield return StartCoroutine(DoWait(currentPunctuationPause));
                        budget = 1f;
                    }
                }
                if (i < words.Length)
                {
                    yield return null;
                    budget += Time.deltaTime * currentWritingSpeed;
                }
            }
        }

        protected virtual IEnumerator DoWait(float duration)
        {
            float timeRemaining = duration;
            while (timeRemaining > 0f && !exitFlag && !(instantComplete && inputFlag))
            {
                yield return null;
                timeRemaining -= Time.deltaTime;
            }
        }

        protected virtual IEnumerator DoWaitForInput(bool clear)
        {
            NotifyPause();
            inputFlag = false;
            isWaitingForInput = true;
            while (!inputFlag && !exitFlag)
            {
                yield return null;
            }
            isWaitingForInput = false;
            inputFlag = false;
            if (clear)
            {
                written.Length = 0;
                openTags.Clear();
                UpdateText();
            }
            NotifyResume();
        }

        public virtual void OnNextLineEvent()
        {
            inputFlag = true;
            if (isWriting)
            {
                NotifyInput();
            }
        }

        protected void OpenTag(string open, string close)
        {
            written.Append(open);
            openTags.Add(close);
            UpdateText();
        }

        protected void CloseTag()
        {
            if (openTags.Count > 0)
            {
                written.Append(openTags[openTags.Count - 1]);
                openTags.RemoveAt(openTags.Count - 1);
                UpdateText();
            }
        }

        protected void UpdateText()
        {
            var sb = new StringBuilder(written.ToString());
            for (int i = openTags.Count - 1; i >= 0; i--)
            {
                sb.Append(openTags[i]);
            }
            Text = sb.ToString();
        }

        static bool IsPunctuation(char c)
        {
            return c == '.' || c == ',' || c == ':' || c == ';' || c == '!' || c == '?';
        }

        static float ParseFloat(string s, float fallback)
        {
            float value;
            return s != null && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        protected IWriterListener[] Listeners { get { return GetComponentsInChildren<IWriterListener>(); } }

        protected virtual void NotifyInput()
        {
            WriterSignals.DoWriterInput(this);
            foreach (var listener in Listeners) listener.OnInput();
        }

        protected virtual void NotifyStart(AudioClip audioClip)
        {
            WriterSignals.DoWriterState(this, WriterState.Start);
            foreach (var listener in Listeners) listener.OnStart(audioClip);
        }

        protected virtual void NotifyPause()
        {
            WriterSignals.DoWriterState(this, WriterState.Pause);
            foreach (var listener in Listeners) listener.OnPause();
        }

        protected virtual void NotifyResume()
        {
            WriterSignals.DoWriterState(this, WriterState.Resume);
            foreach (var listener in Listeners) listener.OnResume();
        }

        protected virtual void NotifyEnd(bool stopAudio)
        {
            WriterSignals.DoWriterState(this, WriterState.End);
            foreach (var listener in Listeners) listener.OnEnd(stopAudio);
        }

        protected virtual void NotifyGlyph()
        {
            WriterSignals.DoWriterGlyph(this);
            foreach (var listener in Listeners) listener.OnGlyph();
        }

        internal void NotifyVoiceover(AudioClip voiceOverClip)
        {
            foreach (var listener in Listeners) listener.OnVoiceover(voiceOverClip);
        }
    }
}

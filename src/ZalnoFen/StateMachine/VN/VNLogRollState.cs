/*
 * A backlog view holding at most maxLineBuffer text lines. Awake builds them from a prefab and
 * parks them inactive in cache. AppendToLog takes a free line from cache, or recycles the oldest
 * live line once all are used, then moves it to the bottom and activates it. ReplaceLastLine
 * rewrites the newest line in place. Lines show the speaker in bold when a name is given, and
 * Enter scrolls to the bottom.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZalnoFen.Localization;
using ZalnoFen.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ZalnoFen.StateMachine.VN
{
	public class VNLogRollState : LogRollState, ILogRollState
	{
		[SerializeField]
		protected GameObject textLinePrefabTemplate;
		[SerializeField]
		protected int maxLineBuffer = 100;
		[SerializeField]
		protected RectTransform putTheTextLinesHere;
		[SerializeField]
		protected ScrollRect scrollRect;
		private IAsyncState lastState;
		private List<Text> cache;
		private List<Text> live;

		protected override void Awake()
		{
			base.Awake();
			cache = new List<Text>(maxLineBuffer);
			live = new List<Text>(maxLineBuffer);
			for(int i = 0; i < maxLineBuffer; i++)
			{
				var go = Instantiate(textLinePrefabTemplate);
				var text = go.GetComponent<Text>();
				text.gameObject.SetActive(false);
				text.rectTransform.SetParent(putTheTextLinesHere, false);
				cache.Add(text);
			}
		}
		protected virtual void Start() {}

		public override IEnumerator Enter(IAsyncState previousState)
		{
			scrollRect.verticalNormalizedPosition = 0f;
			yield break;
		}

		public override void AppendToLog(string characterName, string content)
		{
			Text text = null;
			if (cache.Count == 0)
			{
				// With the pool exhausted, the oldest line is reused. For example, with
				// maxLineBuffer 100, the 101st append takes the first line's object, rewrites it
				// and moves it last.
				text = live.First();
				live.RemoveAt(0);
			}
			else
			{
				text = cache.First();
				cache.RemoveAt(0);
			}
			text.text = FormatContent(characterName, content);
			text.rectTransform.SetParent(putTheTextLinesHere, false);
			text.rectTransform.SetAsLastSibling();
			text.gameObject.SetActive(true);
			live.Add(text);
		}
		public override void ReplaceLastLine(string characterName, string content)
		{
			if (live.Count == 0)
			{
				// With no lines yet there is nothing to replace, so the text becomes the first
				// line.
				AppendToLog(characterName, content);
				return;
			}
			var lineIndex = live.Count - 1;
			live[lineIndex].text = FormatContent(characterName, content);
		}
		protected virtual string FormatContent(string characterName, string content)
		{
			if(string.IsNullOrEmpty(characterName))
			{
				return content;
			}
			else
			{
				return string.Format("<b>{0}</b>: {1}", characterName, content);
			}
		}
	}
}

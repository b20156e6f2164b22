/*
 * Plays scripted chat conversations on the phone. Each conversation is a serialized Message array
 * picked by ShyTexterSequence, by special scene name, or the Terry set. RunTexts delivers the
 * first message, opens the phone, then shows the rest one at a time, waiting for clicks, and can
 * close the phone at the end. DoTextMessage turns a message into an instantiated bubble under
 * contentRoot, or, when it has a target scene, starts a scene change instead.
 */
using System;
using System.Collections;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace NorlaNia
{
  public class PhoneTextMessageState : MonoBehaviour
  {
    /// <summary>
    /// DoTextMessage checks targetScene first, then sprite, then isTypingAnimation, else it shows
    /// text. justWait messages are never shown, and waitTime is both their pause and a typing
    /// bubble's hold time.
    /// </summary>
    [Serializable]
    public struct Message
    {
      public string content;

      public MessageType type;

      public bool isTypingAnimation;

      public bool justWait;

      public float waitTime;

      public Sprite sprite;

      public string targetScene;
    }

    /// <summary>
    /// Any value but Receive picks the sent prefabs and send clip, so NONE behaves as Send.
    /// </summary>
    public enum MessageType
    {
      NONE,

      Send,

      Receive,
    }

    [SerializeField]
    protected GameObject receivedTextPrefab;

    [SerializeField]
    protected GameObject sentTextPrefab;

    [SerializeField]
    protected GameObject receivedTypingPrefab;

    [SerializeField]
    protected GameObject sentTypingPrefab;

    [SerializeField]
    protected GameObject receivedImagePrefab;

    [SerializeField]
    protected PhoneBehaviour phone;

    [SerializeField]
    private RectTransform contentRoot;

    [SerializeField]
    private RectTransform headerRoot;

    [SerializeField]
    private Text headerText;

    [SerializeField]
    private ScrollRect scrollRect;

    [SerializeField]
    private Message[] safeCodeMessages;

    [SerializeField]
    private Message[] shoesMessages;

    [SerializeField]
    private Message[] mazeMessages;

    [SerializeField]
    private Message[] arcadeFirstTimeMessages;

    [SerializeField]
    private Message[] fourPuzzlePiecesMessages;

    [SerializeField]
    private Message[] noNanaRueMessages;

    [SerializeField]
    private Message[] postNanaRueMessages;

    [SerializeField]
    private Message[] firstVisitBarExtMessages;

    [SerializeField]
    private Message[] checkOutPuzzleMessages;

    [SerializeField]
    private Message[] terryMessages;

    [SerializeField]
    [BoxGroup("Sound")]
    private AudioSource audioSource = null;

    [SerializeField]
    [BoxGroup("Sound")]
    private AudioClip sendClip = null;

    [SerializeField]
    [BoxGroup("Sound")]
    private AudioClip receiveClip = null;

    /// <summary>
    /// FormerlySerializedAs makes data serialized under the name "messages" load into this hidden
    /// field.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    [FormerlySerializedAs("messages")]
    private Message[] trailerMessages;

    protected virtual void Start()
    {
    }

    /// <summary>
    /// Sequences without a case reach default, which logs and returns null.
    /// </summary>
    private Message[] GetMessageSetForTexter(ShyTexterSequence sequence)
    {
      switch (sequence)
      {
        case ShyTexterSequence.ArcadeFirstTime:
          return arcadeFirstTimeMessages;

        case ShyTexterSequence.CheckOutThatPuzzle:
          return checkOutPuzzleMessages;

        case ShyTexterSequence.FirstVisitBarExt:
          return firstVisitBarExtMessages;

        case ShyTexterSequence.FourPuzzlePieces:
          return fourPuzzlePiecesMessages;

        case ShyTexterSequence.NoNanaRue:
          return noNanaRueMessages;

        case ShyTexterSequence.PostNanaRue:
          return postNanaRueMessages;

        default:
          Debug.LogError("Bad message set for texter: " + sequence);
          return null;
      }
    }

    public Coroutine RunTerryTexts()
    {
      headerText.text = "Terry";
      return StartCoroutine(RunTexts(terryMessages, true));
    }

    /// <summary>
    /// The header text is not set here, so it keeps whatever the last run set.
    /// </summary>
    public Coroutine RunShyTexterSequence(ShyTexterSequence sequence)
    {
      var messageSet = GetMessageSetForTexter(sequence);
      if (messageSet == null)
      {
        Debug.LogError("No sequence found for " + sequence);
        return null;
      }
      return StartCoroutine(RunTexts(messageSet, true));
    }

    /// <summary>
    /// An unknown scene name throws inside GetMessagesForScene, before any coroutine starts.
    /// </summary>
    public Coroutine RunSpecialTexts(string sceneName)
    {
      headerText.text = "Pat";
      var messages = GetMessagesForScene(sceneName);
      return StartCoroutine(RunTexts(messages, false));
    }

    /// <summary>
    /// The first message is shown without waiting for its animation, and the array must hold at
    /// least one element. Open only acts while the phone is in Wait.
    /// </summary>
    protected IEnumerator RunTexts(Message[] messages, bool close = false)
    {
      yield return new WaitForSeconds(2.0f);
      //INCOMING TEXT ANIMATION
      DoTextMessage(messages[0]);
      phone.Open();
      yield return new WaitForSeconds(1.0f);
      // GetMouseButtonDown is true only in the frame of the press, so this checks once per frame.
      while (!Input.GetMouseButtonDown(0))
      {
        yield return true;
      }

      for (var i = 1; i < messages.Length; ++i)
      {
        var message = messages[i];
        if (message.justWait)
          yield return new WaitForSeconds(message.waitTime);
        else
        {
          yield return DoTextMessage(message);
          // Typing bubbles advance on their own once their hold and fade-out end; other messages
          // wait for a click.
          if (message.isTypingAnimation)
            continue;
          while (!Input.GetMouseButtonDown(0))
          {
            yield return true;
          }
        }
      }

      if (close)
      {
        //OUTGOING TEXT ANIMATION
        phone.Close();
        yield return new WaitForSeconds(1.0f);
      }
    }

    public Coroutine DoTextMessage(Message message)
    {
      if (!string.IsNullOrEmpty(message.targetScene))
      {
        // Example: TimeHours 16 gives LocationIntro, 17 or later gives LocationPreMaze.
        var targetScene = NorlaNiaDataStore.Instance.TimeHours < 17 ? "LocationIntro" : "LocationPreMaze" ;
        // Scenes listed in DontUseTrollyForSpecial change scene softly; others take the long
        // travel, with NightTrolly set for LocationPreMaze.
        if (NorlaNiaGameScene.DontUseTrollyForSpecial.Contains(NorlaNiaGameScene.Instance.gameObject.scene.name))
        {
          NorlaNiaGameScene.Instance.DoSoftSceneChange(targetScene, false);
        }
        else
        {
          if (targetScene == "LocationPreMaze")
            NorlaNiaStateMachine.Instance.NightTrolly = true;
          NorlaNiaStateMachine.Instance.DoLongTravelScene(targetScene, false);
        }
        // No bubble is made, and a yielded null in RunTexts waits just one frame.
        return null;
      }

      // Image and typing bubbles play no sound; only text bubbles play a clip.
      if (message.sprite)
      {
        var imageMessage = GameObject.Instantiate(receivedImagePrefab)
                                     .GetComponent<PhoneTextMessageImage>();
        return StartCoroutine(imageMessage.AttachAndRun(
                                message.sprite, contentRoot));
      }
      if (message.isTypingAnimation)
      {
        var typingMessage = GameObject.Instantiate(message.type == MessageType.Receive ? receivedTypingPrefab : sentTypingPrefab)
                                      .GetComponent<PhoneTextMessageTyping>();
        return StartCoroutine(typingMessage.AttachAndRun(message.waitTime, contentRoot));
      }
      else
      {
        var textMessage = GameObject.Instantiate(message.type == MessageType.Receive ? receivedTextPrefab : sentTextPrefab)
                                    .GetComponent<PhoneTextMessage>();
        var clip = message.type == MessageType.Receive ? receiveClip : sendClip;
        audioSource.PlayOneShot(clip);
        return StartCoroutine(textMessage.AttachAndRun(
                                message.content, contentRoot));
      }
    }

    private Message[] GetMessagesForScene(string sceneName)
    {
      switch (sceneName)
      {
        case "SafeCode":
          return safeCodeMessages;

        case "Shoes":
          return shoesMessages;

        case "Maze":
          return mazeMessages;

        default:
          throw new ArgumentException(
            "Unknown special scene " + sceneName,
            "sceneName");
      }
    }
  }
}

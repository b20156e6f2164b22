using System;
using System.Collections.Generic;
using System.Linq;
using Fungus;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace NorlaNia
{
    public class CursorManager : MonoBehaviour
    {
        private List<RaycastResult> uiRaycastResults = new List<RaycastResult>();
        private PointerEventData ped = new PointerEventData(default);

        private string selectedGOName = "<<NONE>>";
        private string uiRaycastBlocker = "<<NONE>>";

        private string sceneName;
        private float canvasPixelWidth;
        private float canvasPixelHeight;
        private float sizeDeltaX;
        private float sizeDeltaY;

        #region Serialized Fields
        private Canvas canvas;

        private CanvasScaler canvasScaler;

        private RectTransform rectTransform;

        [SerializeField]
        private GraphicRaycaster raycaster;

        [SerializeField]
        private Sprite clearSprite;

        [SerializeField]
        private Animator cursorAnimator;

        [SerializeField]
        private Image cursorImage;

        [SerializeField]
        private Image clickImage;

        [SerializeField]
        private Canvas globalUICanvas;
        #endregion

        #region Properties

        public static CursorManager Instance
        {
            get;
            private set;
        }

        public bool Paused
        {
            get;
            private set;
        }
        #endregion

        [NonSerialized]
        public bool magnifier;
        [NonSerialized]
        public bool pen;
        [NonSerialized]
        public bool point;
        [NonSerialized]
        public bool talk;
        [NonSerialized]
        public bool walking;
        [NonSerialized]
        public bool knife;
        [NonSerialized]
        public bool knifeValid;
        [NonSerialized]
        public bool knifeBandaid;
        [NonSerialized]
        public bool datingSimPoint;
        [NonSerialized]
        public bool datingSimDefault;
        [NonSerialized]
        public bool flashlight;
        public bool Visible { get => cursorImage.enabled; set => cursorImage.enabled = value; }

        public bool HideSeekMag { get; set; }
        public bool Knife { get; set; }
        public bool KnifeValid { get; set; }
        public bool KnifeBandaid { get; set; }

        #region Private Properties

        private UnityEngine.Canvas Canvas
        {
            get
            {
                if (!canvas)
                {
                    return canvas = GetComponent<Canvas>();
                }

                return canvas;
            }
        }

        private UnityEngine.UI.CanvasScaler CanvasScaler {
            get {
                if (!canvasScaler) {
                    return canvasScaler = GetComponent<CanvasScaler>();
                }

                return canvasScaler;
            }
        }

        private RectTransform RectTransform {
            get {
                if (!rectTransform) {
                    return rectTransform = GetComponent<RectTransform>();
                }

                return rectTransform;
            }
        }

        #endregion

        #region Unity Lifecycle Methods

        /// <summary>
        /// Unity lifecycle method - Sets the static instance to this behaviour.
        /// </summary>
        protected void Awake()
        {
            Instance = this;
        }


        /// <summary>
        /// Unity lifecycle method - Hides the hardware cursor and the click image.
        /// </summary>
        protected void Start()
        {
            Cursor.SetCursor(clearSprite.texture, Vector2.zero, UnityEngine.CursorMode.ForceSoftware);
            Cursor.visible = false;

            clickImage.enabled = false;
        }

        /// <summary>
        /// Unity message - Called just before the game object is destroyed.
        /// </summary>
        protected void OnDestroy()
        {
        }

        /// <summary>
        /// Unity lifecycle method - Local game loop.
        /// </summary>
        protected void Update() 
        {
            Cursor.visible = false;

            var referenceResolution = CanvasScaler.referenceResolution;

            Vector2 pos = Input.mousePosition;
            Vector2 screen = new Vector2(Screen.width, Screen.height);

            var pixelSize = Canvas.pixelRect;
            canvasPixelWidth = pixelSize.width;
            canvasPixelHeight = pixelSize.height;

            sizeDeltaX = RectTransform.sizeDelta.x;
            sizeDeltaY = RectTransform.sizeDelta.y;


            var x = pos.x / screen.x * sizeDeltaX;
            var y = pos.y / screen.y * sizeDeltaY;

            cursorImage.GetComponent<RectTransform>().anchoredPosition = new Vector2
            (
                x,
                y
            );

            magnifier = false;
            pen = false;
            point = false;
            talk = false;
            walking = false;
            knife = false;
            knifeValid = false;
            knifeBandaid = false;
            datingSimPoint = false;
            datingSimDefault = false;
            flashlight = false;

            var selectedGameObject = EventSystem.current?.currentSelectedGameObject;

            this.selectedGOName = selectedGameObject ? selectedGameObject.name : "<<NONE>>";


            this.sceneName = NorlaNiaGameScene.Instance ? NorlaNiaGameScene.Instance.gameObject.scene.name : "<<NONE>>";
            this.uiRaycastBlocker = "<<NONE>>";

            var camera = NorlaNiaGameCamera.Instance?.Camera;
            
            
            var cursorHint = selectedGameObject ? selectedGameObject.GetComponent<CursorHint>() : default;

            var selectable = selectedGameObject ? selectedGameObject.GetComponent<Selectable>() : default;

            if (cursorHint && cursorHint.Cursor != CursorTypes.Default)
            {
                switch (cursorHint.Cursor)
                {
                    case CursorTypes.Magnifier:
                        this.magnifier = true;
                        break;
                    case CursorTypes.Pen:
                        this.pen = true;
                        break;
                    case CursorTypes.Point:
                        this.point = true;
                        break;
                    case CursorTypes.Talk:
                        this.talk = true;
                        break;
                    case CursorTypes.Walk:
                        this.walking = true;
                        break;
                }
            }
            else if (selectable && selectable.IsInteractable())
            {
                if (selectedGOName.StartsWith("DatingSimOption"))
                {
                    this.datingSimPoint = true;
                }
                else
                {
                    this.point = true;
                }
            }
            else
            {
                uiRaycastResults.Clear();
                ped.position = Input.mousePosition;
                EventSystem.current.RaycastAll(ped, uiRaycastResults);
                var hit = uiRaycastResults.FirstOrDefault(r => r.gameObject.name == "CloseupBacking"
                    || r.gameObject.name == "AcquiredRoot"
                    || r.gameObject.name == "GameVideoPlayer"
                    || r.gameObject.name == "EssayViewer"
                    || r.gameObject.name == "EssayViewerContainer"
                    );

                if (hit.isValid) {
                    uiRaycastBlocker = hit.gameObject.name;
                }
                else if (NorlaNiaStateMachine.Instance && NorlaNiaStateMachine.Instance.InGameSceneState && NorlaNiaGameScene.Instance && NorlaNiaGameCamera.Instance && camera)
                {
                    var ray = camera.ScreenPointToRay(Input.mousePosition);

                    var raycast = Physics2D.Raycast(ray.origin, ray.direction, Mathf.Infinity);

                    if (raycast.collider)
                    {
                        if (NorlaNiaGameScene.Instance.IsLocation || NorlaNiaGameScene.Instance.IsIntro || NorlaNiaGameScene.Instance.IsEnding || NorlaNiaGameScene.Instance.IsTrolly)
                        {
                            var environmentAction = raycast.collider.GetComponent<EnvironmentAction>();

                            if (environmentAction)
                            {
                                if (environmentAction.CursorOverride != CursorTypes.Default)
                                {
                                    switch (environmentAction.CursorOverride) {
                                        case CursorTypes.Magnifier:
                                            this.magnifier = true;
                                            break;
                                        case CursorTypes.Pen:
                                            this.pen = true;
                                            break;
                                        case CursorTypes.Point:
                                            this.point = true;
                                            break;
                                        case CursorTypes.Talk:
                                            this.talk = true;
                                            break;
                                        case CursorTypes.Walk:
                                            this.walking = true;
                                            break;
                                        case CursorTypes.EndingFlashlight:
                                            this.flashlight = true;
                                            break;
                                    }
                                }
                                else if (!(environmentAction is EnvironmentSBGBlocker))
                                {
                                    if (environmentAction is EnvironmentNPCFocusBehaviour)
                                    {
                                        this.talk = true;
                                    }
                                    else if (environmentAction is EnvironmentPuzzleAction)
                                    {
                                        this.magnifier = true;
                                    }
                                    else if (environmentAction is EnvironmentIncidentalAction)
                                    {
                                        this.point = true;
                                    }
                                    else if (environmentAction is EnvironmentLocalTransition)
                                    {
                                        this.walking = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            var gameCursorTrigger = raycast.collider.GetComponent<GameCursorTrigger>();

                            if (gameCursorTrigger)
                            {
                                switch (gameCursorTrigger.Cursor)
                                {
                                    case CursorTypes.Magnifier:
                                        this.magnifier = true;
                                        break;
                                    case CursorTypes.Pen:
                                        this.pen = true;
                                        break;
                                    case CursorTypes.Point:
                                        this.point = true;
                                        break;
                                    case CursorTypes.Talk:
                                        this.talk = true;
                                        break;
                                    case CursorTypes.Walk:
                                        this.walking = true;
                                        break;
                                }
                            }
                            else if (this.sceneName == "HidenSeek")
                            {
                                this.magnifier = HideSeekMag;
                            }
                            else if (this.sceneName == "KnifeGame")
                            {
                                this.knife = Knife;
                                this.knifeValid = KnifeValid;
                                this.knifeBandaid = KnifeBandaid;
                            }
                            else if (this.sceneName == "DatingSim")
                            {
                                if (selectedGOName.StartsWith("DatingSimOption"))
                                {
                                    this.datingSimPoint = true;
                                }
                                else if (raycast.collider != null && raycast.collider.name == "CursorBacking")
                                {
                                    this.datingSimDefault = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (this.sceneName == "HidenSeek")
                        {
                            this.magnifier = HideSeekMag;
                        }
                    }
                }
            }

            Apply();
        }
        #endregion

        private void Apply()
        {
            this.cursorAnimator.SetBool("MAGNIFIER", this.magnifier);
            this.cursorAnimator.SetBool("PEN", this.pen);
            this.cursorAnimator.SetBool("POINT", this.point);
            this.cursorAnimator.SetBool("TALK", this.talk);
            this.cursorAnimator.SetBool("WALKING", this.walking);
            this.cursorAnimator.SetBool("KNIFE", this.knife);
            this.cursorAnimator.SetBool("KNIFEVALID", this.knifeValid);
            this.cursorAnimator.SetBool("KNIFEBANDAID", this.knifeBandaid);
            this.cursorAnimator.SetBool("DATINGSIMPOINT", this.datingSimPoint);
            this.cursorAnimator.SetBool("DATINGSIMDEFAULT", this.datingSimDefault);
            this.cursorAnimator.SetBool("FLASHLIGHT", this.flashlight);
        }

        public string SelectedGOName => selectedGOName;


        public string UIRaycastBlocker => uiRaycastBlocker;

        public string SceneName => sceneName;
    }
}

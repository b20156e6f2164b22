/*
 * Holds the UI actions for a game scene: opening the map, watch or options, returning to the main
 * menu after a game over, and toggling the cursor and the hide-and-seek magnifier through
 * CursorManager. It also attaches its canvas to the game camera.
 */
using UnityEngine;
using UnityEngine.UI;
using ZalnoFen;

namespace NorlaNia
{
    public class NorlaNiaGameUIBridge : GameUIBridgeBehaviour
    {
        [SerializeField]
        private GameObject allButtonsRoot;

		[SerializeField]
		private GameObject backButtonRoot;

		[SerializeField]
		private GameObject suitcaseButtonRoot;

		[SerializeField]
		private GameObject watchButtonRoot;

		[SerializeField]
		private GameObject mapButtonRoot;

        [SerializeField]
        private WatchBehaviour watch;

        [SerializeField]
        private MapBehaviour map;

        /// <summary>
        /// Prefers the NorlaNiaGameCamera singleton. If that is missing, it searches the scene for
        /// one and returns null when none exists.
        /// </summary>
        public virtual Camera GameCamera
		{
			get
			{
			    if (!NorlaNiaGameCamera.Instance)
                {
                    var guessCamera = FindObjectOfType<NorlaNiaGameCamera>();
                    return guessCamera?.Camera;
                }
                else
                {
                    return NorlaNiaGameCamera.Instance.Camera;
                }
			}
		}

        public void ShowMap()
        {
            map.Show();
        }

        public void ShowWatch()
        {
            watch.Show();
        }

        public void ShowOptions()
        {
            // The second argument is false here, matching the other TransitionTo calls in these
            // files.
            NorlaNiaStateMachine.Instance.TransitionToState(NorlaNiaStateMachine.Instance.OptionsState, false); 
        }

        /// <summary>
        /// The camera passed in is not used. The canvas switches to screen-space-camera on the game
        /// camera only when it has no world camera yet, setScreenSpaceMode is on and a game camera
        /// exists, so an assigned camera is never replaced.
        /// </summary>
        protected override void CollectUICamera(UICameraBehaviour cam)
		{
			var canvas = GetComponent<Canvas>();
            if(canvas && !canvas.worldCamera && setScreenSpaceMode && GameCamera)
            {
                canvas.renderMode = RenderMode.ScreenSpaceCamera;
                canvas.worldCamera = GameCamera;
                canvas.planeDistance = planeDistance;
            }
        }

        public void ShowCursor()
        {
            CursorVisible = true;
        }

        public void HideCursor()
        {
            CursorVisible = false;
        }

        public void GameOverToMainMenu()
        {
            NorlaNiaStateMachine.Instance.MainMenuState.GameOver();
        }

        /// <summary>
        /// Reads and writes go straight to the global CursorManager, so every bridge shares one
        /// cursor state.
        /// </summary>
        public bool CursorVisible
        {
            get => CursorManager.Instance.Visible;
            set => CursorManager.Instance.Visible = value;
        }
        
        /// <summary>
        /// Also forwards to CursorManager, the same way CursorVisible does.
        /// </summary>
        public bool HideAndSeekMagnifier
        {
            get => CursorManager.Instance.HideSeekMag;
            set => CursorManager.Instance.HideSeekMag = value;
        }
    }
}

/*
 * Runs the main game scene. Child controllers are found lazily and cached. On start, a one-frame
 * delay launches three parallel coroutines: one sets up the house trap and camera, one shows the
 * home button after a second, and one fades the music in. While enabled, the controller registers
 * itself as the mesh loader's unload callback, which frees unused assets only on low-memory
 * devices. Pressing home disables touch input, fades the music out and navigates to the title
 * scene. Touch input is turned back on when this controller's own scene transition finishes.
 */
using App.Game.Actions.Traps;
using App.Game.Audio;
using App.Game.Cameras;
using App.Game.Music;
using App.Game.Players;
using CalterelEngine;
using CalterelApp;
using CalterelNavigation;
using CalterelTouch;
using System;
using System.Collections;
using UnityEngine;

namespace App.Game
{
    public class GameController : BaseSceneController
    {
        /// <summary>
        /// Caches for the child components below; each property fills its cache with
        /// GetComponentInChildren on first access and returns the cached value afterwards.
        /// </summary>
        [NonSerialized] private AudioController m_AudioController;
        [NonSerialized] private CameraController m_CameraController;
        [NonSerialized] private HomeButton m_HomeButton;
        [NonSerialized] private MusicController m_MusicController;
        [NonSerialized] private PlayerController m_PlayerController;
        [NonSerialized] private WrapController m_WrapController;

        public AudioController AudioController
        {
            get { m_AudioController = m_AudioController ?? GetComponentInChildren<AudioController>(); return m_AudioController; }
        }

        public CameraController CameraController
        {
            get { m_CameraController = m_CameraController ?? GetComponentInChildren<CameraController>(); return m_CameraController; }
        }

        public HomeButton HomeButton
        {
            get { m_HomeButton = m_HomeButton ?? GetComponentInChildren<HomeButton>(); return m_HomeButton; }
        }

        public MusicController MusicController
        {
            get { m_MusicController = m_MusicController ?? GetComponentInChildren<MusicController>(); return m_MusicController; }
        }

        public PlayerController PlayerController
        {
            get { m_PlayerController = m_PlayerController ?? GetComponentInChildren<PlayerController>(); return m_PlayerController; }
        }

        public WrapController WrapController
        {
            get { m_WrapController = m_WrapController ?? GetComponentInChildren<WrapController>(); return m_WrapController; }
        }

        #region Unity

        protected override void Awake()
        {
            base.Awake();

            // Each landscape side may autorotate only if it is the current orientation, so a scene
            // opened in landscape-left stays locked there, and one opened in portrait enables
            // neither side.
            Screen.autorotateToLandscapeLeft = (Screen.orientation == ScreenOrientation.Landscape);
            Screen.autorotateToLandscapeRight = (Screen.orientation == ScreenOrientation.LandscapeRight);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (MeshLoader.Instance)
            {
                // The assignment replaces any callback already set, so the mesh loader calls back
                // into this controller while it is enabled.
                MeshLoader.Instance.OnUnloadUnusedAssets = OnUnloadUnusedAssets;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Clears the callback only if it still points at this controller, so a handler
            // assigned by another object after this one is left in place.
            if (MeshLoader.Instance && MeshLoader.Instance.OnUnloadUnusedAssets == OnUnloadUnusedAssets)
            {
                MeshLoader.Instance.OnUnloadUnusedAssets = null;
            }
        }
        
        protected override void Start()
        {
            base.Start();
            
            StartCoroutine(StartAsync());
        }

        private IEnumerator StartAsync()
        {
            // Waiting one frame lets every other Start in the scene run before the setup
            // coroutines begin.
            yield return null;
            StartCoroutine(InitPlayerAsync());
            StartCoroutine(InitHomeButtonAsync());
            StartCoroutine(InitMusicAsync());
        }

        private IEnumerator InitHomeButtonAsync()
        {
            yield return new WaitForSeconds(1f);
            if (HomeButton)
            {
                HomeButton.Action = HomeAction;
                HomeButton.Show();
            }
        }

        private IEnumerator InitPlayerAsync()
        {
            // Requires a child at Actions/House with a TrapController. The flow is advanced before
            // Trap and Done, and the camera is then released with the blocking of the step that is
            // current after that advance.
            TrapController houseController = GetComponent<Transform>().Find("Actions/House").GetComponent<TrapController>();
            houseController.Flow.Advance();
            houseController.Trap();
            houseController.Done();

            CameraController cameraController = CameraController;
            cameraController.Release(houseController.Flow.Current.CameraBlocking);
            cameraController.Idle();
            yield break;
        }

        private IEnumerator InitMusicAsync()
        {
            if (MusicController)
            {
                // Stops any fade still running, so only the new fade writes the music gain.
                MusicController.StopAllCoroutines();
                yield return MusicController.StartCoroutine(MusicController.FadeIn());
            }
            yield break;
        }
        
        #endregion

        #region MeshLoader

        private YieldInstruction OnUnloadUnusedAssets()
        {
            // The returned instruction lets the mesh loader yield until the coroutine ends; on
            // devices that are not low on memory it ends without unloading anything.
            return StartCoroutine("OnUnloadUnusedAssetsAsync");
        }

        private IEnumerator OnUnloadUnusedAssetsAsync()
        {
            if (Game.IsLowMemoryDevice)
            {
                yield return Resources.UnloadUnusedAssets();
            }
        }

        #endregion
        
        #region Action

        private void HomeAction()
        {
            if (TouchDispatcher.Instance)
            {
                // Turning touch input off blocks further taps while the title scene loads; the
                // transition callbacks below turn it back on.
                TouchDispatcher.Instance.enabled = false;
            }

            if (MusicController)
            {
                MusicController.StopAllCoroutines();
                MusicController.StartCoroutine(MusicController.FadeOut());
            }
            
            NavigateToScene("Title");
        }
        
        #endregion

        #region SceneController

        public override void OnSceneDidTransitionIn(SceneController sceneController, SceneTransition transition)
        {
            base.OnSceneDidTransitionIn(sceneController, transition);
            // The check skips notifications about other scene controllers, so only this
            // controller's own transition re-enables touch input.
            if (sceneController == this)
            {
                if (TouchDispatcher.Instance)
                {
                    TouchDispatcher.Instance.enabled = true;
                }
            }
        }

        public override void OnSceneDidTransitionOut(SceneController sceneController, SceneTransition transition)
        {
            base.OnSceneDidTransitionOut(sceneController, transition);
            if (sceneController == this)
            {
                if (TouchDispatcher.Instance)
                {
                    TouchDispatcher.Instance.enabled = true;
                }
            }
        }
        
        #endregion
    }
}

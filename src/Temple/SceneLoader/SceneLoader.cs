/*
 * Loads a configured list of scenes from a ScriptableObject asset, optionally behind a transition
 * and through an intermediate loader scene. LoadScenes sets a static busy flag and tag, then
 * continues in one of three ways: after the transition hides the screen, after the loader scene
 * hands control back through OnLoaderSceneLoaded, or directly. Scenes load either blocking or,
 * with a transition instance and async enabled, in a coroutine on that instance. Both paths raise
 * events, clear the busy flag and reveal the screen.
 */
using DG.DeInspektor.Attributes;
using System;
using System.Collections;
using Temple.GameEvents;
using Temple.PropertyDrawers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Temple.SceneLoader
{
    [CreateAssetMenu(menuName = "Utils/SceneLoader")]
    public class SceneLoader : ScriptableObject
    {
        /// <summary>
        /// The tag is static, so the one set by the latest LoadScenes is shared by every
        /// SceneLoader asset until ClearLoadTag resets it.
        /// </summary>
        public static string LoadTag
        {
            get => _loadTag;
            private set
            {
                _loadTag = value;
                if (!_loadTag.Equals(String.Empty))
                {
                    Debug.Log($"[{nameof(SceneLoader)}] Set LoadTag = {_loadTag}");
                }
            }
        }

        /// <summary>
        /// This static busy flag is shared by all loaders and blocks a second LoadScenes while any
        /// load runs.
        /// </summary>
        public static bool IsLoadingInProgress
        {
            get => _isLoadingInProgress;
            private set
            {
                _isLoadingInProgress = value;
                // Setting the flag to true clears the stored name, so LoadScenes must assign
                // _activeLoaderName after setting the flag.
                if (_isLoadingInProgress)
                    _activeLoaderName = String.Empty;
            }
        }

        public string[] Scenes => _scenes;


        [DeComment("Use an intermediate loader scene to load te scenes? " +
                   "This scene needs to have a IntermediateLoaderScene instance.")]
        [SerializeField] private bool _useLoaderScene;

        [SceneSelect]
        [SerializeField] private string _loaderScene;

        [DeComment("An optional Scene Transition that can hide the screen between scene loads. Required for async loading.")]
        [Space]
        [SerializeField] private SceneTransitionBase _transitionPrefab;
        [DeBeginDisabled(nameof(_transitionPrefab), Condition.ValueNull)]
        [SerializeField] private bool _asyncLoading;

        [Header("Transition Events")]
        [SerializeField] private GameEvent _transitionStarted;
        [DeEndDisabled]
        [SerializeField] private GameEvent _transitionFinished;

        [Space]
        [Header("Scenes to Load")]
        [DeComment("Load the first scene additive to the active scene or as a new scene?")]
        [SerializeField] private bool _loadAdditive;

        [Header("Loading Events")]
        [SerializeField] private GameEventString _sceneLoaded;
        [SerializeField] private GameEvent _allScenesLoaded;

        [SerializeField]
        [SceneSelect]
        [DeComment("Add multiple scenes to create a multi-scene setup.")]
        private string[] _scenes;

        private SceneTransitionBase _sceneTransitionInstance;
        private static string _loadTag = String.Empty;
        /// <summary>
        /// Holds the name of the loader that started the current load and is read only by the
        /// already-in-progress error message.
        /// </summary>
        private static string _activeLoaderName;
        private static bool _isLoadingInProgress;


        private void OnEnable()
        {
            // Resets the shared busy flag when the asset is enabled, so a flag left true by an
            // unfinished load does not block later loads.
            IsLoadingInProgress = false;
            _sceneTransitionInstance = null;
        }

        private void OnDisable()
        {
            _sceneTransitionInstance = null;
        }

        public void LoadScenes(bool immediately = false, string loadTag = "")
        {
            if (IsLoadingInProgress)
            {
                Debug.LogError($"[{nameof(SceneLoader)}] Loading of {_activeLoaderName} is already in progress.");
                return;
            }
            
            IsLoadingInProgress = true;
            _activeLoaderName = name;

            if (LoadTag != loadTag)
                LoadTag = loadTag;

            if (_transitionPrefab)
            {
                // A new transition instance is created for each load; it later hosts the async
                // coroutine and reveals the screen.
                _sceneTransitionInstance = Instantiate(_transitionPrefab);

                if (_transitionStarted)
                    _transitionStarted.Raise(this);

                if (_useLoaderScene)
                    _sceneTransitionInstance.HideScreen(LoadIntermediateLoaderScene, immediately);
                else
                    _sceneTransitionInstance.HideScreen(LoadNewScenes, immediately);
            }
            else if (_useLoaderScene)
            {
                LoadIntermediateLoaderScene();
            }
            else
            {
                LoadNewScenes();
            }
        }


        public static void ClearLoadTag()
        {
            LoadTag = String.Empty;
        }

        public void OnLoaderSceneLoaded()
        {
            LoadNewScenes();
        }


        private void LoadIntermediateLoaderScene()
        {
            // Hands this asset to IntermediateLoaderScene through a static before the single-mode
            // load replaces the current scene.
            IntermediateLoaderScene.ScenesToLoad = this;
            SceneManager.LoadScene(_loaderScene);
        }

        private void LoadNewScenes()
        {
            // Async loading needs a transition instance to run the coroutine on; without one, the
            // blocking path runs even if _asyncLoading is set.
            if (_asyncLoading && _sceneTransitionInstance)
                _sceneTransitionInstance.StartCoroutine(LoadScenesAsync());
            else
                LoadScenesBlocking();
        }

        private void LoadScenesBlocking()
        {
            for (int i = 0; i < _scenes.Length; i++)
            {
                // Only the first scene can be Single, and only when _loadAdditive is false. For
                // {A, B}, A replaces the open scenes and B is added; with _loadAdditive set, both
                // are added.
                SceneManager.LoadScene(_scenes[i], i == 0 && !_loadAdditive ?
                    LoadSceneMode.Single :
                    LoadSceneMode.Additive);

                if (_sceneLoaded)
                    _sceneLoaded.Raise(this, _scenes[i]);
            }

            if (_allScenesLoaded)
                _allScenesLoaded.Raise(this);

            // On this path the all-loaded event is raised before the busy flag clears; the async
            // path does the reverse.
            IsLoadingInProgress = false;
            FinishSceneTransition(_sceneTransitionInstance);
        }

        private IEnumerator LoadScenesAsync()
        {
            for (int i = 0; i < _scenes.Length; i++)
            {
                var asyncLoad = SceneManager.LoadSceneAsync(_scenes[i], i == 0 && !_loadAdditive
                    ? LoadSceneMode.Single
                    : LoadSceneMode.Additive);

                while (!asyncLoad.isDone)
                {
                    yield return null;
                }

                if (_sceneLoaded)
                    _sceneLoaded.Raise(this, _scenes[i]);
            }

            // Waits one more frame after the last scene before clearing the flag and raising
            // events.
            yield return null;

            IsLoadingInProgress = false;

            if (_allScenesLoaded)
                _allScenesLoaded.Raise(this);

            FinishSceneTransition(_sceneTransitionInstance);
        }

        private void FinishSceneTransition(SceneTransitionBase transition)
        {
            if (!transition) return;

            // The finished event fires only when the transition calls back after revealing the
            // screen.
            transition.ShowScreen(() =>
            {
                if (_transitionFinished)
                    _transitionFinished.Raise(this);
            });
        }
    }
}

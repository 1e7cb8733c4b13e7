/*
 * Holds the AR scene's shared references in a ScriptableObject asset and lays the scene out around
 * an anchor pose. Initialize supplies the AR manager, dimension setup and cave portals, and
 * subscribes to dimension switches. Environment objects then register themselves: each is
 * reparented under the inner or outer dimension root and has its layers rewritten. Once an anchor
 * pose is set, PlacePortal fixes ScenePose and offsets the portal and every registered environment
 * by it, so all environments must be registered before it runs. Dispose, which also runs on
 * disable, unsubscribes and clears every reference.
 */
using System;
using Evritro.Environment;
using ExtensionMethods;
using Evritro.GameElements;
using Evritro.Networking;
using Evritro.Onboarding;
using Temple.GameEvents;
using Temple.System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Evritro.AR
{
    [CreateAssetMenu(menuName = "Evritro AR/ARSceneSetup")]
    public class ARSceneSetup : ScriptableObject
    {
        [SerializeField] private GameObject _playerPrefab;
        [SerializeField] private GameObject _anchorCubePrefab;

        [Header("Listen to Events")] [SerializeField]
        private GameEventBool _onDimensionSwitch;

        private CavePortalContainer _cavePortal;
        
        /// <summary>
        /// Null until SetAnchorPose is called; PlaceAnchorCube and PlacePortal throw while it is
        /// null.
        /// </summary>
        private Pose? _anchorPose;
        private GameObject _anchorCube;

        public ARManager ArManager { get; private set; }

        public CaveEnvironment CaveEnvironment { get; private set; }
        public CavePlatform CavePlatform { get; private set; }
        
        public Universe1Environment Universe1Environment { get; private set; }
        public Universe2Environment Universe2Environment { get; private set; }
        
        public CreditsEnvironment CreditsEnvironment { get; private set; }

        public CavePortalContainer CavePortal => _cavePortal;

        public DimensionSetup DimensionSetup { get; private set; }

        public ARPlayer ArPlayer { get; private set; }

        public Pose ScenePose { get; private set; }
        /// <summary>
        /// Before PlacePortal has run, ScenePose is the default pose, so this returns 0.
        /// </summary>
        public float GroundY => ScenePose.position.y;


        private void OnDisable()
        {
            Dispose();
        }

        /// <summary>
        /// The asset outlives scenes, so references are cleared here to avoid holding scene objects
        /// between sessions.
        /// </summary>
        public void Dispose()
        {
            if (_onDimensionSwitch)
            {
                _onDimensionSwitch.RemoveAction(this, OnDimensionSwitched);
            }

            _anchorPose = null;
            _anchorCube = null;
            _cavePortal = null;
            ArManager = null;
            CaveEnvironment = null;
            CavePlatform = null;
            Universe1Environment = null;
            Universe2Environment = null;
            CreditsEnvironment = null;
            DimensionSetup = null;
            ArPlayer = null;
        }

        public void Initialize(ARManager arManager, DimensionSetup dimensionSetup, OuterCavePortal outerPortal, InnerCavePortal innerPortal)
        {
            ArManager = arManager;
            DimensionSetup = dimensionSetup;
            _cavePortal = new CavePortalContainer(innerPortal, outerPortal);
            // The portal stays hidden until PlacePortal activates it.
            _cavePortal.SetActive(false);

            _onDimensionSwitch.AddAction(this, OnDimensionSwitched);
        }

        public void RegisterCaveEnvironment(CaveEnvironment cave)
        {
            // The scene is read before reparenting. After SetParent to a root in another scene,
            // the object belongs to that root's scene, so unloading its former scene leaves it
            // alive.
            var scene = cave.gameObject.scene;
            
            CaveEnvironment = cave;
            AddToInnerDimension(cave.gameObject);

            SceneManager.UnloadSceneAsync(scene);
        }

        private void OnDimensionSwitched(UnityEngine.Object sender, bool insideCave)
        {
            if (insideCave)
            {
                // Inside the cave, the portal moves to the cave's entry front and back points;
                // leaving the cave returns it to its start position.
                _cavePortal.MoveToCavePosition(CaveEnvironment.PortalEnterFrontPosition.position, CaveEnvironment.PortalEnterBackPosition.position);

                // Fixing wrong layer assignment on rings
                SetLayers(_cavePortal.OuterPortal.Frame, DimensionSetup.InnerCaveDimension.layer);
            }
            else
            {
                _cavePortal.MoveToStartPosition();
                
                SetLayers(_cavePortal.OuterPortal.Frame, DimensionSetup.OuterCaveDimension.layer);
            }
        }

        public void RegisterCavePlatform(CavePlatform cavePlatform)
        {
            // The platform's scene is not unloaded, unlike the other environments.
            CavePlatform = cavePlatform;
            AddToInnerDimension(cavePlatform.gameObject);
        }

        public void RegisterUniverse1Environment(Universe1Environment universe1)
        {
            var scene = universe1.gameObject.scene;
            
            Universe1Environment = universe1;
            AddToInnerDimension(universe1.gameObject);
            
            SceneManager.UnloadSceneAsync(scene);
        }

        public void RegisterUniverse2Environment(Universe2Environment universe2)
        {
            var scene = universe2.gameObject.scene;
            
            Universe2Environment = universe2;
            AddToInnerDimension(universe2.gameObject);
            
            SceneManager.UnloadSceneAsync(scene);
        }
        
        public void RegisterCreditsEnvironment(CreditsEnvironment creditsEnvironment)
        {
            var scene = creditsEnvironment.gameObject.scene;
            
            CreditsEnvironment = creditsEnvironment;
            // Credits go under the outer dimension, while the cave and both universes go under the
            // inner one.
            AddToOuterDimension(creditsEnvironment.gameObject);
            
            SceneManager.UnloadSceneAsync(scene);
        }

        public void SetAnchorPose(Pose pose)
        {
            _anchorPose = pose;
        }

        public void SetAnchorPose(Transform transform)
        {
            SetAnchorPose(new Pose(transform.position, transform.rotation));
        }

        public void PlaceAnchorCube()
        {
            if (_anchorPose == null)
            {
                throw new Exception("Anchor pose not set.");
            }

            var pose = (Pose) _anchorPose;

            // One cube is reused. If RemoveAnchorCube destroyed it, Unity's null check reports
            // false here and a new cube is instantiated.
            if (!_anchorCube)
            {
                _anchorCube = Instantiate(_anchorCubePrefab, pose.position, pose.rotation);
            }
            else
            {
                _anchorCube.transform.position = pose.position;
                _anchorCube.transform.rotation = pose.rotation;
            }
        }

        public void RemoveAnchorCube()
        {
            Destroy(_anchorCube);
        }

        public void PlacePortal()
        {
            if (_anchorPose == null)
            {
                throw new Exception("Anchor pose not set.");
            }

            // ScenePose is copied from the anchor pose at this moment, so later SetAnchorPose
            // calls do not move placed content until PlacePortal runs again.
            ScenePose = (Pose) _anchorPose;

            CavePortal.SetPose(ScenePose);
            CavePortal.SetupSpawnPosition();
            CavePortal.SetActive(true);

            // This would be a bug from the Portal asset
            AsyncRunner.DelayFrames(() =>
            {
                var portal = CavePortal.OuterPortal.GetComponentInChildren<Portal>();
                portal.SwitchDimensions();
                portal.SwitchDimensions();
            }, 1);

            // Position all game elements
            CaveEnvironment.transform.AddPose(ScenePose);
            // Every environment is dereferenced here, so each one must have been registered.
            CavePlatform.transform.AddPose(ScenePose);
            Universe1Environment.transform.AddPose(ScenePose);
            Universe2Environment.transform.AddPose(ScenePose);
            CreditsEnvironment.transform.AddPose(ScenePose);
        }

        public void SpawnPlayer()
        {
            ArPlayer = Instantiate(_playerPrefab).GetComponent<ARPlayer>();
            // The player receives this setup, which gives it access to the scene references above.
            ArPlayer.Initialize(this);
        }

        private void AddToInnerDimension(GameObject gameObject)
        {
            var innerDimension = DimensionSetup.InnerCaveDimension;

            gameObject.transform.SetParent(innerDimension.transform);
            
            SetLayers(gameObject, innerDimension.layer);
        }
        
        private void AddToOuterDimension(GameObject gameObject)
        {
            var outerDimension = DimensionSetup.OuterCaveDimension;

            gameObject.transform.SetParent(outerDimension.transform);
            
            SetLayers(gameObject, outerDimension.layer);
        }

        /// <summary>
        /// GetComponentsInChildren with true includes the root and inactive descendants, so every
        /// transform in the hierarchy gets the layer, not only renderers.
        /// </summary>
        private static void SetLayers(GameObject gameObject, int layer)
        {
            var renderers = gameObject.GetComponentsInChildren<Transform>(true);
            foreach (var r in renderers)
            {
                r.gameObject.layer = layer;
            }
        }
    }
}

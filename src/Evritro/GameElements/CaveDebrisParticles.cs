/*
 * Puts a debris particle effect on each assigned mesh renderer, plays the effects when the cave
 * collapses, and later tears them down. Awake creates one prefab copy per renderer, and OnEnable
 * and OnDisable connect the collapse event and the optional gone event. Cleanup runs on the gone
 * event, or 30 seconds after the collapse when no gone event is assigned. Cleanup lets each system
 * destroy itself when it stops, then removes this component.
 */
using System;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GameElements
{
    public class CaveDebrisParticles : MonoBehaviour
    {
        [SerializeField]
        private GameEvent _onCaveCollapse;
        
        [SerializeField]
        private GameEvent _onCaveIsGone;

        [SerializeField]
        private ParticleSystem _debrisParticlePrefab;

        [SerializeField]
        private MeshRenderer[] _meshRenderers;

        /// <summary>
        /// Index i holds the effect created under _meshRenderers[i]; the array stays null when no
        /// renderers are assigned.
        /// </summary>
        private ParticleSystem[] _particleSystems;

        private void Awake ()
        {
            SetupParticles();
        }

        #region Subscriptions
        
        private void OnEnable ()
        {
            _onCaveCollapse.AddAction(this, OnCaveCollapse);

            if (_onCaveIsGone != null)
            {
                _onCaveIsGone.AddAction (this, OnCaveIsGone);
            }
        }

        private void OnDisable ()
        {
            _onCaveCollapse.RemoveAction(this, OnCaveCollapse);

            if (_onCaveIsGone != null)
            {
                _onCaveIsGone.RemoveAction (this, OnCaveIsGone);
            }
        }

        #endregion

        #region Subscription Methods
        
        private void OnCaveCollapse(UnityEngine.Object sender)
        {
            PlayParticles();
            if (_onCaveIsGone == null)
            {
                // With no gone event, nothing else triggers cleanup, so a timed call by method
                // name is used instead; renaming CleanUpParticles breaks it.
                Invoke ("CleanUpParticles", 30f);
            }
        }

        private void OnCaveIsGone(UnityEngine.Object sender)
        {
            CleanUpParticles();
        }
        
        #endregion

        private void CleanUpParticles()
        {
            foreach (var p in _particleSystems)
            {
                var psMain = p.main;
                // Stop lets particles already emitted finish their lifetime, and the Destroy stop
                // action then removes each system's GameObject.
                psMain.stopAction = ParticleSystemStopAction.Destroy;
                p.Stop();

            }

            // Only this component is destroyed; its GameObject and the renderers remain.
            Destroy (this);
        }

        private void SetupParticles ()
        {
            if (_meshRenderers != null && _meshRenderers.Length > 0)
            {
                _particleSystems = new ParticleSystem[_meshRenderers.Length];

                for (var i = 0; i < _meshRenderers.Length; ++i)
                {
                    var mr = _meshRenderers[i];
                    // Parenting to the renderer and zeroing the local position and rotation puts
                    // the effect on the renderer's pivot, aligned with it.
                    var ps = Instantiate (_debrisParticlePrefab, mr.transform);
                    _particleSystems[i] = ps;
                    ps.transform.localPosition = ps.transform.localEulerAngles = Vector3.zero;

                    var subParticles = ps.transform.GetComponentsInChildren<ParticleSystem>();
                    for (var j = 0; j < subParticles.Length; ++j)
                    {
                        // Only sub-systems whose shape emits from a mesh renderer are retargeted,
                        // so they emit from this renderer's surface.
                        if (subParticles[j].shape.shapeType == ParticleSystemShapeType.MeshRenderer)
                        {
                            var shapeModule = subParticles[j].shape;
                            shapeModule.meshRenderer = mr;
                        }
                    }
                }
            }
            else
            {
                Debug.Log ("zomg assign meshes pls");
            }
        }

        public void PlayParticles ()
        {
            if (_particleSystems != null && _particleSystems.Length > 0)
            {
                for (var i = 0; i < _particleSystems.Length; ++i)
                {
                    // Systems already playing are skipped, so a repeated collapse event does not
                    // restart them.
                    if (!_particleSystems[i].isPlaying)
                    {
                        _particleSystems[i].Play();        
                    }
                }
            }
        }

        private void OnDrawGizmosSelected ()
        {
            if (_meshRenderers != null && _meshRenderers.Length > 0)
            {
                for (var i = 0; i < _meshRenderers.Length; ++i)
                {
                    
                    if (_meshRenderers[i] != null)
                    {
                        Gizmos.color = Color.yellow;
                        Gizmos.DrawWireSphere (_meshRenderers[i].transform.position, 1f);
                    }
                }
            }
        }
        
    }
}

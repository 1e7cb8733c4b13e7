using System.Collections.Generic;
using DG.Tweening;
using Evritro.AR;
using Evritro.Environment;
using UnityEngine;

public class WormholeLasers : MonoBehaviour
{
    [SerializeField] private AnimationCurve BeatPulse;
    [SerializeField] private float PulseLength = 1.0f;
    [SerializeField] private int MaxPulses = 6;
    
    List<GameObject> _laserGroups = new List<GameObject>();
    private Material _laserMaterial;
    private Camera _camera;
    private bool _active = false;
    private int _activeGroup = -1;
    private int _pulses = 0;

    /// <summary>
    /// Starts at MaxValue so the curve reads its far end before any pulse.
    /// </summary>
    private float _timeSinceLastPulse = float.MaxValue;
    
    
    // Start is called before the first frame update
    void Start()
    {
        for (int i= 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i).gameObject;
            child.SetActive(false);
            _laserGroups.Add(child);
        }

        // All groups are assumed to share the first group's material, so setting the pulse value
        // on it drives every laser; needs at least one child with a child renderer.
        _laserMaterial = _laserGroups[0].transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial;
        if (!_laserMaterial)
        {
            Debug.LogError("Failed to get wormhole laser material from laser groups!");
        }
    }

    
    // Update is called once per frame
    public void Update()
    {
        if (!_active)
            return;
        
        // Time is in pulse lengths, so the curve's 0 to 1 range spans one PulseLength.
        _timeSinceLastPulse += Time.deltaTime / PulseLength;
        _laserMaterial.SetFloat("_AudioPulse", BeatPulse.Evaluate(_timeSinceLastPulse));
    }
    
    
    /* ARManager and UniverseEnvironment is passed to be able to move laser and streatch object when it is tracking and moving.*/
    public void StartSequence(ARManager arManager, Universe1Environment envRoot)
    {
        transform.SetParent(envRoot.transform);
        _camera = arManager.GetActiveCamera();
        _pulses = 0;
        _active = true;
    }
    
    public void StopSequence()
    {
        DeactivateAllGroups();
        _active = false;
    }

    
    public void AudioPulse()
    {
        if (_active)
        {
            ActivateNewGroup();
            _timeSinceLastPulse = 0;
        }
    }
    
    /* Local implementation  inside script...*/
    private void ActivateNewGroup()
    {
        DeactivateAllGroups();

        // Subtracting 0.001 keeps the floored result below Count, giving an index from 0 to
        // Count-1.
        _activeGroup = Mathf.FloorToInt(Random.Range(0, _laserGroups.Count - 0.001f));
        
        
        _laserGroups[_activeGroup].SetActive(true);
        
        /* Kill tweens to reset on spawn */
        _laserGroups[_activeGroup].transform.DOKill();

        /* Set group root to camera and go forward to 'Z' position, from Beginning to End!... */
        _laserGroups[_activeGroup].transform.position = _camera.transform.position;
        // Setting local position after world position overrides it, so the group starts 7.5 units
        // back in the parent's space and tweens to -2.5 over one pulse.
        _laserGroups[_activeGroup].transform.localPosition = new Vector3(0f, 0f, -7.5f);
        _laserGroups[_activeGroup].transform.localScale = new Vector3(1f, 1f, 1f);
        _laserGroups[_activeGroup].transform.localRotation = Quaternion.identity;
        _laserGroups[_activeGroup].transform.DOLocalMoveZ(-2.5f, PulseLength).SetEase(Ease.Linear);

        /* Kind of naive variant to control counting max spawns... */
        if (_pulses++ >= MaxPulses)
        {
            StopSequence();
        }
    }

    /* Could be olso done with Invokes */
    private void DeactivateAllGroups()
    {
        for (int i = 0; i < _laserGroups.Count; i++)
        {
            _laserGroups[i].SetActive(false);
        }
    }
}

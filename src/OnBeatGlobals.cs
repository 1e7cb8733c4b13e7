/*
 * Pulses a global shader float on each beat notification. With ping-pong the value rises from 0 to
 * 1 and back over twice _beatDuration; otherwise it drops from 1 to 0 over _beatDuration. The
 * value is reset to 0 on enable and on destroy.
 */
using DG.Tweening;
using Evritro.Audio;
using Temple.GameEvents;
using UnityEngine;

public class OnBeatGlobals : MonoBehaviour
{
    [SerializeField]
    private bool _pingPong;
    
    [SerializeField]
    private float _beatDuration = 0.2f;
    
    private readonly int _BeatMultiplierGlobal = Shader.PropertyToID ("_BeatMultiplierGlobal");
    
    void OnEnable () {
        Shader.SetGlobalFloat (_BeatMultiplierGlobal, 0f);
        BeatNotification.AddListener (OnBeat);
    }
    
    void OnDisable () {
        BeatNotification.RemoveListener (OnBeat);
    }
    
    private void OnDestroy () {
        Shader.SetGlobalFloat (_BeatMultiplierGlobal, 0f);
    }

    private void OnBeat (BeatType beat) {
        // A beat that arrives mid-pulse kills the running tween, so the pulse restarts from its
        // start value.
        DOTween.Kill (this);
        if (_pingPong)
        {
            DOVirtual.Float (0f, 1f, _beatDuration, x => Shader.SetGlobalFloat (_BeatMultiplierGlobal, x))
                     .SetLoops (2, LoopType.Yoyo)
                     .SetId (this);
        }
        else
        {
            DOVirtual.Float (1f, 0f, _beatDuration, x => Shader.SetGlobalFloat (_BeatMultiplierGlobal, x))
                     .SetId (this);
        }
    }
}

/*
 * Describes one glyph as a project asset: it counts unlocks, raises game events for gaze start and
 * unlock, and relays unlocks that arrive from other clients. A local unlock goes to the network
 * local player when syncing is on and multiplayer is active. Otherwise it counts and raises the
 * unlock and gaze-complete events at once. A remote unlock raises the same events and then invokes
 * OnRemoteUnlock for scene listeners.
 */
using System;
using static Evritro.CMS.AssetBundleLyrics;
using Evritro.GameEvents;
using Evritro.Networking;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GameElements.Glyphs
{
    [CreateAssetMenu(menuName = "Evritro AR/GlyphSetup")] //Add to project asset menu
    public class GlyphSetup : ScriptableObject
    {
        [Header("AssetBundle Setup")]
        [SerializeField] private LyricsId _lyricsId;
        
        [Header("Raise Events")]
        [SerializeField] private GameEventGlyphSetup _raiseUnlocked;
        [SerializeField] private GameEvent _raiseGazeStart;
        [SerializeField] private GameEvent _raiseGazeComplete;

        [Space]
        [SerializeField] private bool _isHuman = true;
        [SerializeField] private bool _syncOverNetwork = true;
        
        public LyricsId AssetBundleLyricsId
        {
            get { return _lyricsId; }
        }
        
        /// <summary>
        /// True when the glyph is a human, false if the glyph is an animal
        /// </summary>
        public bool IsHuman
        {
            get { return _isHuman; }
        }
        
        public Transform GlyphNode { get; set; }

        public AudioSource AudioSource1 { get; set; }
        public AudioSource AudioSource2 { get; set; }

        /// <summary>
        /// Resets runtime-only state, so the count, node and listener start empty each time the
        /// asset is enabled.
        /// </summary>
        private void OnEnable()
        {
            UnlockedCount = 0;
            GlyphNode = null;
            OnRemoteUnlock = null;
        }

        private void OnDisable()
        {
            GlyphNode = null;
            OnRemoteUnlock = null;
        }

        public void GazeStart()
        {
            _raiseGazeStart.Raise(this);
        }

        public void UnlockGlyph()
        {
            // With syncing on during multiplayer, the unlock is handed to the local network
            // player, and nothing is counted or raised here.
            if (_syncOverNetwork && EvritroNetworkManager.MultiPlayerActive)
            {
                EvritroNetworkManager.Instance.LocalPlayer.PlayerUnlockedGlyph(this);
                return;
            }

            UnlockedCount++;
            // The glyph asset is passed both as the sender and as the event payload.
            _raiseUnlocked.Raise(this, this);
            _raiseGazeComplete.Raise(this);
        }

        /// <summary>
        /// Locally raise events after another client has unlocked this glyph over the network
        /// </summary>
        public void OnRemoteUnlockGlyph()
        {
            UnlockedCount++;
            _raiseUnlocked.Raise(this, this);
            _raiseGazeComplete.Raise(this);
            
            // Listeners run after the count and events are updated, so they see IsUnlocked already
            // true.
            OnRemoteUnlock?.Invoke();
        }

        public int UnlockedCount { get; private set; }
        public bool IsUnlocked { get { return UnlockedCount > 0; } }
        /// <summary>
        /// True only at exactly one unlock: after a second unlock the count is 2 and this is false,
        /// while IsUnlocked stays true.
        /// </summary>
        public bool IsFirstUnlock { get { return UnlockedCount == 1; } }
        
        /// <summary>
        /// Cleared in OnEnable and OnDisable, so subscribers such as GlyphStateSwitcher add and
        /// remove themselves with += and -=.
        /// </summary>
        public Action OnRemoteUnlock { get; set; }
    }
}

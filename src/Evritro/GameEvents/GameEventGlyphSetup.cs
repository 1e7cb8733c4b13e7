/*
 * Asset-creatable game event that carries a GlyphSetup payload.
 */
using Evritro.GameElements.Glyphs;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GameEvents
{
  [CreateAssetMenu(menuName = "Events/GameEvent - GlyphSetup")]
  public class GameEventGlyphSetup : GameEventGeneric<GlyphSetup>
  {
  }
}

/*
 * A Graphic whose material and vertex dirty-marking calls are ignored.
 */
using UnityEngine.UI;

namespace Temple.UI
{
    public class RaycastCatcher : Graphic
    {
        public override void SetMaterialDirty()
        {
        }

        public override void SetVerticesDirty()
        {
        }
    }
}

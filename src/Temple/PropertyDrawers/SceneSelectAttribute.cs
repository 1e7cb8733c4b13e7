using UnityEngine;

namespace Temple.PropertyDrawers
{
    /// <summary>
    /// Marks a string field that holds a scene name; the editor shows a scene picker.
    /// </summary>
    public class SceneSelectAttribute : PropertyAttribute
    {
    }
}

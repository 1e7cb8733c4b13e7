// Stand-in for Post-Processing's GraphicsUtils (UnityEngine.PostProcessing): destroys as play mode does.
namespace UnityEngine.PostProcessing
{
    public static class GraphicsUtils
    {
        public static void Destroy(Object obj) => Object.Destroy(obj);
    }
}

/*
 * Compiles the current platform's shader variant collection on demand, logging its shader count
 * and the real time the warm-up took.
 */
using UnityEngine;

namespace Evritro.Device
{
    public class ShaderWarmup : MonoBehaviour
    {
        [SerializeField] private ShaderVariantCollection _iosCollection;
        [SerializeField] private ShaderVariantCollection _androidCollection;
        [SerializeField] private bool _enabled = true;

        public void Warmup()
        {
            var collection = GetCollection();
            if (!collection || !_enabled)
                return;
                
            // A collection that is already warmed up is skipped, so repeated calls cost nothing
            // and log nothing.
            if (collection.isWarmedUp)
                return;
                
            var start = Time.realtimeSinceStartup;
            
            Debug.Log($"[{nameof(ShaderWarmup)}] Warming up {collection.shaderCount} shaders in {collection.name}");
            collection.WarmUp();
            
            var diff = Time.realtimeSinceStartup - start;
            Debug.Log($"[{nameof(ShaderWarmup)}] Warming up took {diff} seconds");
        }
        
        private ShaderVariantCollection GetCollection()
        {
            // Any platform other than iPhone, including the editor, gets the Android collection.
            return Application.platform == RuntimePlatform.IPhonePlayer ? _iosCollection : _androidCollection;
        }
    }
}

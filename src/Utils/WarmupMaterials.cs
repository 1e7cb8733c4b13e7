/*
 * Renders each listed material at startup by spawning a tiny quad for it, then destroys all the
 * quads one frame later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    public class WarmupMaterials : MonoBehaviour
    {
        [SerializeField] private Material[] _materials;
        private void Start()
        {
            Warmup();
        }
        public void Warmup()
        {
            List<GameObject> instanceList = new List<GameObject>();
            foreach (var material in _materials)
            {
                instanceList.Add(CreateInstance(material));
            }
            // Each call starts its own coroutine, which destroys only its own list.
            StartCoroutine(DeleteInstancesRoutine(instanceList));
        }
        private IEnumerator DeleteInstancesRoutine(List<GameObject> instances)
        {
            // The quads stay for this frame's rendering and are removed after the next Update.
            yield return null;
            foreach (var instance in instances)
            {
                Destroy(instance);
            }
        }
        private GameObject CreateInstance(Material material)
        {
            var marker = GameObject.CreatePrimitive(PrimitiveType.Quad);
            // Setting material, rather than sharedMaterial, gives the quad its own copy of the
            // material.
            marker.GetComponent<MeshRenderer>().material = material;
            marker.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            return marker;
        }
    }
}

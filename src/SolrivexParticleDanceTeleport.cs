/*
 * Declares a serialized TeleportLocations transform, an index and a transform list. Start and
 * TeleportToNewLocation have empty bodies, so calling them changes nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class SolrivexParticleDanceTeleport : MonoBehaviour
{
    [SerializeField] Transform TeleportLocations;

    private int locationIndex;

    List<Transform> _teleportLocations = new List<Transform>();

    void Start()
    {
    }

    public void TeleportToNewLocation(Transform cameraTransform)
    {
    }

}

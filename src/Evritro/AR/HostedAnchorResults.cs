/*
 * Carries a cloud anchor operation's outcome (service response, anchor id and anchor object) to
 * callbacks.
 */
using GoogleARCore.CrossPlatform;
using UnityEngine;

namespace Evritro.AR
{
    public class HostedAnchorResults
    {
        public CloudServiceResponse Response { get; set; }
        public string AnchorID { get; set; }
        public GameObject HostedAnchor { get; set; }
    }
}

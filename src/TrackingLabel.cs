/*
 * Each frame, writes the ARCore session status as text into the TextMeshPro label found on the
 * same object.
 */
using GoogleARCore;
using TMPro;
using UnityEngine;

public class TrackingLabel : MonoBehaviour
{
    private TextMeshProUGUI _label;

    private void Start()
    {
        _label = GetComponent<TextMeshProUGUI>();
    }

    private void Update()
    {
        _label.text = Session.Status.ToString();
    }
}

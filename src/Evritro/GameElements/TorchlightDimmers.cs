/*
 * Holds active dimmers, reached through the static Instance. Dimmers add and remove themselves,
 * and each change rebuilds a transform array. GetDimmerAmount then loops over that array and
 * counts the dimmers whose direction from the given transform falls inside a cone.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evritro.GameElements
{
  public class TorchlightDimmers : MonoBehaviour
  {
    public static TorchlightDimmers Instance;
    private List<TorchlightDimmer> _dimmerList;
    private Transform[] _dimmerTransforms;

    private void Awake()
    {
      // Only the duplicate component is destroyed, not its GameObject; the first instance keeps
      // the slot.
      if (TorchlightDimmers.Instance != null && TorchlightDimmers.Instance != this)
        Object.Destroy(this);
      else
        TorchlightDimmers.Instance = this;
    }

    public void AddDimmer(TorchlightDimmer dimmer)
    {
      if (this._dimmerList == null)
        this._dimmerList = new List<TorchlightDimmer>();
      // Duplicate registrations are ignored, so a dimmer counts once.
      if (this._dimmerList.Contains(dimmer))
        return;
      this._dimmerList.Add(dimmer);
      this.UpdateArray();
    }

    public void RemoveDimmer(TorchlightDimmer dimmer)
    {
      if (this._dimmerList == null || !this._dimmerList.Contains(dimmer))
        return;
      this._dimmerList.Remove(dimmer);
      this.UpdateArray();
    }

    private void UpdateArray()
    {
      this._dimmerTransforms = new Transform[this._dimmerList.Count];
      if (this._dimmerList.Count <= 0)
        return;
      for (int index = 0; index < this._dimmerList.Count; ++index)
        this._dimmerTransforms[index] = this._dimmerList[index].transform;
    }

    public int GetDimmerAmount(Transform cameraTransform, float minimumDotProduct)
    {
      // Null until the first add, so the query returns 0 before any dimmer registers.
      if (this._dimmerTransforms == null || this._dimmerTransforms.Length == 0)
        return 0;
      int dimmerAmount = 0;
      for (int index = 0; index < this._dimmerTransforms.Length; ++index)
      {
        if (this.IsInCameraView(cameraTransform, this._dimmerTransforms[index].position, minimumDotProduct))
          ++dimmerAmount;
      }
      return dimmerAmount;
    }

    public bool IsInCameraView(Transform camera, Vector3 position, float minimumDotProduct)
    {
      // Only direction matters, not distance: with 0.95, a dimmer 10 degrees off-axis (dot ≈
      // 0.985) counts, one 20 degrees off (≈ 0.94) does not.
      return Vector3.Dot((position - camera.position).normalized, camera.forward) > minimumDotProduct;
    }
  }
}

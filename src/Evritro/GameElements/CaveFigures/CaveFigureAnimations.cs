/*
 * Picks an animation on Start by writing the serialized dance choice into the animator's fRandom
 * parameter, firing the Credits trigger first for every choice except Jump_animals.
 */
using UnityEngine;

namespace Evritro.GameElements.CaveFigures {
  public class CaveFigureAnimations : MonoBehaviour {

    [SerializeField] DanceType _danceType;
    [SerializeField] Animator _anim = null; //animator

    /// <summary>
    /// Member order matters: each value's position is sent as fRandom, so DanceOff_A_Male gives 4
    /// and Jump_animals gives 8, and reordering changes which animation plays.
    /// </summary>
    public enum DanceType {
      DanceOff_A_Female,
      DanceOff_B_Female,
      DanceOff_C_Female,
      DanceOff_D_Female,
      DanceOff_A_Male,
      DanceOff_B_Male,
      DanceOff_C_Male,
      DanceOff_D_Male,
      Jump_animals
    };

    // Start is called before the first frame update
    void Start() {
      TriggerAnimations();
    }

    public void TriggerAnimations() {
      if(_danceType == DanceType.Jump_animals) {
        _anim.SetFloat("fRandom", (int)_danceType);
        return;
      }
      
      _anim.SetTrigger("Credits"); //triggers animation
      _anim.SetFloat("fRandom", (int)_danceType); //plays animation 
    }
  }
}

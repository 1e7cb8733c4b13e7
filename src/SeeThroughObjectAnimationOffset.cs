/*
 * Starts the named Animator clip on the base layer at a normalized start point, so that copies
 * play out of step.
 */
using UnityEngine;

public class SeeThroughObjectAnimationOffset : MonoBehaviour {

	[SerializeField]
	private float TimeOffset;
	[SerializeField]
	private string ClipName;

	private Animator animator;

	// Use this for initialization
	void Start () {
		animator = GetComponent<Animator> ();
		animator.Play (ClipName, 0, TimeOffset);
	}

}

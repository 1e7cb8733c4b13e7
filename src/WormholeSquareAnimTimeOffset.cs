/*
 * Moves the legacy SquareAnim clip forward by a set number of seconds at start, so squares animate
 * out of step.
 */
using UnityEngine;

public class WormholeSquareAnimTimeOffset : MonoBehaviour {

	[SerializeField]
	private float AnimStartOffset;

	private Animation animation;

	// Use this for initialization
	void Start () {
		animation = GetComponent<Animation> ();
		animation ["SquareAnim"].time += AnimStartOffset;
	}
}

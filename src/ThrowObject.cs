using UnityEngine;

public class ThrowObject : MonoBehaviour
{
	/// <summary>
	/// Needs a Rigidbody on its root; GetComponent otherwise returns null.
	/// </summary>
	public GameObject objectToThrow;
	public Vector3 force;
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
	    // Touches count as left clicks by default on mobile, so each tap throws one object.
	    if (!Input.GetMouseButtonDown(0)) return;
        
        //calculating direction related to your current location
	    Vector3 direction = transform.TransformDirection(new Vector3(0, 0, 2));

        //position is calculated by adding the direction
        GameObject temp = Instantiate(objectToThrow, transform.position + direction, Quaternion.identity);

        //You have to add some force to really trigger the deal
        //the force is also taken regarding current orientation and based on the "force" variable
	    temp.GetComponent<Rigidbody>().AddForce(transform.TransformDirection(force));
        temp.layer = gameObject.layer;
    }
}

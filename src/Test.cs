using UnityEngine;


public class Test : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// Logs a fixed message and does nothing else.
    /// </summary>
    public void SayHi()
    {
        Debug.Log("hello");
    }
}

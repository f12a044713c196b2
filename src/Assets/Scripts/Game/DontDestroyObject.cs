using UnityEngine;

public class DontDestroyObject : MonoBehaviour
{
    // Use this for initialization
    void Awake()
    {
        // Survives scene loads, so this object persists until it is explicitly destroyed.
        DontDestroyOnLoad(gameObject);
    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}
}

using UnityEngine;
using SELROZA.AppStore;

/// <title>ExosetBehaviour</title>
/// <description>Placeholder behaviour with no logic of its own.</description>
public class ExosetBehaviour : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
        
    }
	
	// Update is called once per frame
	void Update ()
    {
        
    }
}

/*
 * Component whose constructor, Start and Update are empty, so it does nothing.
 */
using UnityEngine;

public class StateShootFromCover : MonoBehaviour {

    public StateShootFromCover() : base()
    {
        
    }

	void Start () {
	}
	
	void Update () {
	
	}
}

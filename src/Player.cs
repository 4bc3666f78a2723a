using UnityEngine;

public class Player : MonoBehaviour {
	public Transform boomObj;
	
	/// <summary>
	/// Boomerang clears this on a throw and sets it back in ResetStage.
	/// </summary>
	public bool hasBoom = true;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (!hasBoom) {
			return;
		}
	}
}

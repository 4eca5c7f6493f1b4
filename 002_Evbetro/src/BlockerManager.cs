using UnityEngine;

/// <summary>
/// Manages the blocker text during device synching
/// </summary>
public class BlockerManager : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

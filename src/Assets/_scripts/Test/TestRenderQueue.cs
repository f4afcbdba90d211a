using UnityEngine;

public class TestRenderQueue : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Logs True when this object has no Renderer.
		Renderer renderer = GetComponent<Renderer>();
		Debug.Log(renderer == null);
		
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

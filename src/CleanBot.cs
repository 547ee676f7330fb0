using UnityEngine;

/// <summary>
/// Loops the cleaning animation forever; nothing happens per frame.
/// </summary>
public class CleanBot : PidBehaviour {

	// Use this for initialization
	public override void Start () 
	{
		animation.Play("clean_loop");
		animation["clean_loop"].wrapMode = WrapMode.Loop;
	}
	
	// Update is called once per frame
	public override void Update () {
	
	}
}

/*
 * A MonoBehaviour whose Initialize starts FindOut as a Unity coroutine and passes it both
 * callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrialFindOuter : MonoBehaviour 
	{
	public delegate void Callback(bool b);

	public void Initialize(Callback ca, UserManager.Callback cb)
		{
		StartCoroutine(FindOut(ca, cb));
		}

	public IEnumerator FindOut(Callback ca, UserManager.Callback cb)
		{
		yield return null;
		}
	}

/*
 * On an activate event, a coroutine additively loads the named level, waits five more seconds
 * after it finishes, then activates every LevelPartScript it can find.
 */
using System.Collections;
using UnityEngine;

public class LoadLevelTriggerScript : MonoBehaviour
{
	public void OnActivateEvent(EventAction ea)
	{
		Debug.Log("LoadLevel Script Activated!");
		StartCoroutine("LoadLevel");
	}

	public IEnumerator LoadLevel()
	{
		Debug.Log("Start Loading...");
		AsyncOperation async = Application.LoadLevelAdditiveAsync("Level_0_2_Cave");
		yield return async;
		Debug.Log("Loading complete...");
		yield return new WaitForSeconds(5f);
		Debug.Log("Loading complete...5 sec");
		LevelPartScript[] gos = (LevelPartScript[])Object.FindObjectsOfType(typeof(LevelPartScript));
		LevelPartScript[] array = gos;
		foreach (LevelPartScript levelPartScript in array)
		{
			levelPartScript.Activate(_active: true);
		}
	}
}

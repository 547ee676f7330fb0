/*
 * Plays a staged exchange between two animated characters. On the first Update it activates the
 * dialog scene and locks all players. Each Activate step cross-fades both animators to a numbered
 * shot, plays a matching sound, and after the first animator's shot length switches both to a
 * looping clip. Final plays its last clip once with sound, and 8.5 seconds later turns off music
 * and ambience and transitions stage through the DoorVolume named DoorEnd.
 */
using UnityEngine;
using System.Collections;

public class CutsceneKenGuard : PidBehaviour, IInstanceReferencee {
    public DialogController _dialog;
    bool _activated;
    public Animation _kenAnimation;
    public Animation _guardAnimation;
    
    public AudioClip[] _sounds;
	public override void Update () {

	    // _activated makes the setup below run once, on the first unpaused-or-paused frame this
	    // behaviour updates.
	    if(_activated){ return; }
	    _dialog.ActivateScene();
        foreach(PlayerBase p in MM.Get._playerManager.GetPlayers())
        {
            p.GetInput().SetAllInputDisabled(true);
            // The extra true argument is passed to ControlStart for every player here, unlike the
            // single-argument calls elsewhere.
            p.ControlStart(null, true);
        }
        _activated = true;
        
	}
    public void ActivateFirst()
    {
        _kenAnimation["01_loop_01"].wrapMode = WrapMode.Loop;
        _guardAnimation["01_loop_01"].wrapMode = WrapMode.Loop;
        _kenAnimation.Play("01_loop_01");
        _guardAnimation.Play("01_loop_01");
    }
    public void ActivateSecond()
    {
        StartCoroutine(PlayAndRedirect("02_shot_01", "03_loop_02", true));
    }
    public void ActivateThird()
    {
        StartCoroutine(PlayAndRedirect("04_shot_02", "05_loop_03", true));
    }
    public void ActivateFourth()
    {
        StartCoroutine(PlayAndRedirect("06_shot_03", "07_loop_04", true));
    }
    public void Final()
    {
        StartCoroutine(PlayAndRedirect("08_shot_04", "09_final", false));
        StartCoroutine(LoadNextDelay());
    }
    private IEnumerator LoadNextDelay()
    {
        yield return new WaitForSeconds(8.5f);
        MM.Get._audioManager.TurnOffCategory(AudioType.Category.Ambience);
        MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music);
        DoorVolume dVolume = GameObject.Find("DoorEnd").GetComponent<DoorVolume>();
        MM.Get._gameManager.TransitionStage(dVolume._loadLevelName, dVolume._loadLevelEntryPointName);
    }
    private IEnumerator PlayAndRedirect(string firstShot, string loop, bool secondLoop)
    {
        // Both animators switch after the first animator's clip length, so the second animator's
        // shot should be no longer.
        float waitFor = _kenAnimation[firstShot].length;
        _kenAnimation.CrossFade(firstShot);
        _guardAnimation.CrossFade(firstShot);
        PlayAudio(firstShot);
        yield return new WaitForSeconds(waitFor);
        
        if (secondLoop)
        {
            _kenAnimation[loop].wrapMode = WrapMode.Loop;
            _guardAnimation[loop].wrapMode = WrapMode.Loop;
        }else{
            PlayAudio(loop);
        }
        _kenAnimation.Play(loop);
        _guardAnimation.Play(loop);
    }

    private void PlayAudio(string clipName)
    {
        AudioClip clip = GetSoundClip(clipName);
        if(clip)
            MM.Get._audioManager.PlaySound(clip, false, _kenAnimation.transform);    
    }

    /// <summary>
    /// Case-insensitive substring match; the first clip in array order whose name contains the shot
    /// name wins. It returns null when _sounds is null or nothing matches, and PlayAudio then plays
    /// nothing.
    /// </summary>
    private AudioClip GetSoundClip(string name)
    {
        if(_sounds != null)
        {
            foreach(AudioClip ac in _sounds)
            {
                if(ac.name.ToUpper().Contains(name.ToUpper()))
                {
                    return ac;
                }
            }
        }
        return null;
    }
    
        #region IInstanceReferencee implementation
    
    /// <summary>
    /// Only _dialog is resolved; both Animation references keep their assigned values.
    /// </summary>
    public void ResolveReferences()
    {
        _dialog = ActivationControl.ResolveReference (_dialog);
    }
    
        #endregion
}

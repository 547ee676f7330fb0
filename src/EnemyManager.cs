using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level's registry of live enemies and the music box's hold on them: while a thrown music box
/// plays, enemies stop hunting, and their timers, speeds and sounds slow down by GetMusicMod while
/// the level's music drops in pitch by GetSoundMod.
/// </summary>
public class EnemyManager : TempManager
{
	/// <summary>
	/// Enemy speed multiplier while a music box plays.
	/// </summary>
	private const float MusicBoxMusicMod = 0.5f;
	/// <summary>
	/// Music pitch multiplier while a music box plays.
	/// </summary>
	private const float MusicBoxSoundMod = 0.8f;
	/// <summary>
	/// How fast both multipliers move to their target, per second (1 to 0.5 takes half a second).
	/// </summary>
	private const float ModChangeSpeed = 1.0f;

	private List<EnemyBase> _enemies = new List<EnemyBase>();
	private int _musicBoxes = 0;
	private float _musicMod = 1.0f;
	private float _soundMod = 1.0f;

	public bool ActiveMusicBox
	{
		get { return _musicBoxes > 0; }
	}

	public float GetMusicMod
	{
		get { return _musicMod; }
	}

	public float GetSoundMod
	{
		get { return _soundMod; }
	}

	public override void Initialize(String levelName)
	{
		_enemies.Clear();
		ResetMusicBoxes();
	}

	public override void OnDestroy()
	{
		_enemies.Clear();
	}

	public override void InternalUpdate(float time, float deltaTime)
	{
		bool active = ActiveMusicBox;
		_musicMod = Mathf.MoveTowards(_musicMod, active ? MusicBoxMusicMod : 1.0f, deltaTime * ModChangeSpeed);
		_soundMod = Mathf.MoveTowards(_soundMod, active ? MusicBoxSoundMod : 1.0f, deltaTime * ModChangeSpeed);
	}

	public void AddEnemy(EnemyBase e)
	{
		if (!_enemies.Contains(e))
		{
			_enemies.Add(e);
		}
	}

	public void RemoveEnemy(EnemyBase e)
	{
		_enemies.Remove(e);
	}

	public List<EnemyBase> GetEnemies()
	{
		return _enemies;
	}

	public void RegisterMusicBox(MusicBox mb)
	{
		_musicBoxes++;
	}

	public void DeregisterMusicBox()
	{
		// A reset may have come between a box's register and its deregister.
		if (_musicBoxes > 0)
		{
			_musicBoxes--;
		}
	}

	/// <summary>
	/// Ends the effect of every music box at once.
	/// </summary>
	public void ResetMusicBoxes()
	{
		_musicBoxes = 0;
		_musicMod = 1.0f;
		_soundMod = 1.0f;
	}
}

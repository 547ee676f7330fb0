using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One of the Gourmand boss's dispensers: it drops its food crate, or its enemy, and folds away
/// the crates it dropped when the boss is done with them.
/// </summary>
public class GourmandDispenser : MonoBehaviour
{
	[HideInInspector]
	public Gourmand _gourmand;
	public GameObject _crate;
	public GameObject _enemy;
	public AudioClip _audioSpawn;

	private Transform _spawnPoint;
	/// <summary>
	/// Crates dropped and still out, and crates folding away to be removed.
	/// </summary>
	private List<FoldBehavior> _folds = new List<FoldBehavior>();
	private List<FoldBehavior> _folding = new List<FoldBehavior>();

	void Start()
	{
		_spawnPoint = transform.FindChild("_SpawnPoint");
	}

	/// <summary>
	/// Drops an enemy, or else a crate that unfolds from nothing, in the plane of play below the
	/// spawn point.
	/// </summary>
	public void Spawn(bool enemy)
	{
		Vector3 pos = transform.position;

		if (_spawnPoint != null)
		{
			pos = _spawnPoint.position;
		}

		pos.z = 0;

		GameObject g = (GameObject)Instantiate(enemy ? _enemy : _crate, pos, Quaternion.identity);
		g.transform.parent = transform.parent;

		if (!enemy)
		{
			FoldBehavior fb = g.GetComponent<FoldBehavior>();
			fb.ForceFoldOut();
			fb.SetT(0f);
			_folds.Add(fb);
		}

		if (_audioSpawn)
		{
			MM.Get._audioManager.PlaySound(_audioSpawn, false, transform.position);
		}
	}

	/// <summary>
	/// Forgets a crate that the boss is eating, so FoldAll leaves it be.
	/// </summary>
	public void RemoveFold(FoldBehavior fb)
	{
		_folds.Remove(fb);
	}

	public void FoldAll()
	{
		foreach (FoldBehavior fb in _folds)
		{
			if (fb != null)
			{
				fb.Fold();
				_folding.Add(fb);
			}
		}
		_folds.Clear();
	}

	void Update()
	{
		// A crate that has folded away is removed; one destroyed otherwise is only forgotten.
		for (int i = _folding.Count - 1; i >= 0; i--)
		{
			if (_folding[i] == null)
			{
				_folding.RemoveAt(i);
			}
			else if (_folding[i].GetT() == 0f)
			{
				Destroy(_folding[i].gameObject);
				_folding.RemoveAt(i);
			}
		}
	}
}

/*
 * Spawns drops when its owner dies. A drop reveals a hidden quest item, instantiates the backpack
 * item pickups listed in a DropItemsObject, and scatters star collectables joined by connection
 * objects. A SaveObjectScript flag records that the drop happened. With _willNotRespawn set, Start
 * replays the drop and removes the object when the flag is already set. Without it, OnDeath drops
 * nothing once the flag is set. ResolveReferences remaps the quest item reference through
 * ActivationControl.
 */
using UnityEngine;

public class SpawnOnDestroy:MonoBehaviour , IInstanceReferencee
{
	public DropItemsObject _dropItem;
    public Transform _questItem;
    public Transform _collectable;
    public Transform _collectableConnection;
    public bool _willNotRespawn;
	public AudioClip[] _audioGrow;
    public float _minScale = 3.0f, _maxScale = 7.0f;

    void Start()
    {
        // The quest item stays hidden until a drop reveals it.
        if (_questItem)
        {
            _questItem.gameObject.SetActiveRecursively(false);
        }

        // Only objects marked as not respawning are restored from the saved flag here.
        if (!_willNotRespawn)
        {
            return;
        }

        SaveObjectScript sos = GetComponent<SaveObjectScript>();
        if (sos && MM.Get._gameState.GetFlag(sos.GetID()))
        {
            // Replays the drop at the object's current position, then removes the object.
            OnDeath(transform.position);
            Destroy(gameObject);
        }
    }

    public void OnDeath(Vector3 pos)
    {
        SaveObjectScript sos = GetComponent<SaveObjectScript>();

        if (!_willNotRespawn && sos && MM.Get._gameState.GetFlag(sos.GetID()))
        {
            return;
        }

        if (sos)
        {
            // The flag is set before spawning, so it is recorded even when _dropItem is missing.
            MM.Get._gameState.SetFlag(sos.GetID(), true);
        }

        SpawnBackpackItem(pos);
    }

    private void SpawnBackpackItem(Vector3 pos)
    {
        if (_questItem)
        {
            _questItem.gameObject.SetActiveRecursively(true);
            // The chained assignment puts both the quest item and its pickup's _pos at the death
            // position.
            _questItem.transform.position = _questItem.GetComponent<QuestItemPickup>()._pos = pos;

            FoldBehavior fb = _questItem.GetComponent<FoldBehavior>();
            if (fb)
            {
                fb.ForceFoldOut();
            }
        }

        if (null == _dropItem)
        {
            if (Application.isEditor)
            {
                Debug.LogWarning(gameObject.name + " is missing DropItem.", gameObject);
            }
            return;
        }
        
        GameObject prefab = (GameObject)Resources.Load("_Prefabs/BackpackItemPickup");

        foreach (DropItemsObject.Drop drop in _dropItem)
        {
            if (BackpackItem.Type.None != drop._type && 0 < drop._noItems)
            {
                // Items scatter up to 0.25 units in X and Y only when they share the spot with a
                // quest item or another drop entry; a lone drop lands exactly at pos.
                Vector3 offset = (_questItem || (_dropItem._drop.Length>1)) ? new Vector3(Random.Range(-0.25f, 0.25f), Random.Range(-0.25f, 0.25f)) : Vector3.zero;
                Transform t = (Transform)Instantiate(prefab.transform, pos + offset, prefab.transform.rotation);
                t.parent = MM.Get._levelManager.GetLevelRoot().transform;
                BackpackItemPickup bip = t.GetComponent<BackpackItemPickup>();

                bip._isUnique = false;
                bip._itemType = drop._type;
                bip._count = drop._noItems;
                // Spawned pickups are not unique and despawn after 30 s.
                bip.SetDespawn(30.0f);
            }
            else if (DropItemsObject.DropState.IfNoItemDropStars == _dropItem._dropState)
            {
                SpawnStars(pos, _dropItem.Stars());
            }
        }

        // StarsAndItem adds one batch after all entries.
        if (DropItemsObject.DropState.StarsAndItem == _dropItem._dropState)
        {
            SpawnStars(pos, _dropItem.Stars());
        }
    }

    private void SpawnStars(Vector3 pos, int amount)
    {
		// The spawned stars are kept in this array so the connection loop below can link them.
		Collectable[] starsSpawned = new Collectable[amount];
		
		// collectables
        for (int i = 0; i < amount; ++i)
        {
            Transform t = (Transform)Instantiate(_collectable, pos, _collectable.rotation);
            t.localScale = Vector3.one * Random.Range(0.1f, 0.3f);
            t.parent = MM.Get._levelManager.GetLevelRoot().transform;
            starsSpawned[i] = t.GetComponent<Collectable>();
            starsSpawned[i]._isUnique = false;
            // Each star launches in a random direction that is level or upward (y from 0 to 1), at
            // a speed between _minScale and _maxScale.
            starsSpawned[i].Velocity = (new Vector3(Random.Range(-1f, 1f), Random.Range(0f, 1f))).normalized * Random.Range(_minScale, _maxScale);
        }
		
		// connections
        for (int i = 0; i < amount - 1; ++i)
        {
            Transform t = (Transform)Instantiate(_collectableConnection, pos, _collectableConnection.rotation);
            t.parent = MM.Get._levelManager.GetLevelRoot().transform;
            CollectableConnection cconn = t.GetComponent<CollectableConnection>();
            // The integer Random.Range excludes its upper bound and returns min when both bounds
            // are equal. Star i therefore links to a star from i+1 to amount-2, and the
            // second-to-last star links to the last. With amount 4: star 0 links to 1 or 2, star 1
            // to 2, and star 2 to 3.
            cconn.SetCollectables(starsSpawned[i], starsSpawned[Random.Range(i+1, amount-1)]);
            // Each connection starts with 1.25 times the launch velocity of each of its ends.
            cconn.SetStartMagnitude(cconn._a.Velocity *1.25f, cconn._b.Velocity *1.25f);
        }
        
		// One grow sound, picked at random, plays per batch of stars.
		if(amount > 0 && _audioGrow.Length > 0)
		{
			MM.Get._audioManager.PlaySound(_audioGrow[Random.Range(0, _audioGrow.Length)], false, pos);
		}
    }
   
	public void ResolveReferences()
	{
		if(_questItem)
		{
			_questItem = ActivationControl.ResolveReference<Transform>(_questItem);
		}
	}
}

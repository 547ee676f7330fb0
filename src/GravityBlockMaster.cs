/*
 * Randomly hands the SpawnOnDestroy components under this object to child GravityBlocks that have
 * no spawner yet, one per block. Extra spawners or blocks are left unassigned.
 */
using UnityEngine;
using S = AnimSignature;
using System.Collections.Generic;

public class GravityBlockMaster : PidBehaviour, IInstanceReferencee {
	public void ResolveReferences () {
		SpawnOnDestroy[] spawners = transform.GetComponentsInChildren<SpawnOnDestroy>();
		
		GravityBlock[] blocks = transform.GetComponentsInChildren<GravityBlock>();
		
		List<int> indices = new List<int>();
		for(int j = 0; j < blocks.Length; j++) {
			if(!blocks[j]._itemSpawner) {
				indices.Add(j);
			}
		}
		
		if(indices.Count == 0) { return; }
		
		for(int i = 0; i < spawners.Length && indices.Count > 0; i++) {
			// A random free index is picked and then removed, so no block gets two spawners.
			// Example: with 3 free blocks and 2 spawners, 2 different blocks are chosen.
			int rand = Random.Range(0, indices.Count);
			int index = indices[rand];
			blocks[index]._itemSpawner = spawners[i];
			indices.RemoveAt(rand);
		}
	}
}

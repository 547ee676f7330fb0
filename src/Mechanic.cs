/*
 * Shuffles the mechanic actors across the available spots and wires each spot's dialog controller
 * to whichever mechanic landed there. The mechanic at index _correctMechanic gets the correct
 * script and a required skip. ResetLevel only sets a flag, which the next Update turns into a game
 * over.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class Mechanic : PidBehaviour, IInstanceReferencee
{	
	public Actor[]	_mechanics;
	public Transform[] _mechanicPositions;
	public DialogController[] _dialogControllers;
	public TextAsset _correctScript;
	public TextAsset _incorrectScript;
	bool _load;

	int _correctMechanic = 2;

	public override void Start()
	{
		List<int> _positions = new List<int>();
		for(int i=0;i<_mechanicPositions.Length;i++)
		{
			_positions.Add(i);
		}

		for(int i=0;i<_mechanics.Length;i++)
		{
			// Drawing and removing indices gives each mechanic a distinct spot; there must be at
			// least as many positions as mechanics.
			int d = UnityEngine.Random.Range(0, _positions.Count);
			int r = _positions[d];
			_positions.RemoveAt(d);

			_mechanics[i].transform.position = _mechanicPositions[r].position;
			_mechanics[i].transform.rotation = _mechanicPositions[r].rotation;
			_dialogControllers[r]._npcs[0] = _mechanics[i];
			_dialogControllers[r]._objects[1] = _mechanics[i].gameObject;
			_dialogControllers[r]._script = (i == _correctMechanic ? _correctScript : _incorrectScript);
			_dialogControllers[r]._requireSkip = (i == _correctMechanic );
			_dialogControllers[r].SetupNPCs();
		}

	}

	public void ResetLevel()
	{
		_load = true;
	}

	public override void Update()
	{
		if(_load)
		{
			MM.Get._gameManager.GameOver(0.05f);
			_load = false;
		}
	}
	
	public void ResolveReferences ()
	{
		_dialogControllers = ActivationControl.ResolveReferences(_dialogControllers);
		_mechanics = ActivationControl.ResolveReferences(_mechanics);
	}
}

/*
 * Abstract base for managers initialized with a level name.
 */
using System;
using UnityEngine;

public abstract class TempManager : BaseManager
{
	public abstract void Initialize(String levelName);
}

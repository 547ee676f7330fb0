/*
 * Declares a parameterless, void callback type used as a backpack-update event handler.
 */
using UnityEngine;

public delegate void BackpackUpdatedEventHandler();

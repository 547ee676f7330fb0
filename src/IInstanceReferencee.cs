/*
 * Contract for objects that resolve their references through one parameterless call.
 */
using UnityEngine;

public interface IInstanceReferencee
{
    void ResolveReferences();
}

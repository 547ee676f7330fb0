using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Render data used to fade out a scene manually.
/// </summary>
public interface ICustomFader
{
    void Initialize(ICollection<PidUIElement> sourceData);

    /// <summary>
    /// t is the fade progress passed on each render call.
    /// </summary>
    void Render(float t);
}

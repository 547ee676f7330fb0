using UnityEngine;


/// <summary>
/// Has no members; it only marks a GameObject as a node in the event graph.
/// </summary>
public class EventNodeScript : MonoBehaviour
{
}

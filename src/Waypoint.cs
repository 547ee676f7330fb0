/*
 * Holds links to other waypoints, split into plain and jump connections.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Waypoint : MonoBehaviour
{
	public Waypoint[] _connections;
	public Waypoint[] _jumpConnections;
}

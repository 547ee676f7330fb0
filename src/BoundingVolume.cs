/*
 * Base of bounding volumes that test overlap with each other, segments, rays and points;
 * subclasses answer Intersects(BoundingVolume) with bv.Intersects(this), so the argument's type
 * picks the test.
 */
using UnityEngine;
using System;

[System.Serializable]
public abstract class BoundingVolume  
{
	public Vector3 _position;

	//Check intersections
	public abstract bool Intersects( BoundingVolume bv );
	public abstract bool Intersects( BVAABB bv );
	public abstract bool Intersects( BVOBB bv );
	public abstract bool Intersects( BVSphere bv );
	public abstract bool Intersects( Vector3 a, Vector3 b );
	/// <summary>
	/// Treated as the segment from origin to origin + direction * length.
	/// </summary>
	public bool Intersects(Ray ray, float length)
	{
		return Intersects(ray.origin, ray.origin + ray.direction * length);
	}
	
	//Check if BV contains point
	public abstract bool Contains( Vector3 point );

	//Rendering
	public abstract void Render( Color color );
	public abstract void RenderWireframe( Color color );
}

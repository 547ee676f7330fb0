using UnityEngine;
using System;

[System.Serializable]
public class BVSphere : BoundingVolume {
	
	public float _radius;

	//Check intersection
	public override bool Intersects( BoundingVolume bv ) { return bv.Intersects( this ); }

	//Check intersection with AABB
	public override bool Intersects( BVAABB bv ) { return bv.Intersects( this ); }
	
	//Check intersection with OBB
	public override bool Intersects( BVOBB bv ) { return bv.Intersects( this ); }
	
	//Check intersection with another Sphere
	public override bool Intersects( BVSphere bv )
	{
		// A strict < means spheres that only touch do not intersect, unlike Contains, which uses
		// <=.
		float radii = this._radius + bv._radius;
		return ((this._position - bv._position).sqrMagnitude < radii * radii);
	}

	//Check intersection with line segment
	public override bool Intersects( Vector3 a, Vector3 b )
	{
		Vector3 v = b - a;
		
		// Parameter of the closest point on the segment. The epsilon avoids dividing by zero when
		// a equals b.
		float t = Vector3.Dot(this._position - a, v) / (v.sqrMagnitude + float.Epsilon);
		// Clamping keeps the closest point between a and b.
		t = Mathf.Clamp01(t);
		
		Vector3 p = a + (b - a) * t;

		float dist2 = (p - this._position).sqrMagnitude;

		return dist2 < (this._radius * this._radius);
	}

	//Check if containts point
	public override bool Contains( Vector3 point )
	{
		return ((point - this._position).sqrMagnitude <= (this._radius * this._radius));
	}

	//Render
	public override void Render( Color color )
	{
		
	}
	
	public override void RenderWireframe( Color color )
	{
		
	}

}

using UnityEngine;
using System;

[System.Serializable]
public class BVAABB : BoundingVolume
{
	public Vector3 _extents;

	//Check intersection
	public override bool Intersects( BoundingVolume bv ) { return bv.Intersects( this ); }

	//Check intersection with another AABB
	public override bool Intersects( BVAABB bv )
	{
		// Boxes overlap only if the center gap on every world axis is at most the summed
		// half-sizes; touching faces count as overlap.
		Vector3 r = bv._extents + this._extents;
		Vector3 v = bv._position - this._position;
		if(Mathf.Abs(v.x) > r.x)
			return false;
		if(Mathf.Abs(v.y) > r.y)
			return false;
		if(Mathf.Abs(v.z) > r.z)
			return false;
		return true;
	}
	
	//Check intersection with OBB
	public override bool Intersects( BVOBB bv ) { return bv.Intersects( this ); }
	
	//Check intersection with Sphere
	public override bool Intersects( BVSphere bv )
	{
		Vector3 v = bv._position - this._position;
		// Squared distance from the sphere center to the nearest box point, built one axis at a
		// time; axes where the center lies inside the slab add nothing.
		float dmin = 0.0f, e;
		
		e = Vector3.Dot( v, Vector3.right );
		if( e < -_extents.x ) { e = e + _extents.x; dmin += e * e; }
		if( e > +_extents.x ) { e = e - _extents.x; dmin += e * e; }
		
		e = Vector3.Dot( v, Vector3.up );
		if( e < -_extents.y ) { e = e + _extents.y; dmin += e * e; }
		if( e > +_extents.y ) { e = e - _extents.y; dmin += e * e; }

		e = Vector3.Dot( v, Vector3.forward );
		if( e < -_extents.z ) { e = e + _extents.z; dmin += e * e; }
		if( e > +_extents.z ) { e = e - _extents.z; dmin += e * e; }
		
		// Comparing squares avoids a square root. Example: a gap of 3 past one face with radius 2
		// gives 9 > 4, so no hit.
		return bv._radius * bv._radius >= dmin;
	}
	
	//Check intersection with line segment
	public override bool Intersects( Vector3 a, Vector3 b )
	{
		// Separating-axis test using the segment's midpoint and half-vector, so the segment acts
		// like a thin box.
		Vector3 e = (b - a) * 0.5f; //half of the line segment
		Vector3 v = (a + e) - this._position; //distance from box center to line center
		Vector3 d = e; d.x = Mathf.Abs(d.x); d.y = Mathf.Abs(d.y); d.z = Mathf.Abs(d.z); //amount of overlap
		
		//x
		if(Mathf.Abs(v.x) > this._extents.x + d.x)
			return false;
		
		//y
		if(Mathf.Abs(v.y) > this._extents.y + d.y)
			return false;
		
		//z
		if(Mathf.Abs(v.z) > this._extents.z + d.z)
			return false;
		
		//cross products of line and each axis
		if(Mathf.Abs(e.y * v.z - e.z * v.y) > (this._extents.y * d.z + this._extents.z * d.y + float.Epsilon))
			return false;
		// float.Epsilon keeps a segment parallel to an axis, where both sides are zero, from being
		// rejected.
		if(Mathf.Abs(e.z * v.x - e.x * v.z) > (this._extents.z * d.x + this._extents.x * d.z + float.Epsilon))
			return false;
		if(Mathf.Abs(e.x * v.y - e.y * v.x) > (this._extents.x * d.y + this._extents.y * d.x + float.Epsilon))
			return false;
		
		//no separating axis found
		return true;
	}

	//Check if contains point
	public override bool Contains( Vector3 point )
	{
		point = point - this._position;
		return (Mathf.Abs(point.x) <= _extents.x) && (Mathf.Abs(point.y) <= _extents.y) && (Mathf.Abs(point.z) <= _extents.z);
	}

	//Get point that is closest to plane
	public Vector3 GetClosestPointToPlane( Vector3 planePoint, Vector3 planeNormal )
	{
		Vector3 v = planePoint - this._position; //Vector from center to plane
		// Keeps only the part of the center-to-plane vector that lies along the normal, regardless
		// of the normal's sign.
		Vector3 p = this._position + Vector3.Project(v, -planeNormal); //Closest point on plane to center
		Vector3 d = p - this._position; //Distance vector from center to closest point
		
		//Check if d needs to be inverted
		if(Vector3.Dot(d, planeNormal) > 0.0f)
			d *= -1.0f;
		
		//Find the closest point on the box
		Vector3 b = this._position;
		// Picks the corner farthest along -planeNormal. A zero component leaves that coordinate at
		// the center, giving a face or edge midpoint.
		if(d.x > 0)
			b.x += _extents.x;
		if(d.x < 0)
			b.x -= _extents.x;
		if(d.y > 0)
			b.y += _extents.y;
		if(d.y < 0)
			b.y -= _extents.y;
		if(d.z > 0)
			b.z += _extents.z;
		if(d.z < 0)
			b.z -= _extents.z;
		
		//Return closest point
		return b;
	}

	//Rendering
	public override void Render( Color color )
	{
		
	}
	
	public override void RenderWireframe( Color color )
	{
		
	}

}

using UnityEngine;
using System;

[System.Serializable]
public class BVOBB : BoundingVolume 
{

	public Vector3 _extents;
	/// <summary>
	/// Rotation about the z axis only, in radians; it must stay in step with _axes.
	/// </summary>
	private float _angle;
	/// <summary>
	/// Only the two in-plane axes are stored. Depth is always world z, so _extents.z is measured
	/// along z.
	/// </summary>
	private Vector3[] _axes;

	public BVOBB() 
	{
		// The array must exist before SetAngle writes into it.
		_axes = new Vector3[2];
		SetAngle(0f);
	}

	//Check intersection
	public override bool Intersects( BoundingVolume bv ){ return bv.Intersects( this ); }

	//Check intersection with another OBB
	public override bool Intersects( BVOBB other )
	{
		//Optimization to check z separatily
		if(Mathf.Abs(this._position.z - other._position.z) > (this._extents.z + other._extents.z))
			return false;

		// The four in-plane axes are enough because every axis lies in the xy plane and the z gap
		// was already checked.
		if(IsSeparatedOnAxis(other, this._axes[0]))
			return false;
		
		if(IsSeparatedOnAxis(other, this._axes[1]))
			return false;

		if(IsSeparatedOnAxis(other, other._axes[0]))
			return false;

		if(IsSeparatedOnAxis(other, other._axes[1]))
			return false;

		return true;
	}
	
	//Check intersection with AABB
	public override bool Intersects( BVAABB other )
	{
		//Optimization to check z separatily
		if(Mathf.Abs(this._position.z - other._position.z) > (this._extents.z + other._extents.z))
			return false;

		if(IsSeparatedOnAxis(other, this._axes[0]))
			return false;
		
		if(IsSeparatedOnAxis(other, this._axes[1]))
			return false;

		// The AABB's own axes. Its z extent is left out, since the projections onto these in-plane
		// axes have no z part.
		if(IsSeparatedOnAxis(other, Vector3.right))
			return false;

		if(IsSeparatedOnAxis(other, Vector3.up))
			return false;

		return true;

	}

	//Check intersection with Sphere
	public override bool Intersects( BVSphere other)
	{
		Vector3 v = other._position - this._position;
		float dmin = 0.0f, e;

		e = Vector3.Dot( v, _axes[0] );
		if( e < -_extents.x ) { e = e + _extents.x; dmin += e * e; }
		if( e > +_extents.x ) { e = e - _extents.x; dmin += e * e; }
		
		e = Vector3.Dot( v, _axes[1] );
		if( e < -_extents.y ) { e = e + _extents.y; dmin += e * e; }
		if( e > +_extents.y ) { e = e - _extents.y; dmin += e * e; }

		// The cross product of the two in-plane axes is ±z for unit axes, so the sign does not
		// affect the squared sum.
		e = Vector3.Dot( v, Vector3.Cross(_axes[0], _axes[1]) );
		if( e < -_extents.z ) { e = e + _extents.z; dmin += e * e; }
		if( e > +_extents.z ) { e = e - _extents.z; dmin += e * e; }
		
		return other._radius * other._radius >= dmin;
	}

	//Check intersection with line segment
	public override bool Intersects( Vector3 a, Vector3 b )
	{
		// Moves the segment into box-local space so the AABB segment test can be reused unchanged.
		Quaternion invRotation = Quaternion.AngleAxis(-_angle * Mathf.Rad2Deg, Vector3.forward);
		a = invRotation * (a - _position);
		b = invRotation * (b - _position);
		
		Vector3 e = (b - a) * 0.5f; //half of the line segment
		Vector3 v = (a + e); //distance from box center to line
		Vector3 d = e; d.x = Mathf.Abs(d.x); d.y = Mathf.Abs(d.y); d.z = Mathf.Abs(d.z); //amount of overlap
		
		//x
		if(Mathf.Abs(v.x) > _extents.x + d.x)
			return false;
		
		//y
		if(Mathf.Abs(v.y) > _extents.y + d.y)
			return false;

		//z
		if(Mathf.Abs(v.z) > _extents.z + d.z)
			return false;

		//cross products of line and each axis
		if(Mathf.Abs(e.y * v.z - e.z * v.y) > (_extents.y * d.z + _extents.z * d.y + float.Epsilon))
			return false;
		// float.Epsilon stops degenerate segments from being rejected when both sides are zero.
		if(Mathf.Abs(e.z * v.x - e.x * v.z) > (_extents.z * d.x + _extents.x * d.z + float.Epsilon))
			return false;
		if(Mathf.Abs(e.x * v.y - e.y * v.x) > (_extents.x * d.y + _extents.y * d.x + float.Epsilon))
			return false;
		
		//no separating axis found
		return true;
	}

	//Check if contains point
	public override bool Contains( Vector3 point )
	{
		Vector3 offset = point - this._position;
		if(Mathf.Abs(Vector3.Dot( offset, _axes[0] )) > _extents.x)
			return false;
		if(Mathf.Abs(Vector3.Dot( offset, _axes[1] )) > _extents.y)
			return false;
		// Depth is always world z, whatever the angle.
		if(Mathf.Abs(Vector3.Dot( offset, Vector3.forward )) > _extents.z)
			return false;
		return true;
	}

	//Render
	public override void Render( Color color )
	{
		
	}
	
	public override void RenderWireframe( Color color )
	{
		
	}

	//Set Angle
	public void SetAngle( float angle ) {
		_angle = angle;
		_axes[0].x = Mathf.Cos(angle);
		_axes[0].y = Mathf.Sin(angle);
		_axes[0].z = 0f;
		// The second axis is the first turned -90°. Example: angle 0 gives (1,0,0) and (0,-1,0).
		_axes[1].x = Mathf.Cos(angle-Mathf.PI*0.5f);
		_axes[1].y = Mathf.Sin(angle-Mathf.PI*0.5f);
		_axes[1].z = 0f;
	}

	//Get angle
	public float GetAngle() { return _angle;}

	//Set axes
	public void SetAxes( Vector3 right, Vector3 up ) 
	{
		// The axes are stored as given, with no normalizing. Projected radii assume unit vectors.
		_axes[0] = right;
		_axes[1] = up;
		// The angle comes only from right; up is not checked against it.
		_angle = Mathf.Atan2(right.y, right.x);
	}

	//Get Axes
	public void GetAxes( out Vector3 right, out Vector3 up )
	{
		right = _axes[0]; up = _axes[1];
	}

	//Check if this OBB is separated from another OBB on the other OBBs axis
	private bool IsSeparatedOnAxis( BVOBB other, Vector3 axis )
	{
		float distance = Mathf.Abs(Vector3.Dot(other._position - this._position, axis));
		// Touching at exactly the summed radii counts as separated here, unlike the AABB test.
		return this.GetProjectedRadius(axis) + other.GetProjectedRadius(axis) <= distance;
	}

	//Check if this OBB is separated from AABB on the AABBs axis
	private bool IsSeparatedOnAxis( BVAABB other, Vector3 axis )
	{
		float distance = Mathf.Abs(Vector3.Dot(other._position - this._position, axis));
		// The AABB's z extent is left out; callers check z separately first.
		float projectedRadiusOtherX = other._extents.x * Mathf.Abs(Vector3.Dot(axis, Vector3.right));
		float projectedRadiusOtherY = other._extents.y * Mathf.Abs(Vector3.Dot(axis, Vector3.up));
		return this.GetProjectedRadius(axis) + projectedRadiusOtherX + projectedRadiusOtherY <= distance;
	}

	//Get the radius of a projection 
	private float GetProjectedRadius( Vector3 axis )
	{
		float r1 = this._extents.x * Mathf.Abs(Vector3.Dot(axis, _axes[0]));
		float r2 = this._extents.y * Mathf.Abs(Vector3.Dot(axis, _axes[1]));
		return r1 + r2;
	}

}

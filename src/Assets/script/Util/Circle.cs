/*
 * Holds a circle in the plane and tests whether a point lies strictly inside it; Vector3 inputs
 * are projected onto x-z by dropping y.
 */
using UnityEngine;

public struct Circle
{
	public Vector2 center;
	public float radius;
	
	public Circle( Vector2 _center, float _radius )
	{
		center = _center;
		radius = _radius;
	}
	
	public Circle( Vector3 _center, float _radius )
	{
		center = new Vector2( _center.x, _center.z );
		radius = _radius;
	}
	
	public bool Contains( Vector2 point )
	{
		return (center - point).sqrMagnitude < radius*radius;
	}
	
	public bool Contains( Vector3 point )
	{
		return Contains( new Vector2( point.x, point.z ) );
	}
}

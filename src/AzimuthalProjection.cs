/*
 * Projects points given in degrees (x longitude, y latitude) onto a plane around a fixed centre
 * with azimuthal equidistant formulas on a unit sphere, so distances come out in radians. The
 * constructor caches the centre's sine and cosine for every GetProjection call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AzimuthalProjection {

	private Vector2 m_Center;
	private float m_T1, m_L0;
	private float m_CosT1, m_SinT1;
	
	private const float DEG2RAD = (float)Math.PI/180.0f;

	public AzimuthalProjection(Vector2 center)
	{
		m_Center = center;

		m_T1 = center.y * DEG2RAD;
		m_L0 = center.x * DEG2RAD;

		m_CosT1 = Mathf.Cos(m_T1);
		m_SinT1 = Mathf.Sin(m_T1);
	}

	public Vector2 GetProjection(Vector2 point)
	{
		float t = point.y * DEG2RAD;
		float l = point.x * DEG2RAD;

		float cosTcosDL = Mathf.Cos(t)*Mathf.Cos(l-m_L0);
		float sinT  = Mathf.Sin(t);

		// c is the angular distance from the centre. The argument is clamped because rounding can
		// push the cosine past ±1, where Acos gives NaN.
		float c = Mathf.Acos(Mathf.Clamp(m_SinT1*sinT + m_CosT1*cosTcosDL, -1f, 1f));
		// At the centre c is 0 and c/sin(c) would be 0/0, so its limit of 1 is used.
		float k = (c == 0f) ? 1f : c/Mathf.Sin(c);

		float x = k*Mathf.Cos(t)*Mathf.Sin(l-m_L0);
		float y = k*(m_CosT1*sinT - m_SinT1*cosTcosDL);
		return new Vector2(x,y);
	}


	/// <summary>
	/// Null or empty input returns null, not an empty list.
	/// </summary>
	public List<Vector2> GetProjections(List<Vector2> positions)
	{
		if( positions != null && positions.Count > 0 )
		{
			List<Vector2> newPositions = new List<Vector2>();

			foreach( Vector2 pos in positions )
			{
				Vector2 n = GetProjection(pos);
				newPositions.Add(n);
			}
			return newPositions;
		}
		return null;
	}
	
}

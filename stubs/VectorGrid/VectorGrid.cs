// Stand-in for VectorGrid (the springy background grid): AddGridForce prints each force pushed into the grid
// and keeps the latest ones in `forces`; the grid itself is not simulated.
using System.Collections.Generic;
using UnityEngine;

public class VectorGrid : MonoBehaviour
{
	public struct Force
	{
		public Vector3 position;
		public float force, radius;
		public Color color;
		public bool hasColor;
	}

	/// <summary>How many of the latest forces `forces` keeps.</summary>
	public const int Kept = 32;

	/// <summary>The latest forces, oldest first.</summary>
	public readonly List<Force> forces = new List<Force>();

	public void AddGridForce(Vector3 position, float force, float radius, Color color, bool hasColor)
	{
		forces.Add(new Force { position = position, force = force, radius = radius, color = color, hasColor = hasColor });
		if (forces.Count > Kept) forces.RemoveAt(0);
		Debug.Log("[grid] force " + force + " at " + position + " radius " + radius + (hasColor ? " color " + color : ""));
	}
}

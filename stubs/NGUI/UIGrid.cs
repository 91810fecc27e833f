// Stand-in for NGUI's UIGrid: lays the items it is given out in a row, one cell apart.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;

	public void ResetPosition(List<Transform> children)
	{
		for (int i = 0; i < children.Count; i++)
		{
			float z = children[i].localPosition.z;
			children[i].localPosition = new Vector3(i * cellWidth, 0, z);
		}
	}
}

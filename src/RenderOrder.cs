using UnityEngine;

[ExecuteInEditMode]
public class RenderOrder : MonoBehaviour {

	public int renderOrder = 0;

	// Use this for initialization
	void Start () {
		// Runs in edit mode too; later edits to renderOrder apply only on the next Start.
		renderer.sortingOrder = renderOrder;
	}
}

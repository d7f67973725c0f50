/*
 * Moves this object onto the depth given by its zLayer setting once, at Awake.
 */
using Geoglyph.Layers;
using UnityEngine;

public class SetZLayer : MonoBehaviour {

	public ZLayers zLayer;

	private void Awake(){
		// The enum's integer value becomes the z coordinate, and x and y are kept.
		transform.position = new Vector3(transform.position.x, transform.position.y, (int)zLayer);
	}
}

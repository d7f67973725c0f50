/*
 * Drives the main camera each late frame from touch input: a drag pans it and switches to DRAG
 * mode, otherwise it eases toward the registered player. Pinching changes the orthographic size
 * within MinSize and MaxSize and rescales player icons and Invariant-tagged objects to match. In
 * COMPASS mode the camera eases its z rotation toward the heading, and tagged labels, towers,
 * markers and invariants copy that rotation. The position is finally clamped to the fog of war
 * plane.
 */
using UnityEngine;
using Lean;
using Geoglyph.Game;
using Geoglyph.Viewport;

[RequireComponent(typeof(Camera))]
public class CameraController : MonoBehaviour {
	public enum CameraMode : int {
		DRAG = 0,
		FOLLOW = 1,
		COMPASS = 2
	}
	/// <summary>
	/// Nothing in this class leaves DRAG once a drag sets it, so another caller must change this
	/// field to resume following or compass rotation.
	/// </summary>
	public CameraMode cameraMode = CameraMode.FOLLOW;
	public float MinSize = 10f;
	public float MaxSize = 60f;
	public float smoothRotation = 2.0f;
	public float smoothMovement = 2.0f;
	public bool simulateCompass = false;
	public float simulatedHeading = 0;
	/// <summary>
	/// While this is null the camera never follows anyone.
	/// </summary>
	private GameObject localPlayer = null;

	public void RegisterPlayer(GameObject player) {
		this.localPlayer = player;
	}

	protected virtual void LateUpdate() {
		if(Camera.main != null) {
			if(LeanTouch.GuiInUse)
				return;
			
			if(LeanTouch.DragDelta.x != 0 || LeanTouch.DragDelta.y != 0){
				cameraMode = CameraMode.DRAG;
				LeanTouch.MoveObject(Camera.main.transform, -LeanTouch.DragDelta);
				GameObject.FindWithTag("GameCanvas").GetComponent<GameUiHandler>().SetMapViewMode(cameraMode);
			}

			if (localPlayer != null && cameraMode != CameraMode.DRAG) {
				Vector3 position = new Vector3 (localPlayer.transform.position.x, localPlayer.transform.position.y, Camera.main.transform.position.z);
				// Each frame closes deltaTime × smoothMovement of the gap; at 60 fps with 2.0 that
				// is about 3%, giving an eased approach.
				Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, position, Time.deltaTime * smoothMovement);
			}

			// Make sure this isn't 0 to avoid errors
			if (LeanTouch.PinchScale > 0.0f) {
				// A spread above 1 zooms in: size 40 with scale 2 becomes 20, so newScale is 20/40
				// = 0.5 and icons shrink in step with the view, keeping their screen size.
				Camera.main.orthographicSize /= LeanTouch.PinchScale;
				Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize, this.MinSize, this.MaxSize);

				GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
				float newScale = Camera.main.orthographicSize / 40.0f;
				foreach (GameObject player in players) {
					player.transform.GetChild(0).localScale = new Vector3(newScale, newScale, 1);
				}

				GameObject[] invariants = GameObject.FindGameObjectsWithTag("Invariant");
				foreach (GameObject invariant in invariants) {
					// Each Invariant-tagged object must carry InvariantScale, or this access
					// throws.
					InvariantScale invariantScale = invariant.GetComponent<InvariantScale>();
					Vector2 newScaleVec = invariantScale.invariantScale * newScale;
					invariant.transform.localScale = new Vector2(newScaleVec.x, newScaleVec.y);
				}
			}

			// Outside COMPASS the target is 0, so leaving compass mode eases the map back to
			// north-up.
			float finalAngle = 0;
			if(cameraMode == CameraMode.COMPASS) {
				// The compass heading has to be negated
				finalAngle = simulateCompass ? simulatedHeading : -Input.compass.trueHeading;
			}

			if(Camera.main.transform.localEulerAngles.z != finalAngle) {
				// LerpAngle takes the shorter way round 0/360.
				float angle = Mathf.LerpAngle(Camera.main.transform.localEulerAngles.z, finalAngle, Time.deltaTime * smoothRotation);
				Vector3 rotation = new Vector3(0, 0, angle);
				Camera.main.transform.localEulerAngles = rotation;

				// Rotate the player labels too!
				GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
				foreach (GameObject player in players) {
					player.transform.localEulerAngles = rotation;
				}

				// ALSO keep towers' counter ui rotated
				GameObject[] towers = GameObject.FindGameObjectsWithTag("Tower");
				foreach (GameObject tower in towers) {
					tower.transform.localEulerAngles = rotation;
				}

				// Also for map markers
				GameObject[] markers = GameObject.FindGameObjectsWithTag("BillboardMapMarker");
				foreach (GameObject marker in markers) {
					marker.transform.localEulerAngles = rotation;
				}

				// Also for invariants
				GameObject[] invariants = GameObject.FindGameObjectsWithTag("Invariant");
				foreach (GameObject invariant in invariants) {
					invariant.transform.localEulerAngles = rotation;
				}


				 //ALSO for overview icons
				 GameObject[] overviews = GameObject.FindGameObjectsWithTag("Overview Icon");
				 foreach (GameObject overview in overviews) {
				 	// World rotation is zeroed here, so these icons stay unrotated whatever their
				 	// parents do.
				 	overview.transform.eulerAngles = new Vector3(0, 0, 0);
				 }
			}

			Camera.main.transform.position = ConstrainCamera(Camera.main.transform.position);
		}
	}

	/// <summary>
	/// Treats the plane's bounds as centred on the origin: a plane 100 wide with camWidth 30 limits
	/// x to -20..20.
	/// </summary>
	private Vector3 ConstrainCamera(Vector3 position) {
		GameObject fowPlane = GameObject.FindGameObjectWithTag("FoW Plane");
		if (fowPlane == null)
			return position;
		
		Vector3 constrainSize = fowPlane.GetComponent<MeshRenderer>().bounds.size;

		float camHeight = Camera.main.orthographicSize;
		float camWidth = camHeight * Camera.main.aspect;

		float constrainXMin = -constrainSize.x / 2 + camWidth;
		float constrainYMin = -constrainSize.y / 2 + camHeight;
		float constrainXMax = constrainSize.x / 2 - camWidth;
		float constrainYMax = constrainSize.y / 2 - camHeight;

		float boundX = Mathf.Clamp(position.x, constrainXMin, constrainXMax);
		float boundY = Mathf.Clamp(position.y, constrainYMin, constrainYMax);
		return new Vector3(boundX, boundY, position.z);
	}
}

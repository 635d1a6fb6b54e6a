/*
 * Watches the panel's vertical position every frame to switch sliding on its children. A change in
 * y broadcasts DisableSlide once per movement. When y holds still and the primary mouse button is
 * up, the panel clears isMoving and broadcasts EnableSlide after 0.05 s. The gizmo shows this
 * state in the editor.
 */
using UnityEngine;
using System.Collections;

	public class GamesPanelBehaviour : MonoBehaviour {
		private float lastY;
		private float stillTime;
		private bool isMoving;
		
		// Use this for initialization
		void Start () {
			lastY = transform.localPosition.y;
			stillTime = 0.0f;
		}
		
		// Update is called once per frame
		void Update () {

			if (transform.localPosition.y != lastY) {
				lastY = transform.localPosition.y;
				stillTime = 0.0f;
				if (!isMoving) {
					gameObject.BroadcastMessage("DisableSlide", SendMessageOptions.DontRequireReceiver);
					isMoving = true;
				}
			
			} else if (!Input.GetMouseButton(0)) {
				stillTime += Time.deltaTime;
				if (isMoving) {
					StartCoroutine(WaitThenEnable());
					isMoving = false;
				}
			}

		}

	IEnumerator WaitThenEnable() {
		yield return new WaitForSeconds(0.05f);
		gameObject.BroadcastMessage("EnableSlide", SendMessageOptions.DontRequireReceiver);
	}
	
	void OnDrawGizmos() {
		
		// Colour for game entries
		if (isMoving) {
			// The marker is red while moving and blue when still, and grey overrides both whenever
			// the scroll view is disabled.
			Gizmos.color = new Color(1, 0, 0, 1);
		} else {
			Gizmos.color = new Color(0, 0, 1, 1);
		}
		
		if (!GetComponent<UIScrollView>().enabled) {
			Gizmos.color = Color.grey;
		}
		
		Gizmos.DrawCube(transform.position, new Vector3(0.1f, 0.05f, 0.01f));		
	}
	}

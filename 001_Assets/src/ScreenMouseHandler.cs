/*
 * Turns the mouse position over this collider into a position for another camera. While the mouse
 * is over it, a ray from the world camera gives texture coordinates, which are then read as
 * viewport coordinates of the given camera. Leaving the collider marks the position unavailable,
 * but the last value stays stored.
 */
using UnityEngine;

using CameraManager = ZafehouseDiaries.Unity.Cameras.CameraManager;

public class ScreenMouseHandler : MousePositionProvider
{
	private Vector3 rawPosition;
	private bool positionAvailable = false;
	
	private void OnMouseOver()
	{
		Ray ray = CameraManager.WorldCamera.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		
		if (collider.Raycast(ray, out hit, 2048.0f)) {
			rawPosition = new Vector3(hit.textureCoord.x, hit.textureCoord.y, 0);
			positionAvailable = true;
		}
	}
	
	private void OnMouseExit()
	{
		positionAvailable = false;
	}
	
	public override Vector3 GetMousePositionFromCamera(Camera camera)
	{
		return camera.ViewportToScreenPoint(rawPosition);
	}

	public override bool IsMousePositionAvailable
	{
		get { return positionAvailable; }
	}
	
	public override Vector3 GetMousePosition()
	{
		if (defaultCamera != null) {
			return GetMousePositionFromCamera(defaultCamera);
		}
		else {
			return Vector3.zero;
		}
	}
}

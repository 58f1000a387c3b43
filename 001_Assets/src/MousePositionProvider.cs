using UnityEngine;

/// <summary>
/// A source of the mouse position other than the screen itself, such as a screen drawn onto
/// geometry. The position is only meaningful while IsMousePositionAvailable is true.
/// </summary>
public abstract class MousePositionProvider : MonoBehaviour
{
	/// <summary>
	/// The camera GetMousePosition reports in.
	/// </summary>
	public Camera defaultCamera;

	public abstract bool IsMousePositionAvailable { get; }

	public abstract Vector3 GetMousePositionFromCamera(Camera camera);

	public abstract Vector3 GetMousePosition();
}

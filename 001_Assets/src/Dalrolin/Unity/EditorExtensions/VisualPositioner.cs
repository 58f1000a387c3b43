/*
 * Stores named positions in a serialized list, where they can be added, updated, removed and
 * looked up by key, and draws a gizmo box sized to the child renderers. Lookups return the first
 * entry whose key matches. GetRenderData fills in the bounds that OnDrawGizmosSelected uses, and
 * the gizmo is drawn only while DrawGizmoPosition is set.
 */
using UnityEngine;
using Dalrolin.Collections.Generic;
using System.Collections.Generic;
using System;

namespace Dalrolin.Unity.EditorExtensions
{
	/// <summary>
	/// Assign transforms to common references to queue for reference look up while programming.
	/// </summary>
	public class VisualPositioner : MonoBehaviourBase
	{
		[Serializable]
		public class VisualPositionData
		{
			[SerializeField]
			public string Key;
			[SerializeField]
			public Vector3 Position;

			public VisualPositionData(string key, Vector3 pos)
			{
				Key = key;
				Position = pos;
			}
		}

		[SerializeField]
		[HideInInspector]
		private List<VisualPositionData> visualPositions = new List<VisualPositionData>(4);

		public List<VisualPositionData> VisualPositions
		{
			get { return visualPositions; }
		}

		public void AddPosition(string id, Vector3 position)
		{
			// Put default entry at front.
			if (id == "<undefined>")
			{
				// This key skips the duplicate check, so each call adds another entry at the
				// front.
				visualPositions.Insert(0, new VisualPositionData(id, position));
				return;
			}

			// First, see if this position element already exists.
			int index = visualPositions.FindIndex(x => x.Key == id);

			if (index >= 0)
			{
				// An existing key is updated in place and keeps its list position.
				visualPositions[index].Position = position;
				return;
			}

			// New keys go to the front, so the list runs newest first.
			visualPositions.Insert(0, new VisualPositionData(id, position));
		}
		public void RemovePosition(string id)
		{			
			int index = visualPositions.FindIndex(x => x.Key == id);

			if (index >= 0)
			{
				visualPositions.RemoveAt(index);
			}
		}

		public Vector3 GetPosition(string id)
		{
			int index = visualPositions.FindIndex(x => x.Key == id);

			if (index >= 0)
			{
				return visualPositions[index].Position;
			}

			// A missing key logs a warning and returns Vector3.zero, which looks the same as a
			// stored origin.
			Debugging.Log("Visual position \"" + id + "\" is not defined,", Debugging.MessageTypes.Warning);

			return Vector3.zero;
		}

		public void GetRenderData(Vector3 worldPosition, out Bounds bounds, out Quaternion rotation)
		{
			bounds = new Bounds();
			rotation = Quaternion.identity;

			using (var renderers = PooledList<Renderer>.GetFreeCollection(8))
			{
				// Inactive children are left out, and the pooled list is returned when the using
				// block ends.
				GetComponentsInChildren(false, renderers);

				if (renderers.Count == 0)
				{
					// With no renderers, a 0.25-unit box centred on this transform is used
					// instead.
					bounds.center = transform.position;
					bounds.size = Vector3.one * 0.25f;
					return;
				}

				for (int i = 0; i < renderers.Count; i++)
				{
					var renderer = renderers[i];

					if (i == 0)
					{
						// Centring on the first renderer first stops the default origin being
						// encapsulated, so renderers near (10,0,0) don't stretch the bounds back
						// to (0,0,0).
						bounds.center = renderer.transform.position;
					}

					bounds.Encapsulate(renderer.bounds);
				}
			}
		}

		public bool DrawGizmoPosition { get; set; }
		public Vector3 GizmoPosition { get; set; }
		private void OnDrawGizmosSelected()
		{
			if (!DrawGizmoPosition)
			{
				return;
			}

			Bounds bounds;
			Quaternion rotation;
			GetRenderData(GizmoPosition, out bounds, out rotation);
			
			// Usually, the renderer bounds are very close, so make sure we adjust a bit so we can see the bounds better.
			bounds.Expand(0.0001f);

			// Make the wireframe red.
			Gizmos.color = new Color(1, 0, 0, 0.5f);

			// The cube is placed at GizmoPosition, not at the bounds centre.
			Gizmos.DrawCube(GizmoPosition, bounds.size);
		}
	}
}

using System.Collections.Generic;

namespace UnityEngine.UI
{
	/// <summary>
	/// A UI graphic that keeps the vertices of its last fill, so they can be turned into a mesh.
	/// </summary>
	public interface IExtendedGraphic
	{
		List<UIVertex> Vertices { get; }
	}
}

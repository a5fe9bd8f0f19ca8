// Part of the stand-in for the Unity engine: SkinnedMeshRenderer, a renderer with its own (shared) mesh.
using System.Collections.Generic;

namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public bool updateWhenOffscreen;
		public Transform[] bones = new Transform[0];
		internal override Mesh BoundsMesh() { return sharedMesh; }

		internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
		{
			base.CopyFrom(source, map);
			SkinnedMeshRenderer src = (SkinnedMeshRenderer)source;
			sharedMesh = src.sharedMesh;
			updateWhenOffscreen = src.updateWhenOffscreen;
			bones = new Transform[src.bones.Length];
			for (int i = 0; i < bones.Length; i++) bones[i] = Cloner.Remap(src.bones[i], map);
		}
	}
}

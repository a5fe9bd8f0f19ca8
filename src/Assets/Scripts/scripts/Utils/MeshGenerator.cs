/*
 * Makes resized copies of template meshes chosen by enum id. GenerateMesh records each copy in a
 * linked list, and ReleaseMesh destroys it and unlinks it.
 */
using UnityEngine;

public class MeshGenerator : MonoBehaviour {
	static MeshGenerator _singleton = null;	
	static public MeshGenerator instance { get { return _singleton;}}

	public Mesh	refSphereMesh = null;
	public Mesh	refSquareMesh = null;

	public enum EMeshId {
		none,
		square,
		sphere
	}

	class MeshContainer
	{
		public Mesh	mesh;
		public EMeshId id;
		public MeshContainer next;

		/// <summary>
		/// Links itself in through the ref parameter, so constructing a container is enough to
		/// prepend it to the caller's list.
		/// </summary>
		public MeshContainer( EMeshId meshId, Mesh srcMesh, ref MeshContainer rootContainer)
		{
			id = meshId;
			mesh = srcMesh;
			next = rootContainer;
			rootContainer = this;
		}
	}

	private MeshContainer	rootMesh;

	void	Awake()
	{
		_singleton = this;
		rootMesh = null;
	}

	/// <summary>
	/// Returns null for none, and also when the matching template field is unassigned.
	/// </summary>
	public Mesh	GetMeshById(EMeshId id)
	{
		Mesh	refMesh = null;

		switch( id) {
		case EMeshId.sphere:
			refMesh = refSphereMesh;
			break;
		
		case EMeshId.square:
			refMesh = refSquareMesh;
			break;
		}

		return refMesh;
	}

	public Mesh	GenerateMesh(EMeshId id, Vector3 size, float thick)
	{
		Mesh	refMesh = GetMeshById(id);

		if( refMesh == null)
		{
			return null;
		}

		// Works on a copy, so the shared template is never changed. Each vertex is scaled per
		// axis; for example, (1, 1, 1) with size (2, 3, 1) becomes (2, 3, 1).
		Mesh	newMesh = Instantiate( refMesh) as Mesh;
		Vector3[]	vertices = newMesh.vertices;
		for(int i = 0; i < vertices.Length; i++)
		{
			vertices[i] = Vector3.Scale( vertices[i], size);
		}
		newMesh.vertices = vertices;
		new MeshContainer( id, newMesh, ref rootMesh);

		return newMesh;
	}

	/// <summary>
	/// Destroys and unlinks only the first matching entry. Meshes that did not come from
	/// GenerateMesh are ignored.
	/// </summary>
	public void	ReleaseMesh(Mesh srcMesh)
	{
		MeshContainer	prevMesh = null;
		for( MeshContainer curMesh = rootMesh; curMesh != null; curMesh = curMesh.next) {

			if( curMesh.mesh == srcMesh) {
				Destroy(curMesh.mesh);
				curMesh.mesh = null;

				if( prevMesh == null) {
					rootMesh = curMesh.next;
				} else{
					prevMesh.next = curMesh.next;
				}
				return;
			}
			prevMesh = curMesh;
		}
	}
}

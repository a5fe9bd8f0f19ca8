/*
 * On Start, caches the MeshFilter and has SymbolBase fill its mesh for symbolId. RecreateMesh
 * relies on that cached filter, so it should run only after Start.
 */
using UnityEngine;

public class TestSymbolObject : MonoBehaviour
{
    public string symbolId                  = string.Empty;
    public Vector3 symbolSize               = Vector3.one * 128f;
    private MeshFilter refMeshFilter        = null;
    
    private void Start()
    {
        refMeshFilter                       = GetComponent<MeshFilter>();
        RecreateMesh();
    }
    public void RecreateMesh()
    {
        SymbolBase.instance.GenerateSymbolMesh(refMeshFilter.mesh, symbolId);
    }
}

/*
 * Serves as a globally reachable parent for cut-scene objects. Each instance registers itself as
 * the static instance when it wakes. Lookups search its direct children by name, and created
 * prefab instances are placed under it.
 */
using UnityEngine;

public class CutScenesRoot : MonoBehaviour 
{
    static private CutScenesRoot _singleton = null;

    private Transform  refTransform      = null;

    //==================================================================================
    static public CutScenesRoot instance { get { return _singleton; } }     


    //==================================================================================
    void Awake()
    {
        // The last component to run Awake becomes the instance and replaces any earlier one.
        _singleton    = this;
        refTransform  = transform;
    }

    //==================================================================================
    public GameObject FindGameObj(string name)
    {
        // Unity appends "(Clone)" to the names of instantiated objects, so copies made by
        // CreateInstanceInroot are found before a child with the plain name.
        Transform refTr = refTransform.Find(name + "(Clone)");
        if(refTr == null) refTr = refTransform.Find(name);
        if(refTr == null) return null;
        return refTr.gameObject;
    }

    //==================================================================================
    public GameObject CreateInstanceInroot(GameObject prefab)
    {
        GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;

        if(go != null)
        {
            go.transform.parent = refTransform;
        }

        return go;
    }
}

/*
 * Replaces a TextMesh's text with its localized string, keeping the mesh's first text as the
 * lookup key and re-applying it on every enable once that key is known.
 */
using UnityEngine;

public class LocString : MonoBehaviour {
	public TextMesh	textMesh;

	string			strId;
	LocString		nextLocStr;
	
	public LocString NextLocString { get { return nextLocStr;} set {nextLocStr = value;}}
	
	void Start () {
		UpdateString();
	}

	void OnEnable() {
		if( strId != null && textMesh != null)
			textMesh.text = LocService.GetLocString( strId);
	}
	
	public void UpdateString() {
		if( textMesh == null)
			textMesh = GetComponent<TextMesh>();
		
		if( textMesh != null) {
			if( strId == null)
				strId = textMesh.text;
			
			textMesh.text = LocService.GetLocString( strId);
		}
	}
}

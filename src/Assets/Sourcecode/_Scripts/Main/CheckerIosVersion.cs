/*
 * Deactivates this object and all its children on enable whenever isEnableByIOSVersion is true.
 */
using UnityEngine;

public class CheckerIosVersion : MonoBehaviour {
    public bool isEnableByIOSVersion = true;

    void OnEnable() {
        if (isEnableByIOSVersion) {
            gameObject.SetActiveRecursively(false);
        }
    }
}

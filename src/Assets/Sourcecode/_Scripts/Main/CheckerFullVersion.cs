/*
 * Hides this object and its children on enable when GameStats.IsFullVersion differs from
 * isEnableByFullVersion. UpdateAllActiveCheckers re-runs that check on every checker in the scene.
 */
using UnityEngine;

public class CheckerFullVersion : MonoBehaviour {
    public bool isEnableByFullVersion = true;

    void OnEnable() {
        if (GameStats.IsFullVersion != isEnableByFullVersion) {
            gameObject.SetActiveRecursively(false);
        }
    }

    public static void UpdateAllActiveCheckers() {
        Object[] arr = FindSceneObjectsOfType(typeof(CheckerFullVersion));
        if (arr != null && arr.Length > 0) {
            CheckerFullVersion checker;
            foreach (Object o in arr) {
                checker = (CheckerFullVersion)o;
                // Inactive checkers are skipped because their OnEnable runs when they are next
                // activated.
                if (checker.gameObject.active) {
                    checker.OnEnable();
                }
            }
        }
    }
}

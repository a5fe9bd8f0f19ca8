/*
 * Maintains singly linked lists of StatIncrement callbacks. Insertion pushes at the head, so the
 * newest comes first. Deletion unlinks only the first node holding that function and does nothing
 * if there is none.
 */
using UnityEngine;

public partial class GameStats {
    private void InsertDelegate(ref StatDelegate root, StatIncrement f) {
        StatDelegate del = new StatDelegate();
        del.func = f;
        del.next = root;
        root = del;
    }

    private void DeleteDelegate(ref StatDelegate root, StatIncrement f) {
        StatDelegate prev = null;
        for (StatDelegate del = root; del != null; del = del.next) {
            if (del.func == f) {
                if (prev == null)
                    root = del.next;
                else
                    prev.next = del.next;
                return;
            }
            prev = del;
        }
    }
}

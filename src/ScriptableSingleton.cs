/*
 * Gives each ScriptableObject subclass one shared instance: the first loaded object of type T
 * found by Resources.FindObjectsOfTypeAll, or else a new instance flagged DontSave.
 */
using UnityEngine;

public class ScriptableSingleton<T> : ScriptableObject where T : ScriptableObject {
    public static T Instance
    {
        get
        {
            if (!_instance)
            {
                var objs = Resources.FindObjectsOfTypeAll<T>();
                if (objs.Length > 0)
                    _instance = objs[0];
            }
            if (!_instance)
            {
                _instance = CreateInstance<T>();
                _instance.hideFlags = HideFlags.DontSave;
            }
            
            return _instance;
        }
    }

    private static T _instance;
}

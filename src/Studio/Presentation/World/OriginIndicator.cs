/*
 * A MonoBehaviour whose Enabled property reads and sets its own game object's active flag; Dispose
 * destroys that game object.
 */
using System;
using UnityEngine;

namespace Studio.Presentation.World
{
    // for toggling origin active
    public class OriginIndicator : MonoBehaviour, IOriginIndicator, IDisposable
    {
        public bool Enabled
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }

        public void Dispose()
        {
            Destroy(gameObject);
        }
    }
}

/*
 * Clones a list of connectivity objects so they can be attached to a new parent under a new
 * transform. Each copy is created through the DI container as the source's concrete type, filled
 * with CopyInto, then re-parented, re-transformed and asked to refresh its orientation info.
 */
using System.Collections.Generic;
using Studio.Common;
using Studio.Connectivity;
using UnityEngine;
using Zenject;

namespace Studio.Application.Services.Physics
{
    public class ConnectivityCopier : IConnectivityCopier
    {
        public static ConnectivityCopier Instance { get; private set; }
        
        public ConnectivityCopier(DiContainer container)
        {
            _container = container;
            Instance = this;
        }

        public void Dispose()
        {
            Instance = null;
        }
        
        public List<IConnectivity> CopyConnectivityList(IReadOnlyList<IConnectivity> connectivityList, ITransformable parent, bool setOriginalParent, Matrix4x4 matrix)
        {
            // A null or empty list gives null, not an empty list.
            if (connectivityList is not {Count: > 0})
                return null;

            var resultConnectivityList = new List<IConnectivity>();

            foreach (var connectivity in connectivityList)
            {
                // Instantiating the runtime type through the container keeps the concrete subclass
                // and lets the container inject its dependencies before CopyInto copies the state
                // across.
                var copy = (IConnectivity)_container.Instantiate(connectivity.GetType());
                connectivity.CopyInto(copy);
                
                copy.ParentTransformable = parent;
                // The new matrix multiplies on the left, so it is applied after the connectivity's
                // own transform relative to its parent.
                copy.TransformMatrix = matrix * connectivity.TransformMatrix;
                
                if (setOriginalParent)
                {
                    copy.OriginalParentTransformable = parent;
                }
                
                //Validate connectivity info after copy so that the extracted info has new reference.
                //func may return true (validation passed by other connectivity) but connectivity info
                //is not updated. 
                copy.UpdateConnectivityOrientationInfo();
                
                resultConnectivityList.Add(copy);
            }
            
            return resultConnectivityList;
        }

        private readonly DiContainer _container;
    }
}

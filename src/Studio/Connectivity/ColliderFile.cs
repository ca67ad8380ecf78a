/*
 * A physics file whose content is a list of colliders. The list setter ignores assignments once
 * ReadOnly is set, and copying gives the destination its own list.
 */
using System.Collections.Generic;
using Studio.Common;

namespace Studio.Connectivity
{
    public class ColliderFile : PhysicsFile, ICopier<ColliderFile>
    {
        private List<ICollider> _colliderList;
        public List<ICollider> ColliderList
        {
            get => _colliderList;
            set
            {
                // PhysicsFileReader sets ReadOnly after a successful load, so from then on the
                // list of a loaded file cannot be replaced through this setter.
                if(ReadOnly)
                {
                    return;
                }

                _colliderList = value;
            }
        }

        public ColliderFile()
        {
            _fileType = PhysicsType.Collider;
        }

        /// <summary>
        /// The base fields are copied first, and the copy stops if that fails. The destination then
        /// gets a new list holding the same collider references, so adding to or removing from one
        /// list leaves the other unchanged, while the collider objects themselves are shared. The
        /// private field is written directly, so the destination's ReadOnly flag does not block the
        /// copy.
        /// </summary>
        public bool CopyInto(ColliderFile destination)
        {
            if(!base.CopyInto(destination))
            {
                return false;
            }

            // Some Specific stuff
            destination._colliderList = new List<ICollider>(_colliderList);

            return true;
        }
    }
}

/*
 * Stores a list of connectivity entries as a physics file whose type is Connectivity. The list
 * setter is ignored while ReadOnly. CopyInto runs the base copy first and copies the list only if
 * that copy succeeds.
 */
using System.Collections.Generic;
using Studio.Common;

namespace Studio.Connectivity
{
	public class ConnectivityFile : PhysicsFile, ICopier<ConnectivityFile>
	{
		public List<IConnectivity> ConnectivityList
		{
			get => _connectivityList;
			set
			{
				if (ReadOnly)
				{
					return;
				}
				_connectivityList = value;
			}
		}

		private List<IConnectivity> _connectivityList;

		public ConnectivityFile()
		{
			_fileType = PhysicsType.Connectivity;
		}

		public bool CopyInto(ConnectivityFile destination)
		{
			if (!base.CopyInto(destination))
			{
				return false;
			}

			// Building a new list means adding or removing entries on one file does not change the
			// other, but both files still share the same IConnectivity objects. List's copy
			// constructor throws if the source list is null.
			destination._connectivityList = new List<IConnectivity>(this._connectivityList);

			return true;
		}
	}
}

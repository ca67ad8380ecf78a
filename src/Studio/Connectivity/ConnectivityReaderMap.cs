/*
 * Maps integer connectivity type codes to the reader registered for them. Keys are ints so that
 * current ConnectivityType values and older type codes share one table. The constructor registers
 * each reader under all of its current and old types. When two readers claim the same code, the
 * one later in the list wins. Lookups return null, or false from the Try form, when a code has no
 * reader.
 */
using System.Collections.Generic;

namespace Studio.Connectivity
{
	public class ConnectivityReaderMap
	{
		private readonly Dictionary<int, IPhysicsReader> _connectivityReadersMap;

		public ConnectivityReaderMap(List<ConnectivityReader> connectivityReaderList)
		{
			// The starting capacity assumes about two codes per reader; the dictionary grows if
			// readers declare more.
			_connectivityReadersMap = new Dictionary<int, IPhysicsReader>(connectivityReaderList.Count * 2);

			foreach (var connectivityReader in connectivityReaderList)
			{
				var readableTypes = connectivityReader.ReadableConnectivityTypes;
				for (int i = 0; i < readableTypes.Length; i++)
				{
					// Indexer assignment replaces an existing entry without throwing, so duplicate
					// codes resolve to the last reader that claims them.
					_connectivityReadersMap[(int)readableTypes[i]] = connectivityReader;
				}

				var oldReadableTypes = connectivityReader.OldReadableTypes;

				for (int i = 0; i < oldReadableTypes.Length; i++)
				{
					// Old codes go into the same table as current codes. An old code equal to
					// another reader's current code therefore overwrites it, or is overwritten,
					// depending on list order.
					_connectivityReadersMap[(int)oldReadableTypes[i]] = connectivityReader;
				}
			}
		}

		public void RegisterConnectivityReader(int connectivityTypeInt, IPhysicsReader reader)
		{
			// Replaces any reader already registered for this code.
			_connectivityReadersMap[connectivityTypeInt] = reader;
		}

		public void RegisterConnectivityReader(ConnectivityType type, IPhysicsReader reader)
		{
			RegisterConnectivityReader((int)type, reader);
		}

		public void DeregisterConnectivityReader(int connectivityTypeInt)
		{
			// Removing a code that is not registered does nothing.
			_connectivityReadersMap.Remove(connectivityTypeInt);
		}

		public void DeregisterConnectivityReader(ConnectivityType type)
		{
			_connectivityReadersMap.Remove((int)type);
		}

		public IPhysicsReader GetConnectivityReader(int connectivityTypeInt)
		{
			// If the code is missing, reader keeps its default of null, which is returned.
			_connectivityReadersMap.TryGetValue(connectivityTypeInt, out var reader);
			return reader;
		}

		public IPhysicsReader GetConnectivityReader(ConnectivityType type)
		{
			return GetConnectivityReader((int)type);
		}

		public bool TryGetConnectivityReader(int connectivityTypeInt, out IPhysicsReader reader)
		{
			return _connectivityReadersMap.TryGetValue(connectivityTypeInt, out reader);
		}
	}
}

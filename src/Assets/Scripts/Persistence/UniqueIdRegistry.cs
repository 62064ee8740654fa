using System.Collections.Generic;

/*Contains a list of all unique IDs that persist across scenes.
  IDs are being generated using a GUID or GUID like string and
  stored by adding them into the list called 'idList' */

public static class UniqueIdRegistry {

	/// <summary>
	/// Static, so entries outlive scene loads until ClearList. Register does not reject duplicates,
	/// which GetOccurances counts.
	/// </summary>
	public static LinkedList<string> idList = new LinkedList<string>();

	//Remove an Id string from the idList LinkedList
	public static void Deregister (string id) {
		// LinkedList.Remove drops only the first match; other copies of the same ID stay
		// registered.
		UniqueIdRegistry.idList.Remove (id);
	}
	
	//Register a new Id string by adding it to the front of the idList LinkedList
	public static void Register (string id) {
		UniqueIdRegistry.idList.AddFirst( id );
	}

	//Check whether a certain Id already exists within the idList LinkedList
	public static bool CheckContains(string id) {

		// Linear scan, so cost grows with the number of registered IDs.
		if (UniqueIdRegistry.idList.Contains (id)) {
			return true;
		}
		return false;
	}

	//Get a count of how many times an Id exists within the idList LinkedList
	public static int GetOccurances(string id) {
		
		int cnt = 0;

		foreach ( string ids in UniqueIdRegistry.idList ) {

			if (ids == id) {
				cnt++;
			}
		}

		return cnt;
	}

	//Clear the list
	public static void ClearList() {
		UniqueIdRegistry.idList.Clear ();
	}
}

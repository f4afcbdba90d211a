/// <summary>
/// Holds one island's state: three ShipInfo slots created up front, a level that starts at -1, and
/// an empty friend array, so neither array starts null.
/// </summary>
public class IslandInfo {
	ShipInfo[] ships;

	public ShipInfo[] Ships {
		get {
			return ships;
		}
		set {
			ships = value;
		}
	}
	public int CurrentlLevel {
		get {
			return currentlLevel;
		}
		set {
			currentlLevel = value;
		}
	}

	int currentlLevel = -1;

	public FriendInfo[] Friends {
		get {
			return friends;
		}
		set {
			friends = value;
		}
	}
	FriendInfo[] friends;

	public IslandInfo()
	{
		Ships = new ShipInfo[3];
		for (int i = 0; i < 3; i++) {
			ships[i] = new ShipInfo();
		}

		friends = new FriendInfo[0];
	}
}

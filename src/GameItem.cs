/// <summary>
/// Holds one booster's catalogue data as Config.GAMEITEMS lists it: name, description and cost.
/// </summary>
public class GameItem {
	public string name;
	public string description;
	public int cost;
}

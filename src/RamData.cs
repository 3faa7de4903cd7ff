// data kept in memory between scenes
public class RamData {
	public static int level = 1;
}

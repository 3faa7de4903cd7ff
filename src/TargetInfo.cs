public class TargetInfo
{
	public string key;
	public string targetImagePath;
	public int targetCount;
	public int collectCount;
}

/// <summary>
/// Holds the life counter, its cap and the refill progress.
/// </summary>
public class LifeInfo {
	public int maxLifeCount;
	public int lifeCount;
	// seconds passed in the current refill interval
	public int recoverSec;
}

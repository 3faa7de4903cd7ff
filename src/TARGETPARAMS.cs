/// <summary>
/// Holds two parallel sets of integer counters, one per board item kind: the nMax fields and the
/// same names without Max, all starting at zero.
/// </summary>
public class TARGETPARAMS
{
	public int nMaxNet;
	public int nMaxNetTerrain;
	public int nMaxBear;
	public int nMaxElemBear;
	public int nMaxCocBlack;
	public int nMaxCocWhite;
	public int nMaxIce;
	public int nMaxCookie;
	public int nMaxBalloon;
	public int nMaxRainbowCake;
	public int nMaxBubble;
	public int nMaxJam;
	public int nMaxNut1;
	public int nMaxNut2;
	public int nMaxElemBird;
	public int nMaxElemMan;

	public int nNet;
	public int nNetTerrain;
	public int nBear;
	public int nElemBear;
	public int nCocBlack;
	public int nCocWhite;
	public int nIce;
	public int nCookie;
	public int nBalloon;
	public int nRainbowCake;
	public int nBubble;
	public int nJam;
	public int nNut1;
	public int nNut2;
	public int nElemBird;
	public int nElemMan;
}

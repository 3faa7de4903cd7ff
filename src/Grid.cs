/// <summary>
/// A row and column pair compared by value; its hash nRow × 1000 + nCol gives (3, 7) 3007 and stays
/// distinct while nCol is 0 to 999.
/// </summary>
public struct Grid
{
	public int nRow;
	public int nCol;

	public Grid(int row, int col)
	{
		nRow = row;
		nCol = col;
	}

	public override bool Equals(object other)
	{
		if (!(other is Grid))
			return false;
		return this == (Grid)other;
	}

	public override int GetHashCode()
	{
		return nRow * 1000 + nCol;
	}

	public static bool operator ==(Grid a, Grid b)
	{
		return a.nRow == b.nRow && a.nCol == b.nCol;
	}

	public static bool operator !=(Grid a, Grid b)
	{
		return !(a == b);
	}
}

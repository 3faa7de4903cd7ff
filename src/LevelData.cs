/*
 * Two plain level data types: Across, a pair of grids that compare by value, and LEVELDROPPARAM, a
 * bag of per-level numbers and probabilities with two six-slot float arrays.
 */
using System;


public class Across
{
    public Grid startGrid;
    public Grid endGrid;

    /// <summary>
    /// Both ends start at (-1, -1) until they are set.
    /// </summary>
    public Across()
    {
        startGrid = new Grid(-1, -1);
        endGrid = new Grid(-1, -1);
    }

    public override bool Equals(object other) 
    {
        if(!(other is Across))
           return false;

        Across a = other as Across;
        return a.startGrid == startGrid && a.endGrid == endGrid;
    }

    public override int GetHashCode()
    {
        // Mixes the two grid hashes with factor 31, so swapping start and end usually changes the
        // hash.
        return startGrid.GetHashCode() * 31 + endGrid.GetHashCode();
    }

    /// <summary>
    /// A null left side equals only a null right side; otherwise Equals decides, and it returns
    /// false for a null or non-Across right side.
    /// </summary>
    public static bool operator ==(Across a, Across b)
    {
        if (ReferenceEquals(a, null))
            return ReferenceEquals(b, null);
        return a.Equals(b);
    }

    public static bool operator != (Across a, Across b)
    {
        return !(a == b);
    }
}

public class LEVELDROPPARAM
{
    public int nLevelID;
    public int nMoves;
    public int nGuides;
    public float fBirdProb;
    public float fNutProb;
    public float fStar1Score;
    public float fStar2Score;
    public float fStar3Score;
    public float fTotalScore;
    public float fNut1Prob;
    public float fNut2Prob;
    public float[] fElemProb = new float[6];
    public float[] fElemBirdProb = new float[6];
}

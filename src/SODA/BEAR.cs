/*
 * One bear's size in cells, its covered grids, centre point and found flag.
 */
using System.Collections.Generic;

namespace SODA
{
	public struct BEAR {
		public int width;
		public int height;
		public List<Grid> useGrids;
		public bool bFindFlag;
		public float fCenterCol;
		public float fCenterRow;
	}
}

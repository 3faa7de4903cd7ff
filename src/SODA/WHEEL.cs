using System.Collections.Generic;

namespace SODA
{
	// useGrids: top-left, top-right, bottom-left, bottom-right; the wheel tile sits on useGrids[0]
	public struct WHEEL {
		public List<Grid> useGrids;
	}
}

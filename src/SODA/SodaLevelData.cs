/*
 * Serializable level layouts: a level holds its map size and named layers, each a list of tiles
 * placed by row, column and tag; the multi-level form holds several such boards as sub-levels.
 */
using System;
using System.Collections.Generic;

namespace SODA
{
	// level files (Resources/levels/*.bytes) are these objects written with BinaryFormatter
	[Serializable]
	public class TileParam
	{
		public int nRow;
		public int nCol;
		public string strTag;
		public int nFallIndex;
	}

	[Serializable]
	public class LayerData
	{
		public string strLayerName;
		/// <summary>
		/// Initialised empty so a freshly built layer can be filled without a null check.
		/// </summary>
		public List<TileParam> listTileParam = new List<TileParam>();
	}

	[Serializable]
	public class LevelData
	{
		public int nVersion;
		public int nLevelID;
		public int nMapSizex;
		public int nMapSizey;
		public List<LayerData> listLayerData = new List<LayerData>();
	}

	[Serializable]
	public class SubLevelData
	{
		public int nMapSizex;
		public int nMapSizey;
		public List<LayerData> listLayerData = new List<LayerData>();
	}

	[Serializable]
	public class LevelDataMultiLevel
	{
		public int nVersion;
		public int nLevelID;
		public List<SubLevelData> listSubLevelData = new List<SubLevelData>();
	}
}

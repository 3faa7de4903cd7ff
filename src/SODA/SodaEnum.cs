namespace SODA
{
	public enum enumTILETYPE
	{
		TileType_NULL,
		ENUMTILETYPE_NULL = TileType_NULL,
		TileType_ELEM,
		TileType_NET,
		TileType_NETTERRAIN,
		TileType_COC,
		TileType_COOKIE,
		TileType_ICE,
		TileType_TRANCE,
		TileType_BUBBLE,
	}

	public enum enumPROPTYPE
	{
		PropType_NULL,
		PropType_FISH,
		PropType_4V,
		PropType_4H,
		PropType_T,
		PropType_2T,
		PropType_5,
		PropType_OTHER,
	}

	public enum enumDropDir
	{
		DropDir_NULL,
		DropDir_TB,
		DropDir_BT,
		DropDir_LR,
		DropDir_RL,
	}

	public enum enumGameStatus
	{
		STATUS_RUNNING,
		STATUS_OVER_MICERUNAWAY,
		STATUS_OVER_OUTMOVE,	// OutMove (or the mice panel) is shown: no input until add5MovesPlayOn
		STATUS_OVER_WIN,
	}

	// bits of Tile.m_nRemoveType: which neighbours a removed elem damages (a plain 3-match sets all four: 4369)
	public enum enumCocRemoveType
	{
		typeCoc = 0x1,
	}

	public enum enumTransRemoveType
	{
		typeTrans = 0x10,
	}

	public enum enumCookieRemoveType
	{
		typeCookie = 0x100,
	}

	public enum enumBalloonRemoveType
	{
		typeBalloon = 0x1000,
	}

	public enum enumREMOVETYPE
	{
		RemoveType_5 = 0x1111,
	}
}

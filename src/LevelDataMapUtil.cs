/*
 * Sets up a match-style level board at scene start and then answers questions about the level's
 * goals while it is played. Start picks a level ID, loads its binary level asset, and builds one
 * or more TileMap children ("Tile Map", "Tile Map1", …) with their layers and tiles. It fills
 * empty cells with random pieces and totals the goal counts of every sub-level. It then activates
 * sub-level 0, and playNextSubLevel slides in the next one. The static instance, m_curTileMap,
 * m_targetParams and m_targetInfoList are shared state that the goal queries read and that
 * addCollectTargetNum updates.
 */
using UnityEngine;
using System.Collections.Generic;
using SODA;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

public class LevelDataMapUtil : MonoBehaviour
{
	public GameObject m_objEffectDir;
	public Material m_customSpriteMaterial;
	public Material m_customSpriteMaskMaterial;
	public Material m_spriteDefaultMaterial;
	public GameSceneUIScript m_GameSceneUI;
	public Canvas m_CanvasRender;
	public TileSetManager m_tileSetManager;
	public int m_nLevelID;
	public TileMap m_curTileMap;
	public int m_nCurMapIndex;
	public int m_nCurMoves;

	/// <summary>
	/// Holds exactly 16 sprites set in the inspector; Start indexes all 16 and keys them by sprite
	/// name into m_dictCellMapSprites, so a null slot or two sprites with the same name throw
	/// there.
	/// </summary>
	public Sprite[] m_cellMapSprites = new Sprite[16];
	public Dictionary<string,Sprite> m_dictCellMapSprites = new Dictionary<string, Sprite>();

	/// <summary>
	/// Number of sub-level boards in the loaded level: 1 for single-board data, otherwise the
	/// sub-level count from multi-level data. playNextSubLevel, initRunTileMap and
	/// isSubLevelTargetCompleted all loop or stop on it.
	/// </summary>
	public int m_nTotalSubLevelNum = 1;
	public bool m_bWaitingPlayNextSubLevel;
	/// <summary>
	/// Set when playNextSubLevel starts sliding boards and cleared by initRunTileMap once the new
	/// board is live, so it is true only while a switch is in progress.
	/// </summary>
	public bool m_bSwitchSubLevelFlag;
	/// <summary>
	/// One entry per goal key, shared by all sub-levels; entries are created once and their counts
	/// grow as more sub-levels are scanned or pieces are collected.
	/// </summary>
	public List<TargetInfo> m_targetInfoList = new List<TargetInfo>();
	public TARGETPARAMS m_targetParams = new TARGETPARAMS();

	/// <summary>
	/// The first instance that wakes up is kept; a later one leaves it as is but still writes the
	/// Config values below.
	/// </summary>
	public static LevelDataMapUtil instance = null;
	//------------------------------------------------
	public void Awake()
	{
		if (instance == null){
			instance = this;
		}

		Config.ScreenWidthUnit = 9.4f;
		Config.EDITOR_FLAG = false;
	}

	void Start ()
	{
		// Creates an empty child object named "effectDir" under this board.
		m_objEffectDir = new GameObject();
		m_objEffectDir.transform.SetParent(this.transform);
		m_objEffectDir.name = "effectDir";

		// The two custom materials get their shaders assigned by name right after loading.
		m_customSpriteMaterial = Resources.Load("Materials/customSprite") as Material;
		m_customSpriteMaterial.shader = Shader.Find("Custom/Sprite");
		m_customSpriteMaskMaterial = Resources.Load("Materials/customSpriteMask") as Material;
		m_customSpriteMaskMaterial.shader = Shader.Find("Custom/SpriteMask");
		m_spriteDefaultMaterial = Resources.Load("Materials/ui_default") as Material;

		LoadTileSetManager();

		GameObject objCanvas = GameObject.Find("Canvas");
		m_GameSceneUI = objCanvas.GetComponent<GameSceneUIScript>();
		m_CanvasRender = objCanvas.GetComponent<Canvas>();

		// Builds the name lookup from the fixed 16-entry sprite array; Dictionary.Add throws on a
		// repeated name.
		for (int i = 0; i < 16; i++)
		{
			m_dictCellMapSprites.Add(m_cellMapSprites[i].name, m_cellMapSprites[i]);
		}

		// Level fallback: with EMILYFLAG on and RELEASE_VERSION off, level 5 is tried as 204, then
		// 5, then 1. Otherwise level 5 is tried as 5 and then 1. Level 1 is not retried when it
		// was already the second attempt.
		int nLevelID = RamData.level;
		if (Config.EMILYFLAG && !Config.RELEASE_VERSION) {
			nLevelID += 199;
		}

		bool bCreateOk = InitCreate(nLevelID);
		if (!bCreateOk) 
		{
			if (Config.EMILYFLAG && !Config.RELEASE_VERSION) {
				nLevelID -= 199;
			}else {
				nLevelID = 1;
			}
			bCreateOk = InitCreate(nLevelID);
			if (!bCreateOk && nLevelID != 1){
				nLevelID = 1;
				InitCreate(nLevelID);
			}
		}
		m_nLevelID = nLevelID;

		//init XML Param
		LevelDropParamLoader.getInstance().initBaseDropElemProp(nLevelID);
		// Scans every sub-level first so goal totals cover all boards. It leaves m_curTileMap on
		// the last board, and the following initRunTileMap(0) resets it to the first board.
		initLevelAllMapParams();
		m_nCurMapIndex = 0;
		initRunTileMap(m_nCurMapIndex);

		LEVELTARGETINFO levelTargetInfo = null;
		var bIsLevelTargetInfoOk = LevelTargetInfoLoader.getInstance().m_mapLevelTargetInfos.ContainsKey(nLevelID);
		if (bIsLevelTargetInfoOk){
			levelTargetInfo = LevelTargetInfoLoader.getInstance().m_mapLevelTargetInfos[nLevelID];
		}

		LEVELDROPPARAM moveParam = null;
		var bIsDropParamOk = LevelDropParamLoader.getInstance().m_mapLevelDropParams.ContainsKey(nLevelID);
		if (bIsDropParamOk){
			moveParam = LevelDropParamLoader.getInstance().m_mapLevelDropParams[nLevelID];
		}

		// Hands the level's move limit from the drop parameters to the UI.
		m_GameSceneUI.moveCount = moveParam.nMoves;
		
		// Reserves LeanTween capacity for up to 1000 simultaneous tweens, enough for the
		// board-slide tweens in playNextSubLevel and any others.
		LeanTween.init(1000);
	}

	void Update ()
	{
	}

	/// <summary>
	/// Returns true when a level asset was found and deserialized as either format. One of the
	/// level's name variants is chosen at random, so the same ID can give different layouts between
	/// runs. It also logs a "startLevel_any" analytics event on every attempt, including failed
	/// ones.
	/// </summary>
	bool InitCreate(int nLevelID)
	{
		Util.FLURRYPARAM param;

		// startLevel_any
		param = new Util.FLURRYPARAM();
		param.reset();
		param.nGameLevelID = nLevelID;
		Util.setFlurryInfo("startLevel_any", param);

		List<string> levelNames = Util.getLevelNamesByLevelID(nLevelID);
		int nlevelCount = levelNames.Count;
		int rand = UnityEngine.Random.Range(0, nlevelCount);
		string levelName = levelNames[rand];

		var bf = new BinaryFormatter();
		// A missing resource yields null, which is the only case reported back as false before
		// deserializing.
		var dataObj = (TextAsset)Resources.Load("levels/" + levelName);
		if (dataObj == null) {
			return false;
		}
		Stream stream = new MemoryStream(dataObj.bytes);
		// -----------------------
		LevelData data = bf.Deserialize(stream) as SODA.LevelData;
		if (data != null) {
			ParseLevelDataVersion1(ref data);
			return true;
		}
		
		// The first Deserialize call has moved the stream past the object, so it is rewound before
		// reading the data again as the multi-board format.
		stream.Seek(0, SeekOrigin.Begin);
		LevelDataMultiLevel dataMulti = bf.Deserialize(stream) as SODA.LevelDataMultiLevel;
		if (dataMulti != null) {
			ParseLevelDataMultiLevel(ref dataMulti);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Builds the single "Tile Map" child from single-board data. Each stored tile param becomes a
	/// tile object placed at its grid position in the layer of the same name. If that child is
	/// missing, it logs and builds nothing.
	/// </summary>
	void ParseLevelDataVersion1(ref LevelData data)
	{
		m_nTotalSubLevelNum = 1;
		int version = data.nVersion;
		int levelID = data.nLevelID;
		Transform trans = transform.FindChild("Tile Map");
		if(trans == null)
		{
			CookieLog.Log("--- error! --- ParseLevelDataVersion1() -- transform.FindChild(Tile Map)==null");
			return;
		}
		TileMap tileMap = trans.gameObject.GetComponent<TileMap>();
		// Layer and tile helpers in SodaUtil take no map argument, so the map is handed to
		// InitTileMapInstance before they are used.
		SodaUtil.InitTileMapInstance(tileMap);
		tileMap.MapSize = new Vector2(data.nMapSizex, data.nMapSizey);
		tileMap.TileSize = new Vector2(1,1);
		tileMap.TileLayers = new List<TileLayer>();
		for (int i = 0; i < data.listLayerData.Count; i++) { 
			string layerName = data.listLayerData[i].strLayerName;
			TileLayer layer = SodaUtil.CreateLayer(tileMap);
			layer.gameObject.hideFlags = HideFlags.HideInHierarchy;
			layer.gameObject.name = layerName;
			tileMap.TileLayers.Add(layer);
			// Layers are reachable both in list order and by name, so a level with two layers of
			// the same name makes this Add throw.
			tileMap.m_dictTileLayers.Add(layerName, layer);
			List<TileParam> tileParamList = data.listLayerData[i].listTileParam;
			for (int k = 0; k < tileParamList.Count; k++) {
				TileParam param = tileParamList[k];
				int nRow = param.nRow;
				int nCol = param.nCol;
				string strTag = param.strTag;
				// Tiles are stored row-major; on a 9-wide map, row 2 column 3 lands at index 2*9+3
				// = 21.
				int index = (int)(nRow*tileMap.MapSize.x+nCol);
				Tile tile = SodaUtil.getTileByTag(strTag);
				if (tile == null){
					CookieLog.Log("-------InitCreate--error!!-------");
				}
				tile.name = "Tile_" + nCol + "_" + nRow;
				tile.m_nFallIndex = param.nFallIndex;
				tile.m_nRow = nRow;
				tile.m_nCol = nCol;
				// The direction tag is cleared here and filled in later by initTileMapElem from
				// the dir layer.
				tile.m_dirTag = string.Empty;
				Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(nCol, nRow));
				tile.transform.position = pos;
				layer.Tiles[index] = tile;
				// Nut tiles are counted per board as they are placed.
				if (strTag == "nut1"){
					tileMap.m_nCurLevelNut1 += 1;
				}
				if (strTag == "nut2"){
					tileMap.m_nCurLevelNut2 += 1;
				}
			}
			// The layer's sorting layer takes the layer's own name, so level layer names have to
			// match the project's sorting layers.
			layer.SortingLayer = layerName;
		}
	}

	/// <summary>
	/// Same tile building as the single-board parser, repeated per sub-level. Sub-level 0 uses
	/// child "Tile Map" and sub-level n uses "Tile Map" + n. Each board records its sub-level
	/// index, and a missing child stops the loop with later boards left unbuilt.
	/// </summary>
	void ParseLevelDataMultiLevel (ref LevelDataMultiLevel data)
	{
		int version = data.nVersion;
		int levelID = data.nLevelID;
		List<SubLevelData> listSubLevelData = data.listSubLevelData;
		int totalLevelNum = listSubLevelData.Count;
		// Set before the loop so the sub-level count is in place even if building stops early.
		m_nTotalSubLevelNum = totalLevelNum;

		for (int subIndex = 0; subIndex < totalLevelNum; subIndex++)
		{
			SubLevelData sublevelData = listSubLevelData[subIndex];
			string strTileMapName = "Tile Map";
			if (subIndex > 0) {
				strTileMapName += subIndex.ToString();
			}
			Transform trans = transform.FindChild(strTileMapName);
			if(trans == null)
			{
				CookieLog.Log("--- error! --- ParseLevelDataMultiLevel() -- transform.FindChild(Tile Map)==null");
				return;
			}
			TileMap tileMap = trans.gameObject.GetComponent<TileMap>();
			SodaUtil.InitTileMapInstance(tileMap);
			tileMap.m_nSubLevelIndex = subIndex;
			tileMap.MapSize = new Vector2(sublevelData.nMapSizex, sublevelData.nMapSizey);
			tileMap.TileSize = new Vector2(1,1);
			tileMap.TileLayers = new List<TileLayer>();
			for (int i = 0; i < sublevelData.listLayerData.Count; i++) { 
				string layerName = sublevelData.listLayerData[i].strLayerName;
				TileLayer layer = SodaUtil.CreateLayer(tileMap);
				layer.gameObject.hideFlags = HideFlags.HideInHierarchy;
				layer.gameObject.name = layerName;
				tileMap.TileLayers.Add(layer);
				tileMap.m_dictTileLayers.Add(layerName, layer);
				List<TileParam> tileParamList = sublevelData.listLayerData[i].listTileParam;
				for (int k = 0; k < tileParamList.Count; k++) {
					TileParam param = tileParamList[k];
					int nRow = param.nRow;
					int nCol = param.nCol;
					string strTag = param.strTag;
					int index = (int)(nRow*tileMap.MapSize.x+nCol);
					Tile tile = SodaUtil.getTileByTag(strTag);
					if (tile == null){
						CookieLog.Log("-------InitCreate--error!!-------" + strTag);
					}
					tile.name = "Tile_" + nCol + "_" + nRow;
					tile.m_nFallIndex = param.nFallIndex;
					tile.m_nRow = nRow;
					tile.m_nCol = nCol;
					tile.m_dirTag = string.Empty;
					Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(nCol, nRow));
					tile.transform.position = pos;
					layer.Tiles[index] = tile;
					if (strTag == "nut1"){
						tileMap.m_nCurLevelNut1 += 1;
					}
					if (strTag == "nut2"){
						tileMap.m_nCurLevelNut2 += 1;
					}
				}
				layer.SortingLayer = layerName;
			}
		}
	}

	/// <summary>
	/// Does nothing for single-board levels or when the last board is already active. Otherwise it
	/// advances the index and moves the old board to x = -15 while the next one moves to the
	/// origin, both over 2 seconds. The next board becomes live only when its tween completes.
	/// </summary>
	public void playNextSubLevel()
	{
		if (m_nTotalSubLevelNum < 2) {
			return;
		}
		if (m_nCurMapIndex == m_nTotalSubLevelNum-1) {
			return;
		}

		m_nCurMapIndex += 1;
		m_bSwitchSubLevelFlag = true;

		string strTileMapName = "Tile Map" + m_nCurMapIndex.ToString();
		string strLastTileMapName = "Tile Map";
		// Board 0's child has no numeric suffix, so index 1 pairs "Tile Map1" with "Tile Map", and
		// index 2 pairs "Tile Map2" with "Tile Map1".
		if (m_nCurMapIndex > 1) {
			strLastTileMapName += (m_nCurMapIndex-1).ToString();
		}

		Transform trans = transform.FindChild(strLastTileMapName);
		Transform transNext = transform.FindChild(strTileMapName);
		// The incoming board becomes the current map and is made visible at once, so it is seen
		// while it slides in.
		m_curTileMap = transNext.gameObject.GetComponent<TileMap>();
		SodaUtil.InitTileMapInstance(m_curTileMap);
		transNext.gameObject.SetActive(true);

		LTDescr d = LeanTween.move(trans.gameObject, new Vector2(-15f, 0f), 2.0f);
		LTDescr d2 = LeanTween.move(transNext.gameObject, new Vector2(0f, 0f), 2.0f);
		d2.setOnComplete(() => {
			initRunTileMap(m_nCurMapIndex);
		});
	}

	/// <summary>
	/// Walks boards in order up to the requested one. The board just before it has its elemBear
	/// tiles destroyed and is hidden. The requested board is moved to the origin, made current and
	/// initialised. The loop returns there, so boards after it are left untouched.
	/// </summary>
	void initRunTileMap(int nCurMapIndex)
	{
		m_bSwitchSubLevelFlag = false;
		for (int subIndex = 0; subIndex < m_nTotalSubLevelNum; subIndex++)
		{
			string strTileMapName = "Tile Map";
			if (subIndex > 0) {
				strTileMapName += subIndex.ToString();
			}
			Transform trans = transform.FindChild(strTileMapName);
			if(trans == null)
			{
				CookieLog.Log("--- error! --- setRunTileMap() -- transform.FindChild(Tile Map)==null");
				return;
			}
			TileMap tileMap = trans.gameObject.GetComponent<TileMap>();
			if (subIndex == nCurMapIndex) {
				trans.gameObject.transform.position = new Vector3(0, 0, 0);
				m_curTileMap = tileMap;
				SodaUtil.InitTileMapInstance(m_curTileMap);
				trans.gameObject.SetActive(true);
				tileMap.m_nSubLevelIndex = subIndex;
				tileMap.initTileMap();
				// The move count is taken from the level's drop parameters only when the first
				// board starts; later boards keep the running count.
				if (nCurMapIndex == 0) {
					LEVELDROPPARAM moveParam = LevelDropParamLoader.getInstance().getDropParamByLevelID(m_nLevelID);
					m_nCurMoves = moveParam.nMoves;
				}
				return;
			}else {
				if (subIndex == (nCurMapIndex-1)) {
					//clearElemBear layer
					SodaUtil.InitTileMapInstance(tileMap);
					TileLayer elemBearLayer = SodaUtil.getLayerByName("elemBear");
					// Last cell index, so the inclusive loop covers every cell; a 9x9 board gives
					// 80.
					int nMapSizeInt = (int)(tileMap.MapSize.x*tileMap.MapSize.y - 1);
					for (int nRow = 0; nRow <= nMapSizeInt; nRow++)
					{
						Tile tile = elemBearLayer.Tiles[nRow];
						if (tile == null) {
							continue;
						}
						Object.DestroyObject(tile.gameObject);
						tile = null;
					}
					trans.gameObject.SetActive(false);
					tileMap.gameObject.SetActive(false);
				}
			}
		}
	}
	
	/// <summary>
	/// Runs element and goal setup for every sub-level in order. Each board is made current so the
	/// SodaUtil layer lookups inside act on it. It stops at the first missing child.
	/// </summary>
	void initLevelAllMapParams()
	{
		for (int subIndex = 0; subIndex < m_nTotalSubLevelNum; subIndex++)
		{
			string strTileMapName = "Tile Map";
			if (subIndex > 0) {
				strTileMapName += subIndex.ToString();
			}
			Transform trans = transform.FindChild(strTileMapName);
			if(trans == null)
			{
				CookieLog.Log("--- error! --- initLevelAllMapElems() -- transform.FindChild(Tile Map)==null");
				return;
			}
			TileMap tileMap = trans.gameObject.GetComponent<TileMap>();
			SodaUtil.InitTileMapInstance(tileMap);
			m_curTileMap = tileMap;
			initTileMapElem(ref tileMap);
			initTargetParams(ref tileMap, subIndex);
		}
	}

	/// <summary>
	/// Prepares a freshly built board. It gives every cell a direction tile and groups those by
	/// tag, sorting each group by fall order. It fills empty cells with random pieces that start
	/// with no match and labels special pieces from their tags. It starts idle animations, then
	/// sets up the meta layer and hides it along with the dir layer.
	/// </summary>
	void initTileMapElem(ref TileMap tileMap)
	{
		Tile tile;

		TileLayer dirLayer = SodaUtil.getLayerByName("dir");
		if (dirLayer == null) {
			return;
		}
		TileLayer elemLayer = SodaUtil.getLayerByName("elem");
		if (elemLayer == null) {
			return;
		}
		
		// Cell index is MapSize.x * row + column, the same row-major order the parsers use.
		for (int x = 0; x < tileMap.MapSize.x; x++) {
			for (int y = 0; y < tileMap.MapSize.y; y++) {
				int nTileIndex = (int)(tileMap.MapSize.x*y+x);
				tile = dirLayer.Tiles[nTileIndex];
				string strDirTag = string.Empty;
				// A cell without a direction tile gets one tagged by its 1-based column: column 0
				// gets "dir1" and column 4 gets "dir5".
				if (tile == null) {
					strDirTag = string.Format("dir{0}", x+1);
					tile = SodaUtil.getTileByTag(strDirTag);
					tile.m_nRow = y;
					tile.m_nCol = x;
					tile.m_dirTag = strDirTag;
					Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(x, y));
					tile.transform.position = pos;
					dirLayer.Tiles[nTileIndex] = tile;
				}

				// The stored direction tag is taken from the GameObject's Unity tag, so the tag on
				// the tile prefab decides the group.
				tile.m_dirTag = tile.gameObject.tag;

				Tile elemTile = elemLayer.Tiles[nTileIndex];
				if (elemTile != null) {
					// Any piece already in the cell inherits the cell's direction tag.
					elemTile.m_dirTag = tile.m_dirTag;
				}

				// Groups direction tiles by tag; the first tile of a new tag creates the list.
				if (tileMap.m_dictTilesDir.ContainsKey(tile.m_dirTag)) {
					tileMap.m_dictTilesDir[tile.m_dirTag].Add(tile);
				}else {
					List<Tile> listTemp = new List<Tile>();
					listTemp.Add(tile);
					tileMap.m_dictTilesDir.Add(tile.m_strTag, listTemp);
				}
			}
		}

		//对一组列进行排序
		int dirGroupCount = tileMap.m_dictTilesDir.Count;
		foreach (string strDirName in tileMap.m_dictTilesDir.Keys) {
			List<Tile> dictValue = tileMap.m_dictTilesDir[strDirName];
			// Orders each group by fall index ascending; ties go to the higher column first. Two
			// tiles with fall index 2 in columns 1 and 3 sort as column 3, then column 1.
			dictValue.Sort(delegate (Tile p1, Tile p2) {
				int ret = p1.m_nFallIndex.CompareTo(p2.m_nFallIndex);
				if(ret == 0) {
					return p2.m_nCol.CompareTo(p1.m_nCol);
				} else {
					return ret; 
				}
			});
		}

		// Filling runs after the direction groups exist because each new piece copies the
		// direction tag of its cell.
		AutoFillElemGrid(ref tileMap);
		
		//重新刷一遍col row属性
		for (int i = 0; i < tileMap.MapSize.x; i++) {
			for (int k = 0; k < tileMap.MapSize.y; k++) {
				int nIndex = (int)(tileMap.MapSize.x*k+i);
				Tile elemTile = elemLayer.Tiles[nIndex];
				if (elemTile != null) {
					elemTile.m_nRow = k;
					elemTile.m_nCol = i;
					string strName = elemTile.gameObject.tag;
					// Checks run in this order and the first hit wins, so a tag containing both
					// "_T" and "_5" is classed as PropType_T, and a tag with none of them gets
					// PropType_NULL.
					if (strName.Contains("_fish")) {
						elemTile.m_enumPropType = enumPROPTYPE.PropType_FISH;
					}else if (strName.Contains("_4V")) {
						elemTile.m_enumPropType = enumPROPTYPE.PropType_4V;
					}else if (strName.Contains("_4H")) {
						elemTile.m_enumPropType = enumPROPTYPE.PropType_4H;
					}else if (strName.Contains("_T")) {
						elemTile.m_enumPropType = enumPROPTYPE.PropType_T;
					}else if (strName.Contains("_5")) {
						elemTile.m_enumPropType = enumPROPTYPE.PropType_5;
					}else {
						elemTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					}
				}
				Tile dir = dirLayer.Tiles[nIndex];
				if (dir != null) {
					dir.m_nRow = k;
					dir.m_nCol = i;
				}
			}
		}

		for (int i = 0; i < tileMap.MapSize.x; i++) {
			for (int k = 0; k < tileMap.MapSize.y; k++) {
				int nIndex = (int)(tileMap.MapSize.x*k+i);
				tile = elemLayer.Tiles[nIndex];
				if (tile == null) {
					continue;
				}
				if (!tile.isGingerman()) {
					continue;
				}
				tile.playGingermanBreath();
			}
		}

		for (int i = 0; i < tileMap.MapSize.x; i++) {
			for (int k = 0; k < tileMap.MapSize.y; k++) {
				int nIndex = (int)(tileMap.MapSize.x*k+i);
				tile = elemLayer.Tiles[nIndex];
				if (tile == null) {
					continue;
				}
				tile.play5Elementbreath();
			}
		}

		// Bear-element idle animation runs on the separate elemBear layer rather than the elem
		// layer.
		TileLayer elemBearLayer = SodaUtil.getLayerByName("elemBear");
		for (int i = 0; i < tileMap.MapSize.x; i++) {
			for (int k = 0; k < tileMap.MapSize.y; k++) {
				int nIndex = (int)(tileMap.MapSize.x*k+i);
				tile = elemBearLayer.Tiles[nIndex];
				if (tile == null) {
					continue;
				}
				tile.playElemBearbreath();
			}
		}

		//init meta
		tileMap.InitMetaCellMap();
		tileMap.hideMetaAndDirLayer();

		// display grid dir tip
		bool bIsNeedDirTip = Util.isNeedDirTip(m_nLevelID);
		if(bIsNeedDirTip)
		{
			gameObject.AddComponent(typeof(GridDirObj));	// Add Component
		}
	}

	/// <summary>
	/// Fills cells of the elem layer with random pieces so the board starts without a ready match.
	/// Cells marked in the noInit layer are skipped, as are cells SodaUtil.isNeedFillGrid rejects.
	/// The direction tile of each filled cell supplies the piece's direction tag.
	/// </summary>
	void AutoFillElemGrid(ref TileMap tileMap)
	{
		TileLayer elemLayer = SodaUtil.getLayerByName("elem");
		TileLayer dirLayer = SodaUtil.getLayerByName("dir");
		TileLayer metaLayer = SodaUtil.getLayerByName("meta");
		TileLayer noInitLayer = SodaUtil.getLayerByName("noInit");

		Tile tile;
		for (int x = 0; x < tileMap.MapSize.x; x++) {
			for (int y = 0; y < tileMap.MapSize.y; y++) {
				int nTileIndex = (int)(tileMap.MapSize.x*y+x);
				// The noInit layer is optional; when the board has none, every cell goes on to the
				// fill check.
				if (noInitLayer != null && noInitLayer.Tiles[nTileIndex] != null) {
					continue;
				}
				bool bOk = SodaUtil.isNeedFillGrid(y, x);
				if (!bOk) {
					continue;
				}
				bool canMatch3 = false;
				// The candidate is put in its cell before isCanMatch3 checks it. If that reports a
				// match, the candidate is destroyed and the cell emptied, so each retry starts
				// from an empty cell, and the loop repeats until a piece fits.
				do {
					string strDirTag = dirLayer.Tiles[nTileIndex].tag;
					string strName = "";
					tile = SodaUtil.getRandomTile(out strName);

					tile.m_nRow = y;
					tile.m_nCol = x;
					tile.m_dirTag = strDirTag;
					Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(x, y));
					tile.transform.position = pos;
					elemLayer.Tiles[nTileIndex] = tile;
					//判断3消
					canMatch3 = tileMap.isCanMatch3(tile);
					if (canMatch3) {
						Object.DestroyObject(tile.gameObject);
						elemLayer.Tiles[nTileIndex] = null;
					}
				}while(canMatch3);
			}
		}
	}

	/// <summary>
	/// Adds this board's goal counts to the level-wide totals. For layer-based goals it counts
	/// matching tiles with getTargetNums and adds them to both m_targetParams and the list entry.
	/// With 4 nets on board 0 and 3 on board 1, nMaxNet and the "net" entry reach 7. It finishes by
	/// pushing the list to the UI.
	/// </summary>
	void initTargetParams(ref TileMap tileMap, int nSubLevelIndex)
	{
		bool bIsLevelTargetInfoOk = LevelTargetInfoLoader.getInstance().m_mapLevelTargetInfos.ContainsKey(m_nLevelID);
		if (bIsLevelTargetInfoOk){
			LEVELTARGETINFO levelTargetInfo = LevelTargetInfoLoader.getInstance().m_mapLevelTargetInfos[m_nLevelID];
			if (levelTargetInfo.bNet)
			{
				TileLayer layerNet = SodaUtil.getLayerByName("net");
				int nTargetNums = tileMap.getTargetNums(layerNet, "net");
				m_targetParams.nMaxNet += nTargetNums;
				TargetInfo info = new TargetInfo();
				// The found entry is the list's own object, so raising targetCount on it raises
				// the count the list shows; the new TargetInfo is only used when the key is
				// absent.
				bool bOk = isTargetInfoInList("net", ref info);
				if (bOk) {
					info.targetCount += nTargetNums;
				}else {
					info.key = "net";
					info.targetImagePath = "ui/icon/irontrap_target";
					info.targetCount = nTargetNums;
					info.collectCount = 0;
					m_targetInfoList.Add(info);
				}
			}
			if (levelTargetInfo.bNetTerrain)
			{
				TileLayer layerNetTerrain = SodaUtil.getLayerByName("netTerrain");
				int nTargetNums = tileMap.getTargetNums(layerNetTerrain, "netTerrain");
				m_targetParams.nMaxNetTerrain += nTargetNums;
				TargetInfo info = new TargetInfo();
				bool bOk = isTargetInfoInList("netTerrain", ref info);
				if (bOk) {
					info.targetCount += nTargetNums;
				}else {
					info.key = "netTerrain";
					info.targetImagePath = "ui/icon/bubblegum_target";
					info.targetCount = nTargetNums;
					info.collectCount = 0;
					m_targetInfoList.Add(info);
				}
			}
            if (levelTargetInfo.bBear)
            {
				TileLayer layerBear = SodaUtil.getLayerByName("bear");
				int nTargetNums = tileMap.getTargetNums(layerBear, "bear");
				m_targetParams.nMaxBear += nTargetNums;
				TargetInfo info = new TargetInfo();
				bool bOk = isTargetInfoInList("bear", ref info);
				if (bOk) {
					info.targetCount += nTargetNums;
				}else {
					info.key = "bear";
					info.targetImagePath = "ui/icon/rabbit_target";
					info.targetCount = nTargetNums;
					info.collectCount = 0;
					m_targetInfoList.Add(info);
				}
            }
            if (levelTargetInfo.bElembear)
            {
				TileLayer elemBearLayer = SodaUtil.getLayerByName("elemBear");
				int nTargetNums = tileMap.getTargetNums(elemBearLayer, "elemBear");
				m_targetParams.nMaxElemBear += nTargetNums;
				TargetInfo info = new TargetInfo();
				bool bOk = isTargetInfoInList("elemBear", ref info);
				if (bOk) {
					info.targetCount += nTargetNums;
				}else {
					info.key = "elemBear";
					info.targetImagePath = "ui/icon/elembear_target";
					info.targetCount = nTargetNums;
					info.collectCount = 0;
					m_targetInfoList.Add(info);
				}
			}
			// Black and white coc goals are both counted in the "coc" layer, told apart by the
			// tags "blackcoc" and "coc".
			if (levelTargetInfo.bCocBlack)
			{
				TileLayer cocLayer = SodaUtil.getLayerByName("coc");
				int nTargetNums = tileMap.getTargetNums(cocLayer, "blackcoc");
				m_targetParams.nMaxCocBlack += nTargetNums;
				TargetInfo info = new TargetInfo();
				bool bOk = isTargetInfoInList("blackcoc", ref info);
				if (bOk) {
					info.targetCount += nTargetNums;
				}else {
					info.key = "blackcoc";
					info.targetImagePath = "ui/icon/blackcoc_target";
					info.targetCount = nTargetNums;
					info.collectCount = 0;
					m_targetInfoList.Add(info);
				}
			}
			if (levelTargetInfo.bCocWhite)
			{
				TileLayer cocLayer = SodaUtil.getLayerByName("coc");
				int nTargetNums = tileMap.getTargetNums(cocLayer, "coc");
				m_targetParams.nMaxCocWhite += nTargetNums;
				TargetInfo info = new TargetInfo();
				bool bOk = isTargetInfoInList("coc", ref info);
				if (bOk) {
					info.targetCount += nTargetNums;
				}else {
					info.key = "coc";
					info.targetImagePath = "ui/icon/whitecoc_target";
					info.targetCount = nTargetNums;
					info.collectCount = 0;
					m_targetInfoList.Add(info);
				}
			}
			if (levelTargetInfo.bIce)
			{
				TileLayer layerIce = SodaUtil.getLayerByName("ice");
				int nTargetNums = tileMap.getTargetNums(layerIce, "ice");
				m_targetParams.nMaxIce += nTargetNums;
				TargetInfo info = new TargetInfo();
				bool bOk = isTargetInfoInList("ice", ref info);
				if (bOk) {
					info.targetCount += nTargetNums;
				}else {
					info.key = "ice";
					info.targetImagePath = "ui/icon/ice_target";
					info.targetCount = nTargetNums;
					info.collectCount = 0;
					m_targetInfoList.Add(info);
				}
			}
			if (levelTargetInfo.bCookie)
			{
				TileLayer layer = SodaUtil.getLayerByName("cookie");
				int nTargetNums = tileMap.getTargetNums(layer, "cookie");
				m_targetParams.nMaxCookie += nTargetNums;
				TargetInfo info = new TargetInfo();
				bool bOk = isTargetInfoInList("cookie", ref info);
				if (bOk) {
					info.targetCount += nTargetNums;
				}else {
					info.key = "cookie";
					info.targetImagePath = "ui/icon/box_target";
					info.targetCount = nTargetNums;
					info.collectCount = 0;
					m_targetInfoList.Add(info);
				}
			}
			// Balloon and rainbow cake goals are counted among the pieces in the elem layer, not
			// in a layer of their own.
			if (levelTargetInfo.bBalloon)
			{
				TileLayer layer = SodaUtil.getLayerByName("elem");
				int nTargetNums = tileMap.getTargetNums(layer, "balloon");
				m_targetParams.nMaxBalloon += nTargetNums;
				TargetInfo info = new TargetInfo();
				bool bOk = isTargetInfoInList("balloon", ref info);
				if (bOk) {
					info.targetCount += nTargetNums;
				}else {
					info.key = "balloon";
					info.targetImagePath = "ui/icon/balloon_target";
					info.targetCount = nTargetNums;
					info.collectCount = 0;
					m_targetInfoList.Add(info);
				}
			}
			if (levelTargetInfo.bRainbowCake)
			{
				TileLayer layer = SodaUtil.getLayerByName("elem");
				int nTargetNums = tileMap.getTargetNums(layer, "rainbowcake");
				m_targetParams.nMaxRainbowCake += nTargetNums;
				TargetInfo info = new TargetInfo();
				bool bOk = isTargetInfoInList("rainbowcake", ref info);
				if (bOk) {
					info.targetCount += nTargetNums;
				}else {
					info.key = "rainbowcake";
					info.targetImagePath = "ui/icon/rainbowcake_target";
					info.targetCount = nTargetNums;
					info.collectCount = 0;
					m_targetInfoList.Add(info);
				}
			}
			if (levelTargetInfo.bBubble)
			{
				TileLayer layer = SodaUtil.getLayerByName("bubble");
				int nTargetNums = tileMap.getTargetNums(layer, "bubble");
				m_targetParams.nMaxBubble += nTargetNums;
				TargetInfo info = new TargetInfo();
				bool bOk = isTargetInfoInList("bubble", ref info);
				if (bOk) {
					info.targetCount += nTargetNums;
				}else {
					info.key = "bubble";
					info.targetImagePath = "ui/icon/bubble_target";
					info.targetCount = nTargetNums;
					info.collectCount = 0;
					m_targetInfoList.Add(info);
				}
			}
			if (levelTargetInfo.bJam)
			{
				TileLayer layer = SodaUtil.getLayerByName("jam");
				int nTargetNums = tileMap.getTargetNums(layer, "jam");
				m_targetParams.nMaxJam += nTargetNums;
				TargetInfo info = new TargetInfo();
				bool bOk = isTargetInfoInList("jam", ref info);
				if (bOk) {
					info.targetCount += nTargetNums;
				}else {
					info.key = "jam";
					info.targetImagePath = "ui/icon/jam_target";
					info.targetCount = nTargetNums;
					info.collectCount = 0;
					m_targetInfoList.Add(info);
				}
			}
			// Count-based goals come straight from the level info. They are assigned rather than
			// summed, and an existing entry is left unchanged, so scanning several boards does not
			// multiply them.
			if (levelTargetInfo.nNut1 > 0)
			{
				m_targetParams.nMaxNut1 = levelTargetInfo.nNut1;
				TargetInfo info = new TargetInfo();
				bool bOk = isTargetInfoInList("nut1", ref info);
				if (!bOk) {
					info.key = "nut1";
					info.targetImagePath = "ui/icon/nut1_target";
					info.targetCount = levelTargetInfo.nNut1;
					info.collectCount = 0;
					m_targetInfoList.Add(info);
				}
			}
			if (levelTargetInfo.nNut2 > 0)
			{
				m_targetParams.nMaxNut2 = levelTargetInfo.nNut2;
				TargetInfo info = new TargetInfo();
				bool bOk = isTargetInfoInList("nut2", ref info);
				if (!bOk) {
					info.key = "nut2";
					info.targetImagePath = "ui/icon/nut2_target";
					info.targetCount = levelTargetInfo.nNut2;
					info.collectCount = 0;
					m_targetInfoList.Add(info);
				}
			}
			if (levelTargetInfo.nElemBird > 0)
			{
				m_targetParams.nMaxElemBird = levelTargetInfo.nElemBird;
				TargetInfo info = new TargetInfo();
				bool bOk = isTargetInfoInList("elemBird", ref info);
				if (!bOk) {
					info.key = "elemBird";
					info.targetImagePath = "ui/icon/donut_target";
					info.targetCount = levelTargetInfo.nElemBird;
					info.collectCount = 0;
					m_targetInfoList.Add(info);
				}
			}
			if (levelTargetInfo.nElemMan > 0)
			{
				m_targetParams.nMaxElemMan = levelTargetInfo.nElemMan;
				TargetInfo info = new TargetInfo();
				bool bOk = isTargetInfoInList("elemMan", ref info);
				if (!bOk) {
					info.key = "elemMan";
					info.targetImagePath = "ui/icon/mouse_target";
					info.targetCount = levelTargetInfo.nElemMan;
					info.collectCount = 0;
					m_targetInfoList.Add(info);
				}
			}

			// The UI is refreshed after each board is scanned, so it ends up showing the totals
			// from the last pass.
			if (!Config.EDITOR_FLAG)
			{
				LevelDataMapUtil.instance.m_GameSceneUI.initTargetInfo(ref m_targetInfoList);
			}
		}
	}

	/// <summary>
	/// Reports whether the current board of a multi-board level is clear of every blocker or goal
	/// tile in seven layers. The first occupied cell gives false, and single-board levels always
	/// give false.
	/// </summary>
	public bool isSubLevelTargetCompleted()
	{
		if (m_nTotalSubLevelNum < 2) {
			return false;
		}

		TileLayer bearLayer = SodaUtil.getLayerByName("bear");
		TileLayer cocLayer = SodaUtil.getLayerByName("coc");
		TileLayer netLayer = SodaUtil.getLayerByName("net");
		TileLayer netTerrainLayer = SodaUtil.getLayerByName("netTerrain");
		TileLayer elemBearLayer = SodaUtil.getLayerByName("elemBear");
		TileLayer cookieLayer = SodaUtil.getLayerByName("cookie");
		TileLayer iceLayer = SodaUtil.getLayerByName("ice");

		// Inclusive upper bound over all cells of the current board; a 9x9 board scans indices 0
		// through 80.
		int nMapSizeInt = (int)(m_curTileMap.MapSize.x*m_curTileMap.MapSize.y - 1);
		for (int nTileIndex = 0; nTileIndex <= nMapSizeInt; nTileIndex++)
		{
			Tile bear = bearLayer.Tiles[nTileIndex];
			Tile coc = cocLayer.Tiles[nTileIndex];
			Tile net = netLayer.Tiles[nTileIndex];
			Tile netTerrain = netTerrainLayer.Tiles[nTileIndex];
			Tile elembear = elemBearLayer.Tiles[nTileIndex];
			Tile cookie = cookieLayer.Tiles[nTileIndex];
			Tile ice = iceLayer.Tiles[nTileIndex];
			
			if (bear != null || coc != null || net != null || 
			    netTerrain != null || elembear != null || cookie != null || ice != null)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Linear search by key; on a hit, info is set to the list's own entry and true is returned,
	/// otherwise info keeps the caller's value.
	/// </summary>
	bool isTargetInfoInList(string strTargetKey, ref TargetInfo info)
	{
		int nCount = m_targetInfoList.Count;
		for (int i = 0; i < nCount; i++) {
			if (m_targetInfoList[i].key == strTargetKey) {
				info = m_targetInfoList[i];
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Each goal passes when its maximum is zero or less (not used by the level) or its count has
	/// reached the maximum. The first goal that does not pass returns false; with nMaxIce 5 and
	/// nIce 3 the result is false.
	/// </summary>
	public bool isTargetFinished()
	{
		if (!(m_targetParams.nMaxBear <= 0 || m_targetParams.nBear >= m_targetParams.nMaxBear))
			return false;
		
		if (!(m_targetParams.nMaxCocBlack <= 0 || m_targetParams.nCocBlack >= m_targetParams.nMaxCocBlack))
			return false;
		
		if (!(m_targetParams.nMaxCocWhite <= 0 || m_targetParams.nCocWhite >= m_targetParams.nMaxCocWhite))
			return false;

		if (!(m_targetParams.nMaxElemBear <= 0 || m_targetParams.nElemBear >= m_targetParams.nMaxElemBear))
			return false;
		
		if (!(m_targetParams.nMaxElemBird <= 0 || m_targetParams.nElemBird >= m_targetParams.nMaxElemBird))
			return false;
		
		if (!(m_targetParams.nMaxElemMan <= 0 || m_targetParams.nElemMan >= m_targetParams.nMaxElemMan))
			return false;

		if (!(m_targetParams.nMaxIce <= 0 || m_targetParams.nIce >= m_targetParams.nMaxIce))
			return false;

		if (!(m_targetParams.nMaxNet <= 0 || m_targetParams.nNet >= m_targetParams.nMaxNet))
			return false;
		
		if (!(m_targetParams.nMaxNetTerrain <= 0 || m_targetParams.nNetTerrain >= m_targetParams.nMaxNetTerrain))
			return false;
		
		if (!(m_targetParams.nMaxNut1 <= 0 || m_targetParams.nNut1 >= m_targetParams.nMaxNut1))
			return false;
		
		if (!(m_targetParams.nMaxNut2 <= 0 || m_targetParams.nNut2 >= m_targetParams.nMaxNut2))
			return false;

		if (!(m_targetParams.nMaxCookie <= 0 || m_targetParams.nCookie >= m_targetParams.nMaxCookie))
			return false;
		
		if (!(m_targetParams.nMaxJam <= 0 || m_targetParams.nJam >= m_targetParams.nMaxJam))
			return false;
		
		if (!(m_targetParams.nMaxBalloon <= 0 || m_targetParams.nBalloon >= m_targetParams.nMaxBalloon))
			return false;
		
		if (!(m_targetParams.nMaxRainbowCake <= 0 || m_targetParams.nRainbowCake >= m_targetParams.nMaxRainbowCake))
			return false;
		
		if (!(m_targetParams.nMaxBubble <= 0 || m_targetParams.nBubble >= m_targetParams.nMaxBubble))
			return false;
		
		return true;
	}

	public void setCurCollectTargetNum(string strKey, int num, int max)
	{
	}

	/// <summary>
	/// Maps a tile tag to its goal key and adjusts the first entry with that key. A collect offset
	/// of 1 and max offset of 0 add one collected piece. A tag whose key has no entry changes
	/// nothing.
	/// </summary>
	public void addCollectTargetNum(string strTileTag, int collectOffset, int maxOffset)
	{
		//查询当前关卡是否有此元素作为目标
		string strKey = LevelTargetInfoLoader.getInstance().getTargetKeyByTag(strTileTag);
		int cnt = m_targetInfoList.Count;
		for (int i = 0; i < cnt; i++) {
			string key = m_targetInfoList[i].key;
			if (key == strKey) {
				m_targetInfoList[i].collectCount += collectOffset;
				m_targetInfoList[i].targetCount += maxOffset;
				break;
			}
		}
	}

	/// <summary>
	/// True when every goal key of the current level is met by its list entry, or when the level
	/// has no key list. A key without an entry is skipped, so it does not block completion.
	/// </summary>
	public bool isLevelTargetFinished()
	{
		List<string> keys = LevelTargetInfoLoader.getInstance().getTargetKeysByLevelID(LevelDataMapUtil.instance.m_nLevelID);
		if (keys == null) {
			return true;
		}
		int cntKeys = keys.Count;
		for (int x = 0; x < cntKeys; x++) {
			string key = keys[x];
			int cnt = m_targetInfoList.Count;
			for (int i = 0; i < cnt; i++) {
				string targetKey = m_targetInfoList[i].key;
				if (targetKey != key) {
					continue;
				}
				int nCollectCount = m_targetInfoList[i].collectCount;
				int nTargetCount = m_targetInfoList[i].targetCount;
				if (nCollectCount < nTargetCount) {
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Remaining amount for a goal key, target minus collected; 10 targeted with 4 collected gives
	/// 6, and an unknown key gives 0.
	/// </summary>
	public int getRestTargetNum(string strkey)
	{
		int ret = 0;
		int cnt = m_targetInfoList.Count;
		for (int i = 0; i < cnt; i++) {
			string key = m_targetInfoList[i].key;
			if (key == strkey) {
				ret = m_targetInfoList[i].targetCount - m_targetInfoList[i].collectCount;
				break;
			}
		}
		return ret;
	}

	/// <summary>
	/// True when the tag is a goal type for this level and its entry still needs pieces. False when
	/// the level does not target it or the goal is met. If no entry with the key exists, it still
	/// returns true.
	/// </summary>
	public bool isTargetType(string strTag)
	{
		bool bIsTargetType = LevelTargetInfoLoader.getInstance().isLevelTargetType(LevelDataMapUtil.instance.m_nLevelID, strTag);
		if (!bIsTargetType) {
			return false;
		}
		
		string strKey = LevelTargetInfoLoader.getInstance().getTargetKeyByTag(strTag);
		int cnt = m_targetInfoList.Count;
		for (int i = 0; i < cnt; i++) {
			string key = m_targetInfoList[i].key;
			if (key == strKey) {
				int nCollectCount = m_targetInfoList[i].collectCount;
				int nTargetCount = m_targetInfoList[i].targetCount;
				if (nCollectCount >= nTargetCount) {
					return false;
				}else {
					return true;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Loads the TileSetManager asset named "TileSets" from Resources and runs its
	/// ClearDeletedTextures before any boards are built.
	/// </summary>
	void LoadTileSetManager ()
	{
		m_tileSetManager = Resources.Load("TileSets", typeof(TileSetManager)) as TileSetManager;
		m_tileSetManager.ClearDeletedTextures();
	}
}

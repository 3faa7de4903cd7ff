using UnityEngine;
using SODA;

// drop-direction tips: an arrow per cell of the map being set up (added once per map, so the work is in Awake)
public class GridDirObj : MonoBehaviour
{
	void Awake()
	{
		TileMap tileMap = SodaUtil.m_tileMapInstance;
		GameObject dirTip = new GameObject("dirTip");
		dirTip.transform.SetParent(tileMap.transform);
		for (int nRow = 0; nRow < tileMap.MapSize.y; nRow++) {
			for (int nCol = 0; nCol < tileMap.MapSize.x; nCol++) {
				if (SodaUtil.isMetaGrid(nRow, nCol)) {
					continue;
				}
				enumDropDir dir = SodaUtil.getGridDropDir(nRow, nCol);
				if (dir == enumDropDir.DropDir_NULL) {
					continue;
				}
				GameObject arrow = new GameObject("Dir_" + nCol + "_" + nRow);
				arrow.transform.SetParent(dirTip.transform);
				arrow.transform.position = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(nCol, nRow));
				arrow.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("dirtip/" + dir);
			}
		}
	}
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SODA
{
	// end of a level (won, out of moves, a mouse ran away, the next sub-map) and the boosters
	public partial class TileMap
	{
		public string m_strGameItemKey;		// the booster chosen on the HUD: the next tap on a cell uses it
		BoosterEffectObj m_boosterEffect;

		// the board is stable (after the turn's own steps too)
		void checkLevelEnd()
		{
			LevelDataMapUtil util = LevelDataMapUtil.instance;
			if (isLevelQuit()) {
				return;
			}else if (m_enumGameStatus == enumGameStatus.STATUS_OVER_MICERUNAWAY) {
				m_enumGameStatus = enumGameStatus.STATUS_OVER_OUTMOVE;
				OutMoveScript.CreateAndShow(util.m_GameSceneUI.transform, getTargetsLeft(), true);
			}else if (m_enumGameStatus != enumGameStatus.STATUS_RUNNING) {
				return;
			}else if (util.isLevelTargetFinished()) {
				m_enumGameStatus = enumGameStatus.STATUS_OVER_WIN;
				StartCoroutine(playLevelWon());
			}else if (util.isSubLevelTargetCompleted() && util.m_nCurMapIndex < util.m_nTotalSubLevelNum - 1) {
				util.playNextSubLevel();
			}else if (util.m_nCurMoves <= 0) {
				m_enumGameStatus = enumGameStatus.STATUS_OVER_OUTMOVE;
				OutMoveScript.CreateAndShow(util.m_GameSceneUI.transform, getTargetsLeft());
			}
		}

		// Quit has opened the Failed panel: the level ended there
		bool isLevelQuit()
		{
			return LevelDataMapUtil.instance.m_GameSceneUI.GetComponentInChildren<FailedPanelScript>() != null;
		}

		// the HUD's Pause and boosters take no click once the level has ended
		public bool isLevelEnded()
		{
			return m_enumGameStatus != enumGameStatus.STATUS_RUNNING || isLevelQuit();
		}

		List<TargetInfo> getTargetsLeft()
		{
			return LevelDataMapUtil.instance.m_targetInfoList.FindAll(info => info.collectCount < info.targetCount);
		}

		// the moves left turn into props, every prop goes off until none is left, then the score and its stars
		IEnumerator playLevelWon()
		{
			LevelDataMapUtil util = LevelDataMapUtil.instance;
			if (SodaUtil.restMoveToProp()) {
				while (util.m_nCurMoves > 0) {
					yield return null;
				}
				m_bGridStableFlag = false;
			}
			do {
				while (!m_bGridStableFlag) {
					yield return null;
				}
				m_bAutoRowProp = true;
				SodaUtil.useAutoProp();
			} while (!m_bGridStableFlag);
			if (isLevelQuit()) {
				yield break;
			}

			int nScore = util.m_GameSceneUI.m_nScore;
			DBHandler.instance.SaveLevelScore(RamData.level, nScore);
			LevelCompleteScript.CreateAndShow(util.m_GameSceneUI.transform, LevelDropParamLoader.getInstance().getStarByScore(util.m_nLevelID, nScore), nScore);
		}

		// OutMove's "Go on"
		public void add5MovesPlayOn()
		{
			LevelDataMapUtil.instance.m_nCurMoves += 5;
			LevelDataMapUtil.instance.m_GameSceneUI.moveCount = LevelDataMapUtil.instance.m_nCurMoves;
			m_enumGameStatus = enumGameStatus.STATUS_RUNNING;
		}

		// the HUD's booster button: chosen (its effect shows), or put back when chosen again
		public void selectGameItem(string strItemKey)
		{
			if (m_boosterEffect != null) {
				m_boosterEffect.removeEffect();
			}
			m_strGameItemKey = m_strGameItemKey == strItemKey ? null : strItemKey;
			m_boosterEffect = m_strGameItemKey == null ? null : SodaUtil.useGameItemSelEffect(Vector3.zero, strItemKey);
		}

		void updateGameItemInput()
		{
			Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			if (Input.GetMouseButtonDown(0) && SodaUtil.IsInTileMap(pos)) {
				Vector2 grid = SodaUtil.ClampGridIndex(SodaUtil.TransformPositionToGridIndex(pos));
				useGameItem((int)grid.y, (int)grid.x);
			}
		}

		// item1 breaks one cell, item2 its row and column, as a booster breaks them
		void useGameItem(int nRow, int nCol)
		{
			m_boosterEffect.transform.position = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(nCol, nRow));
			m_boosterEffect.useBoosterItemEffect();
			bool bCross = m_strGameItemKey == Config.GAMEITEM_KEY[1];
			for (int nKey = 0; nKey < MapSize.x*MapSize.y; nKey++) {
				int nKeyRow = nKey / (int)MapSize.x, nKeyCol = nKey % (int)MapSize.x;
				if (nKeyRow == nRow && nKeyCol == nCol || bCross && (nKeyRow == nRow || nKeyCol == nCol)) {
					SodaUtil.useRemovePropInKey(nKey, true);
				}
			}
			DBHandler.instance.useGameItem(m_strGameItemKey);
			NotificationCenter.defaultCenter.PostNotification(this, "OnGameItemChangedNotification");
			m_strGameItemKey = null;
			m_boosterEffect = null;
			m_bGridStableFlag = false;
		}
	}
}

using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GameSceneUIScript : MonoBehaviour
{
	public Text moveCountText;
	public Text scoreText;
	public Transform targetContainer;
	public int m_nScore;

	public int moveCount
	{
		set { moveCountText.text = value.ToString(); }
	}

	public void addScore(int nScore)
	{
		m_nScore += nScore;
		scoreText.text = m_nScore.ToString();
	}

	public Vector3 getMoveCountPosition()
	{
		return Camera.main.ScreenToWorldPoint(moveCountText.transform.position);
	}

	// one child per target, named by its key: its icon and "collected/target"
	public void initTargetInfo(ref List<TargetInfo> targets)
	{
		foreach (TargetInfo info in targets) {
			Transform item = targetContainer.Find(info.key);
			if (item == null) {
				item = new GameObject(info.key).transform;
				item.SetParent(targetContainer, false);
				item.gameObject.AddComponent<Image>().sprite = Resources.Load<Sprite>(info.targetImagePath);
				new GameObject("Count").transform.SetParent(item, false);
				item.Find("Count").gameObject.AddComponent<Text>();
			}
			item.Find("Count").GetComponent<Text>().text = info.collectCount + "/" + info.targetCount;
		}
	}
}

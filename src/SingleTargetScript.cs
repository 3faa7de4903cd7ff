/*
 * Shows one level target: Set loads the icon sprite from Resources by path and writes progress as
 * collected/target, e.g. 3/10.
 */
using UnityEngine;
using UnityEngine.UI;

//单个关卡目标：图标和收集进度
public class SingleTargetScript : MonoBehaviour {

	public Image m_targetImage;

	public Text m_countText;

	public void Set(string imagePath, int collect, int target) {
		m_targetImage.sprite = Resources.Load<Sprite>(imagePath);
		m_countText.text = string.Format("{0}/{1}", collect, target);
	}
}

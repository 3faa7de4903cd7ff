using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The dialogs as the map screen and the HUD open them: open a panel on the Canvas, press its buttons, print what is open.
// A path runs from the Canvas by names; a child whose siblings share its name is named by its index.
public static class Panels {

	static Transform Canvas() {
		return GameObject.Find("Canvas").transform;
	}

	static List<TargetInfo> Targets() {
		return LevelDataMapUtil.instance != null ? LevelDataMapUtil.instance.m_targetInfoList : new List<TargetInfo>();
	}

	public static void Open(string[] args) {
		Transform canvas = Canvas();
		switch(args[0]) {
		case "Shop": ShopScript.CreateAndShow(canvas); break;
		case "RefillHeart": RefillHeartScript.CreateAndShow(canvas); break;
		case "DailyBonus": OpenDailyBonus(canvas); break;
		case "Rate": RatePanelScript.CreateAndShow(canvas); break;
		case "Info": InfoScript.CreateAndShow(canvas); break;
		case "Notice": NoticePanelScript.CreateAndShow(canvas, (NoticeType)Enum.Parse(typeof(NoticeType), args[1])); break;
		case "Messages": SendMessagesScript.CreateAndShow(canvas); break;
		case "OutMove": OutMoveScript.CreateAndShow(canvas, Targets()); break;
		case "MiceRanaway": OutMoveScript.CreateAndShow(canvas, Targets(), true); break;
		case "Failed": FailedPanelScript.CreateAndShow(canvas, Targets()); break;
		case "Quit": QuitPanelScript.CreateAndShow(canvas); break;
		case "PurchaseItem": PurchaseItemScript.CreateAndShow(canvas, args[1]); break;
		case "LevelComplete":
			// as the level's own end does: the score is saved (the best is kept), then the panel opens
			DBHandler.instance.SaveLevelScore(RamData.level, int.Parse(args[2]));
			LevelCompleteScript.CreateAndShow(canvas, int.Parse(args[1]), int.Parse(args[2]));
			break;
		default: Console.WriteLine("no panel " + args[0]); break;
		}
	}

	// as the map screen would: today is recorded as a bonus day, and the bonus shows until it is claimed
	static void OpenDailyBonus(Transform canvas) {
		List<object> days = DBHandler.instance.dailyBonusDateStringList;
		string today = DateTime.Now.ToString("yyyy-MM-dd");
		if(!days.Contains(today)) {
			days.Add(today);
			DBHandler.instance.dailyBonusDateStringList = days;
		}
		if(DBHandler.instance.dailyReward) {
			Console.WriteLine("daily bonus already claimed today");
		} else {
			DailyBonusScript.CreateAndShow(canvas);
		}
	}

	// a panel playing its hide animation takes no more clicks
	static bool Shown(Transform panel) {
		Animator animator = panel.GetComponent<Animator>();
		return animator == null || animator.GetBool("isShow");
	}

	// an open panel covers what lies under it (the HUD, the panels below it on the stack)
	static bool Covered(Transform panel) {
		return PopPanel.popPanels.Count > 0 && PopPanel.popPanels.Peek() != null && PopPanel.popPanels.Peek().transform != panel;
	}

	public static void Click(string path) {
		Transform t = Canvas(), panel = null;
		foreach(string step in path.Split('/')) {
			int index;
			t = int.TryParse(step, out index) ? (index < t.childCount ? t.GetChild(index) : null) : t.Find(step);
			if(t == null) {
				break;
			}
			panel = panel ?? t;
		}
		Button button = t != null ? t.GetComponent<Button>() : null;
		if(button == null || !button.enabled || !t.gameObject.activeInHierarchy || !Shown(panel) || Covered(panel)) {
			Console.WriteLine("no button at " + path);
			return;
		}
		button.onClick.Invoke();
	}

	// with no panel open the GameScene's back key pauses (the Quit panel)
	public static void Back() {
		GameSceneUIScript hud = Canvas().GetComponent<GameSceneUIScript>();
		if(PopPanel.popPanels.Count == 0 && hud != null) {
			hud.OnPauseClicked();
		} else if(PopPanel.popPanels.Count == 0) {
			Console.WriteLine("no panel open");
		} else {
			PopPanel.popPanels.Peek().Back();
		}
	}

	// the map screen's bar (gems, lives), the panels on the stack (top first), then the others on the Canvas (the daily bonus)
	public static void Show() {
		LifeInfo life = DBHandler.instance.GetLifeInfo();
		Console.WriteLine("gems " + DBHandler.instance.GetGemCount() + ", lives " + life.lifeCount + "/" + life.maxLifeCount);
		foreach(PopPanel panel in PopPanel.popPanels) {
			if(panel == null) {
				Console.WriteLine("panel (destroyed, still on the stack)");
			} else {
				PrintPanel(panel.transform);
			}
		}
		foreach(Transform child in Canvas()) {
			if(child.GetComponent<DailyBonusScript>() != null && Shown(child)) {
				PrintPanel(child);
			}
		}
	}

	static string Step(Transform t) {
		int index = 0, same = 0;
		for(int i = 0; i < t.parent.childCount; i++) {
			if(t.parent.GetChild(i) == t) {
				index = i;
			}
			if(t.parent.GetChild(i).name == t.name) {
				same++;
			}
		}
		return same > 1 ? index.ToString() : t.name;
	}

	static void PrintPanel(Transform panel) {
		string path = Step(panel);
		Console.WriteLine("panel " + path);
		foreach(Transform child in panel) {
			PrintNode(child, path + "/" + Step(child));
		}
	}

	// a line per active button (with what shows inside it), row of leaves, text, image with a sprite, or bare mark (a check, the loading mark)
	static void PrintNode(Transform t, string path) {
		if(!t.gameObject.activeSelf) {
			return;
		}
		Button button = t.GetComponent<Button>();
		if(button != null) {
			Console.WriteLine("  " + path + (button.enabled ? " [button]" : " [off]") + Inside(t));
			return;
		}
		string own = Own(t);
		if(Grouped(t)) {
			Console.WriteLine("  " + path + own + Inside(t));
			return;
		}
		if(own != null) {
			Console.WriteLine("  " + path + own);
		}
		foreach(Transform child in t) {
			PrintNode(child, path + "/" + Step(child));
		}
	}

	static string Own(Transform t) {
		Text text = t.GetComponent<Text>();
		if(text != null) {
			return " \"" + text.text + "\"";
		}
		Image image = t.GetComponent<Image>();
		Sprite sprite = image == null ? null : image.overrideSprite;
		if(sprite != null) {
			return " <" + sprite.name + ">";
		}
		return t.childCount == 0 && image == null && t.GetComponent<RawImage>() == null ? "" : null;
	}

	// a row of plain leaves (a rank, a target, the stars) shows on one line
	static bool Grouped(Transform t) {
		foreach(Transform child in t) {
			if(child.childCount > 0 || child.GetComponent<Button>() != null) {
				return false;
			}
		}
		return t.childCount > 0;
	}

	static string Inside(Transform t) {
		string s = "";
		foreach(Transform child in t) {
			if(child.gameObject.activeSelf) {
				string own = Own(child);
				s += own == "" ? " (" + child.name + ")" : own;
				s += Inside(child);
			}
		}
		return s;
	}
}

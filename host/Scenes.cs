// The host's scene and prefab tables: what the scene files and prefabs would hold. Each scene is
// built under an inactive root, its serialized fields filled with blank widgets, then woken.
using System;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Fills the host Engine's scene and prefab tables with builders that assemble, in code, the object
/// trees the game's scenes and prefabs expect. Register stores only delegates; a tree is built when
/// Engine loads that scene or asks for that prefab path. Each builder creates an inactive root with
/// Root and hangs children under it with Node. It assigns component fields directly, or through Set
/// and Fields by reflection for private ones, and leaves tweens disabled. Wake then activates the
/// root, so the components wake with every field already filled. Dialog and item templates go
/// through Engine.AsPrefab before being stored in the fields that hold them.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Each entry maps a scene name or prefab path to a builder; nothing is created here.
	/// </summary>
	public static void Register()
	{
		// SceneLaunch is added while the root is inactive, and it wakes only when Wake activates
		// the root.
		Engine.Scenes["Launch"] = () => Wake(Root("Launch", typeof(SceneLaunch)));
		// Title is not wrapped in Wake, because the builder wakes its own root at its end.
		Engine.Scenes["Title"] = Title;
		// isDebugBuild is read when the scene is loaded, so the flag Configure set decides whether
		// the debug setting objects exist.
		Engine.Scenes["Main"] = () => Wake(MainRoot(UnityEngine.Debug.isDebugBuild));
		// A debug scene: DebugInitialize signs in, then shows the Setting scene placed under the contents root.
		Engine.Scenes["DebugInitialize"] = () =>
		{
			GameObject root = UiRoot();
			GameObject setting = Engine.Prefabs["Prefabs/NativeScene/Setting"]();
			// The freshly built Setting root is placed under the contents root before anything
			// wakes. SetActive(true) makes it active in the hierarchy only once the UI root is
			// woken.
			setting.transform.SetParent(root.GetComponent<SephiNguiRoot>().contentsRoot, false);
			setting.SetActive(true);
			// loadSceneName is set while the root is still inactive, so DebugInitialize already
			// has it when it wakes.
			root.AddComponent<DebugInitialize>().loadSceneName = "Setting";
			// This Main root gets no debug setting objects, whatever the build flag.
			GameObject main = MainRoot(false);
			// The UI root wakes before the Main root, so Setting and DebugInitialize are active
			// before Main's Awake runs.
			Wake(root);
			Wake(main);
		};
		Engine.Prefabs["Prefabs/Google/GoogleConversionTrackingWrapper"] = () => Root("GoogleConversionTrackingWrapper", typeof(GoogleConversionTrackingWrapper));
		Engine.Prefabs["Prefabs/NativeScene/QuestStage"] = QuestStage;
		Engine.Prefabs["Prefabs/NativeScene/Gacha"] = Gacha;
		Engine.Prefabs["Prefabs/NativeScene/Catalog"] = Catalog;
		Engine.Prefabs["Prefabs/NativeScene/Setting"] = () =>
		{
			// Each request builds a new Setting root with its own inheriting dialog.
			GameObject root = Root("Setting", typeof(SceneSetting));
			root.GetComponent<SceneSetting>().inheritingDialog = InheritingDialog();
			return root;
		};
	}

	// ----- helpers -----

	/// <summary>An inactive root: nothing under it wakes until Wake.</summary>
	static GameObject Root(string name, params Type[] components)
	{
		GameObject g = new GameObject(name);
		// The root is deactivated before any component is added, so no component wakes until Wake.
		g.SetActive(false);
		foreach (Type t in components) g.AddComponent(t);
		return g;
	}

	static GameObject Wake(GameObject root)
	{
		root.SetActive(true);
		return root;
	}

	static GameObject Node(GameObject parent, string name, params Type[] components)
	{
		GameObject g = new GameObject(name);
		// SetParent with false keeps the local transform as created; a child of an inactive root
		// stays inactive in the hierarchy.
		g.transform.SetParent(parent.transform, false);
		foreach (Type t in components) g.AddComponent(t);
		return g;
	}

	static T Node<T>(GameObject parent, string name) where T : Component
	{
		return Node(parent, name, typeof(T)).GetComponent<T>();
	}

	/// <summary>Sets a serialized field, private ones too.</summary>
	static void Set(object target, string field, object value)
	{
		// Only fields of the target's own runtime type, public or not, are found; private fields
		// of a base type are not. A misspelled name makes GetField return null, so SetValue throws
		// NullReferenceException instead of skipping.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}

	/// <summary>A fade of a tween group (0 open, 1 close), off until the code plays it.</summary>
	static TweenAlpha Fade(GameObject g, int group, float from, float to, float duration = 0.3f)
	{
		TweenAlpha t = g.AddComponent<TweenAlpha>();
		t.tweenGroup = group;
		t.from = from;
		t.to = to;
		t.duration = duration;
		// The tween is disabled, so the fade does not play until the game starts it; tweenGroup 0
		// marks the opening fade and 1 the closing one.
		t.enabled = false;
		return t;
	}

	static UIButton Button(GameObject parent, string name, MonoBehaviour target, string method)
	{
		GameObject g = Node(parent, name, typeof(UISprite), typeof(UIButton));
		UIButton button = g.GetComponent<UIButton>();
		// The click calls the named method on target through an EventDelegate.
		button.onClick.Add(new EventDelegate(target, method));
		return button;
	}

	static AudioClip[] Clips(params string[] names)
	{
		// The clips carry only a name, which is what Dump prints for an AudioSource's clip.
		return Array.ConvertAll(names, n => new AudioClip { name = n });
	}

	// ----- Title -----

	/// <summary>The NGUI root of the screens: contents, dialog base, footer and mypage header.</summary>
	static GameObject UiRoot()
	{
		GameObject root = Root("UI Root", typeof(UIRoot), typeof(SephiNguiRoot));
		SephiNguiRoot nguiRoot = root.GetComponent<SephiNguiRoot>();
		nguiRoot.nguiCamera = Node<Camera>(root, "Camera");
		nguiRoot.contentsRoot = Node(root, "Contents").transform;

		GameObject dialogBase = Node(root, "DialogBase", typeof(UIPanel), typeof(SephiDialogBase));
		// DialogBase gets an opening fade from 0 to 1 and a closing fade from 1 to 0, plus a
		// disabled 0.3-second TweenHeight stored in m_TweenHeight.
		Fade(dialogBase, 0, 0f, 1f);
		Fade(dialogBase, 1, 1f, 0f);
		TweenHeight height = dialogBase.AddComponent<TweenHeight>();
		height.duration = 0.3f;
		height.enabled = false;
		dialogBase.GetComponent<SephiDialogBase>().m_TweenHeight = height;
		Button(dialogBase, "CloseButton", dialogBase.GetComponent<SephiDialogBase>(), "PushCloseButton");
		nguiRoot.dialogBase = dialogBase;

		GameObject overPanel = Node(root, "OverPanel", typeof(UIPanel));
		nguiRoot.overPanel = overPanel;
		// The footer panel is kept in footerPanel, and Title hands it on to SceneTitle; the mypage
		// header is added last.
		nguiRoot.footerPanel = Footer(root);
		Mypage(root);
		return root;
	}

	static void Title()
	{
		GameObject root = UiRoot();
		SephiNguiRoot nguiRoot = root.GetComponent<SephiNguiRoot>();
		GameObject overPanel = nguiRoot.overPanel;

		GameObject titleObject = Node(root, "Title", typeof(SceneTitle));
		SceneTitle title = titleObject.GetComponent<SceneTitle>();
		title.versionStr = Node<UILabel>(titleObject, "Version");
		title.versionStr.text = "Ver.1.9.25";
		GameObject titleScreen = Node(titleObject, "TitleScreen", typeof(UIPanel));
		title.nguiTitleRoot = titleScreen.transform;
		// TitleScreen fades from 1 to 0, and when that fade finishes, onFinished calls EndFadeOut
		// on the title.
		title.titleAplha = Fade(titleScreen, 0, 1f, 0f);
		title.titleAplha.onFinished.Add(new EventDelegate(title, "EndFadeOut"));
		Node<UISprite>(titleScreen, "Logo").spriteName = "title_logo";
		Button(titleScreen, "InheritingButton", title, "PushInheritingButton");
		Button(titleScreen, "CacheClearButton", title, "PushCacheClearButton");
		Button(titleScreen, "TermsOfServiceButton", title, "PushTermsOfServiceButton");
		title.titleEffect = Node(titleScreen, "TitleEffect");
		GameObject background = Node(titleObject, "BackGround", typeof(UITexture));
		title.backGround = background.transform;
		title.backGroundAplha = Fade(background, 0, 1f, 0f);
		title.footerPanel = nguiRoot.footerPanel;
		// overPanel's fade only goes from 0 to 0.01.
		title.overPanelAplha = Fade(overPanel, 0, 0f, 0.01f);
		title.errText = "利用規約を取得できませんでした。";
		// Both dialogs are built as prefab roots and stored on the title.
		title.textViewer = TextViewer();
		title.inheritingDialog = InheritingDialog();
		Wake(root);
	}

	/// <summary>The footer: panel (fades) / Anchor / Footer with main1..main6 and the submenu's sub1..sub12, each with a Badge and its Label.</summary>
	static GameObject Footer(GameObject root)
	{
		GameObject panel = Node(root, "FooterPanel", typeof(UIPanel));
		Fade(panel, 0, 0f, 1f);
		Fade(panel, 1, 1f, 0f);
		GameObject anchor = Node(panel, "Anchor");
		GameObject footerObject = Node(anchor, "Footer", typeof(SephiNguiFooter));
		SephiNguiFooter footer = footerObject.GetComponent<SephiNguiFooter>();
		footer.lineSprite = Node<UISprite>(footerObject, "Line");
		// The line sits at y 120, the same base height the submenu rows start from.
		footer.lineSprite.transform.localPosition = new Vector3(0, 120, 0);
		string[] mains = { "onClickMypage", "onClickQuest", "onClickPartner", "onClickGacha", "onClickCommu", "onClickSubMenu" };
		for (int i = 0; i < mains.Length; i++)
		{
			// Six buttons, main1 to main6, each get a badge; main1's sprite becomes mypageButtonBg
			// and main6 becomes MenuButton.
			UIButton b = Badged(Button(footerObject, "main" + (i + 1), footer, mains[i]));
			if (i == 0) footer.mypageButtonBg = b.GetComponent<UISprite>();
			if (i == 5) footer.MenuButton = b;
		}
		footer.subMenuGroup = Node(footerObject, "SubMenu", typeof(UIPanel));
		Fade(footer.subMenuGroup, 0, 0f, 1f);
		Fade(footer.subMenuGroup, 1, 1f, 0f);
		for (int i = 1; i <= 12; i++)
		{
			UIButton b = Badged(Button(footer.subMenuGroup, "sub" + i, footer, "onClickSubMenuButton"));
			// Integer division puts three buttons in each row: sub1 to sub3 at y 220, sub4 to sub6
			// at 320, sub7 to sub9 at 420, and sub10 to sub12 at 520.
			b.transform.localPosition = new Vector3(0, 120 + 100 * ((i + 2) / 3), 0);
			if (i == 1) footer.sub01 = b.GetComponent<UISprite>();
		}
		return panel;
	}

	static UIButton Badged(UIButton button)
	{
		// A badge is a sprite named Badge with a child label named Label.
		GameObject badge = Node(button.gameObject, "Badge", typeof(UISprite));
		Node<UILabel>(badge, "Label");
		return button;
	}

	static void Mypage(GameObject root)
	{
		GameObject mypageObject = Node(root, "Mypage", typeof(SephiNguiMypage));
		SephiNguiMypage mypage = mypageObject.GetComponent<SephiNguiMypage>();
		GameObject baseObject = Node(mypageObject, "Base", typeof(UISprite));
		mypage.baseSprite = baseObject.GetComponent<UISprite>();
		// The header base is 160 units high.
		mypage.baseSprite.height = 160;
		Fade(baseObject, 0, 0f, 1f);
		Fade(baseObject, 1, 1f, 0f);
		mypage.infoLabel = Node<UILabel>(baseObject, "InfoLabel");
		mypage.missionLabel = Node<UILabel>(baseObject, "MissionLabel");
		Button(baseObject, "JewelButton", mypage, "OnClickJewel");
		// These buttons have no sprite; they sit under the info and mission labels and call
		// OnClickInfoLabel and OnClickMissionLabel.
		Node(mypage.infoLabel.gameObject, "InfoButton", typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(mypage, "OnClickInfoLabel"));
		Node(mypage.missionLabel.gameObject, "MissionButton", typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(mypage, "OnClickMissionLabel"));
	}

	// ----- prefabs of the dialogs -----

	static GameObject TextViewer()
	{
		GameObject root = Root("TextViewer", typeof(SephiDialogTextViewer));
		SephiDialogTextViewer viewer = root.GetComponent<SephiDialogTextViewer>();
		GameObject scrollView = Node(root, "ScrollView", typeof(UIPanel), typeof(UIScrollView));
		viewer.m_ScrollView = scrollView.GetComponent<UIScrollView>();
		// The scroll view and the scroll bar each get a disabled fade from 0 to 1.
		viewer.scrollViewAlpha = Fade(scrollView, 0, 0f, 1f);
		viewer.label = Node<UILabel>(scrollView, "Label");
		GameObject scrollBar = Node(root, "ScrollBar", typeof(UIScrollBar));
		viewer.m_ScrollBar = scrollBar.GetComponent<UIScrollBar>();
		viewer.scrollBarAlpha = Fade(scrollBar, 0, 0f, 1f);
		return Engine.AsPrefab(root);
	}

	/// <summary>The migration dialog: page[] in MODE order, buttons Button1..Button12 calling PushButton.</summary>
	static GameObject InheritingDialog()
	{
		GameObject root = Root("InheritingDialog", typeof(UIPanel), typeof(SephiDialogInheriting));
		SephiDialogInheriting dialog = root.GetComponent<SephiDialogInheriting>();
		Fade(root, 0, 0f, 1f);
		Fade(root, 1, 1f, 0f);
		// The index of each name is its page index in dialog.page, from 0 to 10.
		string[] names = { "Select", "IdInput", "Connect", "Error", "Success", "GetMailConnect", "Info", "MailInput", "SetMailConnect", "GetIdConnect", "DispId" };
		dialog.page = Array.ConvertAll(names, n => Node(root, n));
		GameObject[] page = dialog.page;
		// button(p, n) adds Button n to page p, and every one calls PushButton. Only Button1,
		// Button3 and Button8 are kept in fields, and the Connect, GetMailConnect, SetMailConnect
		// and GetIdConnect pages get no children.
		Func<int, int, UIButton> button = (p, n) => Button(page[p], "Button" + n, dialog, "PushButton");
		dialog.Button1 = button(0, 1);
		button(0, 2);
		dialog.idInput = Node<UIInput>(page[1], "IdInput");
		dialog.Button3 = button(1, 3);
		button(1, 4);
		dialog.label = Node<UILabel>(page[3], "Label");
		button(3, 5);
		Node<UILabel>(page[4], "Label").text = "引き継ぎが完了しました";
		button(6, 6);
		button(6, 7);
		dialog.mailInput = Node<UIInput>(page[7], "MailInput");
		dialog.Button8 = button(7, 8);
		button(7, 9);
		dialog.idLabel = Node<UILabel>(page[10], "IdLabel");
		button(10, 10);
		button(10, 11);
		button(10, 12);
		dialog.errorStr = new[] { "引き継ぎIDが正しくありません", "通信に失敗しました" };
		dialog.mailSubject = "引き継ぎID";
		// The |ID| marker is left in the body as written.
		dialog.mailBody = "引き継ぎID: |ID|";
		return Engine.AsPrefab(root);
	}

	// ----- native scenes -----

	/// <summary>
	/// The smallest stand-in of an animation asset: each state that the code plays moves on to the
	/// state that follows it.
	/// </summary>
	static Animator Animated(GameObject g, params string[] follows)
	{
		Animator animator = g.AddComponent<Animator>();
		animator.OnChanged = a =>
		{
			// follows is read in pairs: a state at an even index moves to the state after it.
			// Example: playing Progress (index 0) sets WaitNext. WaitNext's first index is 1,
			// which is odd, so it stays; the same holds for EndToNext at 5.
			int i = Array.IndexOf(follows, a.State);
			if (i >= 0 && i % 2 == 0) a.SetState(follows[i + 1]);
		};
		return animator;
	}

	static GameObject QuestStage()
	{
		GameObject root = Root("QuestStage", typeof(SceneQuestStage));
		SceneQuestStage stage = root.GetComponent<SceneQuestStage>();
		// Ten names make five state pairs.
		Set(stage, "questStageAnimator", Animated(root, "Progress", "WaitNext", "ProgressNoneMessage", "WaitNext",
			"StartToNext", "EndToNext", "StartToNextNoneMessage", "EndToNext", "ProgressLast", "WaitLast"));
		GameObject name = Node(root, "QuestName");
		Set(stage, "questNameRootObj", name);
		Set(stage, "questNameLabel", Node<UILabel>(name, "QuestNameLabel"));
		GameObject status = Node(root, "Status");
		Set(stage, "statusRootObj", status);
		foreach (string gauge in new[] { "progress", "hp", "exp" })
		{
			// The loop fills progressLabel and progressGauge, hpLabel and hpGauge, and expLabel
			// and expGauge by field name.
			Set(stage, gauge + "Label", Node<UILabel>(status, gauge + "Label"));
			Set(stage, gauge + "Gauge", Node<UISprite>(status, gauge + "Gauge"));
		}
		GameObject adv = Node(root, "Adv");
		Set(stage, "advRootObj", adv);
		Set(stage, "characterTex", Node<UITexture>(adv, "Character"));
		UITexture bg = Node<UITexture>(adv, "BgBase");
		// Only BgBase gets a material.
		bg.material = new Material();
		Set(stage, "bgBaseTex", bg);
		Set(stage, "bgProgressTex", Node<UITexture>(adv, "BgProgress"));
		GameObject message = Node(root, "Message", typeof(UIPanel));
		Set(stage, "messageRootObj", message);
		Set(stage, "nameWndTex", Node<UITexture>(message, "NameWindow"));
		Set(stage, "nameLabel", Node<UILabel>(message, "NameLabel"));
		Set(stage, "msgWndTex", Node<UITexture>(message, "MessageWindow"));
		Set(stage, "msgLabel", Node<UILabel>(message, "MessageLabel"));
		Set(stage, "arrowSprite", Node<UISprite>(message, "Arrow"));
		// TapScreen is a button that calls OnTapScreen.
		Button(root, "TapScreen", stage, "OnTapScreen");
		return root;
	}

	/// <summary>
	/// The gacha: its presentation is driven by the Animator's events (init(int), setThrowType,
	/// startTouchEffect, end), which the host raises with `send Gacha METHOD ARG`.
	/// </summary>
	static GameObject Gacha()
	{
		GameObject root = Root("Gacha", typeof(GachaNomal));
		GachaNomal gacha = root.GetComponent<GachaNomal>();
		gacha.animator = root.AddComponent<Animator>();
		GameObject tap = Node(root, "TapAnimation", typeof(GachaTouchAnimation));
		// The tap animation starts inactive, with six named parts.
		tap.SetActive(false);
		tap.GetComponent<GachaTouchAnimation>().touchAnimParts = Array.ConvertAll(
			new[] { "LeftUp", "LeftDown", "RightUp", "RightDown", "Circle", "Touch" }, n => Node(tap, n));
		gacha.TapAnimation = tap;
		gacha.Grass = Node<UISprite>(root, "Grass");
		gacha.Jewel = Node<UISprite>(root, "Jewel");
		gacha.JewelWhite = Node<UISprite>(root, "JewelWhite");
		gacha.MagicteamEffect = Node<UISprite>(root, "MagicteamEffect");
		gacha.Alpha = Node<UITexture>(root, "Alpha");
		gacha.MainAtlas = Node(root, "MainAtlas", typeof(UIAtlas));
		gacha.GachaAtlas = Node(root, "GachaAtlas", typeof(UIAtlas));
		GameObject group = Node(root, "CardGroup");
		gacha.CardGroupChild = new GameObject[11];
		// There are eleven slots, Card1 to Card11, each with a sprite set to card_rare and an
		// empty texture.
		for (int i = 0; i < 11; i++)
		{
			gacha.CardGroupChild[i] = Node(group, "Card" + (i + 1));
			Node<UISprite>(gacha.CardGroupChild[i], "Sprite").spriteName = "card_rare";
			Node<UITexture>(gacha.CardGroupChild[i], "Texture");
		}
		gacha.CardDetail = Node<UILabel>(root, "CardDetail");
		gacha.CardImage = Node<UITexture>(root, "CardImage");
		gacha.CutInImage = Node<UITexture>(root, "CutInImage");
		gacha.SkipButton = Button(root, "SkipButton", gacha, "onSkipButton").gameObject;
		Button(root, "Display", gacha, "onDiplayTap");
		// The bracketed markers stay in the string as written.
		gacha.defaltCardDetail = "[name]\n[element] [rarity]\n[words]";
		return root;
	}

	static T Fields<T>(T target, params object[] nameValues)
	{
		// Arguments come as name and value pairs; a trailing name without a value is skipped by
		// the i + 1 < Length test.
		for (int i = 0; i + 1 < nameValues.Length; i += 2) Set(target, (string)nameValues[i], nameValues[i + 1]);
		return target;
	}

	static TweenAlpha[] Fades(GameObject g)
	{
		// Returns the opening fade (group 0) and the closing fade (group 1).
		return new[] { Fade(g, 0, 0f, 1f), Fade(g, 1, 1f, 0f) };
	}

	/// <summary>A card tile of the catalog (Small) or of its detail view (Big).</summary>
	static SephiCatalogCardItem CardItem(GameObject parent, string name, bool big)
	{
		// A null parent gives a standalone inactive root for a prefab; otherwise the item is a
		// child of parent.
		GameObject g = parent == null ? Root(name, typeof(UIWidget), typeof(SephiCatalogCardItem)) : Node(parent, name, typeof(UIWidget), typeof(SephiCatalogCardItem));
		SephiCatalogCardItem item = g.GetComponent<SephiCatalogCardItem>();
		item.cardSize = big ? SephiCatalogCardItem.CardSize.Big : SephiCatalogCardItem.CardSize.Small;
		item.baseSprite = Node<UISprite>(g, "Base");
		item.cardNoneSpriteTeeenAlpha = Fade(item.baseSprite.gameObject, 0, 0f, 1f);
		// Big makes CardImage and BackupImage at 640x853, while Small makes only CardImage at
		// 84x112; each image gets an Info0 or Info1 group with Name and Words labels.
		int count = big ? 2 : 1;
		item.m_CardDefult = new SephiCatalogCardItem.CardDefult[count];
		for (int i = 0; i < count; i++)
		{
			UITexture texture = Node<UITexture>(g, i == 0 ? "CardImage" : "BackupImage");
			texture.width = big ? 640 : 84;
			texture.height = big ? 853 : 112;
			Fades(texture.gameObject);
			GameObject info = Node(g, "Info" + i);
			item.m_CardDefult[i] = new SephiCatalogCardItem.CardDefult { cardTexture = texture,
				nameLabel = Node<UILabel>(Node(info, "NameBG"), "Name"), infoLabel = Node<UILabel>(Node(info, "InfoBG"), "Words") };
		}
		// This is a third fade on CardImage, in addition to the pair from Fades, and it is stored
		// as cardImageTweenAlpha.
		item.cardImageTweenAlpha = Fade(item.m_CardDefult[0].cardTexture.gameObject, 0, 0f, 1f);
		item.viewLabel = Node<UILabel>(g, "ViewId");
		// The three marks start inactive.
		item.mark = Array.ConvertAll(new[] { "Mark1", "Mark2", "Limited" }, n => { GameObject m = Node(g, n, typeof(UISprite)); m.SetActive(false); return m; });
		item.lvIconName = "icon_lvmax";
		item.evoIconName = "icon_evomax";
		item.EvoMeterBG = Node<UISprite>(g, "EvoMeterBG");
		item.EvoMeterBG.height = 10;
		item.EvoMeterBG.gameObject.SetActive(false);
		item.EvoMeter = Node<UISprite>(item.EvoMeterBG.gameObject, "EvoMeter");
		if (big)
		{
			item.wallTexture_Big = Node<UITexture>(g, "WallBig");
			item.wallTexture_Small = Node<UITexture>(g, "WallSmall");
			item.monthWallImg = Node<UITexture>(g, "MonthWall");
			foreach (UITexture wall in new[] { item.wallTexture_Big, item.wallTexture_Small, item.monthWallImg }) Fades(wall.gameObject);
			// Buttons is a non-public nested type, so it is looked up by reflection and created
			// with CreateInstance(type, true), which allows a non-public constructor. A
			// one-element array of it goes into m_Buttons.
			Type buttons = typeof(SephiCatalogCardItem).GetNestedType("Buttons", BindingFlags.NonPublic);
			object set = Activator.CreateInstance(buttons, true);
			Fields(set, "Status", Node(g, "StatusButton"), "Close", Node(g, "CloseButton"), "Disp", Node(g, "DispButton"));
			Array array = Array.CreateInstance(buttons, 1);
			array.SetValue(set, 0);
			Set(item, "m_Buttons", array);
		}
		return item;
	}

	/// <summary>The card catalog: the book of card pages, the filter window, the collection tab, the detail view and the memory stone.</summary>
	static GameObject Catalog()
	{
		GameObject root = Root("Catalog", typeof(UIPanel), typeof(SceneCatalog));
		SceneCatalog catalog = root.GetComponent<SceneCatalog>();
		Fades(root);
		catalog.topPanel = Node<UIPanel>(root, "Top");
		Fades(catalog.topPanel.gameObject);
		GameObject top = catalog.topPanel.gameObject;
		catalog.partnerPanel = Node<UIPanel>(top, "Partner");
		Fades(catalog.partnerPanel.gameObject);
		GameObject partner = catalog.partnerPanel.gameObject;
		GameObject scroll = Node(partner, "CardScroll", typeof(UIPanel), typeof(UIScrollView), typeof(SpringPanel));
		scroll.GetComponent<SpringPanel>().enabled = false;
		Fades(scroll);
		catalog.cardScrollView = scroll.GetComponent<UIScrollView>();
		catalog.cardScrollPanel = scroll.GetComponent<UIPanel>();
		// The card scroll panel clips a 640 by 900 region at the origin.
		catalog.cardScrollPanel.baseClipRegion = new Vector4(0, 0, 640, 900);
		catalog.cardPageGrid = Node<UIGrid>(scroll, "PageGrid");
		// There are two pages, each 600 wide in 600-wide cells, holding four cards per line.
		catalog.cardPageGrid.cellWidth = 600;
		catalog.cardPageObjList = new GameObject[2];
		for (int i = 0; i < 2; i++)
		{
			GameObject page = Node(catalog.cardPageGrid.gameObject, "Page" + (i + 1), typeof(UIWidget), typeof(UIGrid));
			page.GetComponent<UIWidget>().width = 600;
			page.GetComponent<UIGrid>().maxPerLine = 4;
			catalog.cardPageObjList[i] = page;
		}
		foreach (string label in new[] { "SearchMax", "SearchText", "findCountLabel", "maxPageLabel", "nowPageLabel" })
			Set(catalog, label, Node<UILabel>(partner, label));
		catalog.m_InputPage = Node<UIInput>(partner, "PageInput");
		catalog.m_InputPage.onSubmit.Add(new EventDelegate(catalog, "OnSubmitPageInput"));
		catalog.rightArrow = Button(partner, "RightArrow", catalog, "OnClickRightButton").GetComponent<UISprite>();
		catalog.leftArrow = Button(partner, "LeftArrow", catalog, "OnClickLeftButton").GetComponent<UISprite>();
		catalog.MemoryStoneMask = Node(root, "MemoryStoneMask");
		Button(catalog.MemoryStoneMask, "MemoryStoneTap", catalog, "TapMemoryStoneEnd");
		catalog.backProfileButton = Button(top, "BackProfileButton", catalog, "OnClickBackButton");
		UIToggle discovery = Node<UIToggle>(top, "DiscoveryToggle");
		discovery.onChange.Add(new EventDelegate(catalog, "OnClickCheckBoxDiscobry"));
		Set(catalog, "m_DiscobryToggle", discovery);
		Button(top, "FilterButton", catalog, "OnOpenFilterWindow");
		Button(top, "HelpButton", catalog, "OnClickHelp");
		Button(top, "DataButton", catalog, "OnClickData");
		Button(top, "MSMaterButton", catalog, "OnClickMSMater");

		// The collection tab: one item a series.
		GameObject collection = Node(root, "Collection", typeof(UIPanel), typeof(SephiCatalogCollection));
		Fades(collection);
		// The collection tab starts inactive.
		collection.SetActive(false);
		catalog.m_Collection = Fields(collection.GetComponent<SephiCatalogCollection>(),
			"scrollView", Node<UIScrollView>(collection, "ScrollView"), "cardNum", Node<UILabel>(collection, "CardNum"),
			"star10", Node<UISprite>(collection, "Star10"), "star100", Node<UISprite>(collection, "Star100"), "star1000", Node<UISprite>(collection, "Star1000"));
		catalog.m_Collection.grid = Node<UIGrid>(catalog.m_Collection.scrollView.gameObject, "Grid");
		Button(collection, "BackPartnerButton", catalog, "OnClickBackPartner");
		Button(collection, "AllButton", catalog, "OnClickAllButton");
		// CollectionItem is its own inactive root and becomes the prefab for collection entries.
		GameObject item = Root("CollectionItem", typeof(SephiCatalogCreationItem));
		Fields(item.GetComponent<SephiCatalogCreationItem>(), "logoSprite", Node<UITexture>(item, "Logo"), "nameLabel", Node<UILabel>(item, "Name"),
			"star100", Node<UISprite>(item, "Star100"), "star500", Node<UISprite>(item, "Star500"), "star", Node<UISprite>(item, "Star"),
			"star5", Node<UISprite>(item, "Star5"), "findCountLabel", Node<UILabel>(item, "FindCount"), "cardMaxLabel", Node<UILabel>(item, "CardMax"),
			"tweenAlpha", Fade(item, 0, 0f, 1f));
		catalog.CollectionItem = Engine.AsPrefab(item);
		// The catalog's card template is a Small card item.
		catalog.CardItem = Engine.AsPrefab(CardItem(null, "CardItem", false).gameObject);
		catalog.backGroundParticle = Node(root, "BackGroundParticle");
		catalog.backGroundParticle.SetActive(false);
		catalog.detailBG = Node(root, "DetailBG");
		catalog.detailBG.SetActive(false);
		catalog.hide_CardDetailObject = new[] { top };
		catalog.cardDetailView = DetailView(root, catalog);
		catalog.filterWindow = FilterWindow(root);
		// The error window starts inactive, with a disabled TweenHeight, an opening fade and a
		// closing fade.
		GameObject error = Node(root, "ErrorWindow", typeof(SephiNguiErrorWindow));
		error.SetActive(false);
		SephiNguiErrorWindow errorWindow = error.GetComponent<SephiNguiErrorWindow>();
		errorWindow.m_TweenHeight = error.AddComponent<TweenHeight>();
		errorWindow.m_TweenHeight.enabled = false;
		errorWindow.m_TweenAlpha_Start = Fade(error, 0, 0f, 1f);
		errorWindow.m_TweenAlpha_End = Fade(error, 1, 1f, 0f);
		Fields(errorWindow, "messageLabel", Node<UILabel>(error, "Message"), "backButton", Node<UISprite>(error, "BackButton"));
		catalog.errorWindow = errorWindow;

		// The memory stone: its meter, the flying stones and the reward cut-in.
		GameObject stone = Node(root, "MemoryStone", typeof(SephiCatalogMemoryStone));
		GameObject oneUp = Node(stone, "OneUp");
		catalog.m_SephiCatalogMemoryStone = Fields(stone.GetComponent<SephiCatalogMemoryStone>(),
			"m_GetPointLabel", Node<UILabel>(stone, "GetPoint"), "m_Mater", Node<UISprite>(stone, "Mater"),
			"m_OneUp", oneUp.AddComponent<UILabel>(), "m_OneUpTweenPosition", oneUp.AddComponent<TweenPosition>(), "m_OneUpTweenAlpha", Fade(oneUp, 0, 0f, 1f),
			"m_Heart", Node<ParticleSystem>(stone, "Heart"));
		// This is set after Fields because it needs m_GetPointLabel, which is readable only once
		// the Fields call has filled the component.
		Set(catalog.m_SephiCatalogMemoryStone, "m_GetPointTweenAlpha", Fade(catalog.m_SephiCatalogMemoryStone.m_GetPointLabel.gameObject, 0, 0f, 1f));
		// AddComponent inside the Fields call left this TweenPosition enabled, so it is disabled
		// here.
		oneUp.GetComponent<TweenPosition>().enabled = false;
		GameObject point = Root("MemoryStonePoint", typeof(EffectMemoryStone), typeof(Animation));
		GameObject flying = Node(point, "Stone");
		Fade(flying, 0, 0f, 1f);
		Fields(point.GetComponent<EffectMemoryStone>(), "m_Trail", Node<TrailRenderer>(point, "Trail"), "memoryStone", flying, "memoryPower", Node(point, "Power"));
		catalog.MemoryStonePoint = Engine.AsPrefab(point);
		// The stone's cut-in: light, white-out and back, then the texts; its animation's event EndCutIn
		// is raised with `send MemoryStoneGet EndCutIn`.
		GameObject get = Node(root, "MemoryStoneGet", typeof(SephiMemoryStoneGet));
		// The cut-in starts inactive.
		get.SetActive(false);
		GameObject light = Node(get, "Light");
		GameObject[] texts = { Node(get, "Str1", typeof(UILabel)), Node(get, "Str2", typeof(UILabel)) };
		foreach (GameObject text in texts)
		{
			Fade(text, 0, 0f, 1f);
			// Each text gets an opening fade and a disabled TweenPosition.
			text.AddComponent<TweenPosition>().enabled = false;
		}
		UITexture whiteOut = Node<UITexture>(get, "WhiteOut");
		Fades(whiteOut.gameObject);
		Fields(get.GetComponent<SephiMemoryStoneGet>(), "m_StoneBG", Node(get, "StoneBG"), "m_Str", texts,
			"m_Light", light.AddComponent<TweenPosition>(), "m_Spot", Fade(Node(get, "Spot"), 0, 0f, 1f), "m_WhiteOut", whiteOut,
			"m_Particle", Node<ParticleSystem>(get, "Particle"), "m_Touch", Node<UISprite>(get, "Touch"));
		// The light's TweenPosition was added enabled inside the Fields call, so it is disabled
		// here.
		light.GetComponent<TweenPosition>().enabled = false;
		Button(get, "TapDisplay", get.GetComponent<SephiMemoryStoneGet>(), "TapDisplay");
		catalog.MemoryStoneGet = get;
		catalog.hide_GetMemoryStone = new[] { partner };
		catalog.MemoryBG = Node(root, "MemoryBG");
		catalog.MemoryBG.SetActive(false);
		return root;
	}

	static SephiCatalogCardDetailView DetailView(GameObject root, SceneCatalog catalog)
	{
		GameObject g = Node(root, "CardDetail", typeof(UIPanel), typeof(SephiCatalogCardDetailView));
		SephiCatalogCardDetailView view = g.GetComponent<SephiCatalogCardDetailView>();
		// The mask and the SubTitleBar are created under the catalog root, outside CardDetail; the
		// mask starts inactive.
		view.mask = Node<UITexture>(root, "DetailMask");
		view.mask.width = 640;
		Fades(view.mask.gameObject);
		view.mask.gameObject.SetActive(false);
		GameObject status = Node(g, "Status");
		// The card is a horizontal scroll view that a swipe drags (`drag CardDetail DX`), with its spring.
		SephiCatalogCardItem viewItem = CardItem(g, "ViewItem", true);
		// The big card item also becomes its own panel and scroll view, with its spring disabled.
		viewItem.gameObject.AddComponent<UIPanel>();
		viewItem.gameObject.AddComponent<UIScrollView>();
		viewItem.gameObject.AddComponent<SpringPanel>().enabled = false;
		Fields(view, "m_Panel", viewItem.GetComponent<UIPanel>(), "viewItem", viewItem, "m_Status", status,
			"m_StatusBG", Node<UITexture>(status, "StatusBG"), "m_CardInfo", Node<UILabel>(status, "CardInfo"), "m_Title", Node<UILabel>(g, "Title"),
			"m_Num", Node<UILabel>(g, "Num"), "m_Attribute", Node<UISprite>(status, "Attribute"), "defultAttributeSpriteName", "icon_attribute_",
			"m_Lv", Node<UILabel>(status, "Lv"), "m_EvoLvBG", Node<UISprite>(status, "EvoLvBG"), "m_EvoLv", Node<UISprite>(status, "EvoLv"),
			"m_EvoMax", Node<UISprite>(status, "EvoMax"), "m_LvMaxIcon", Node<UISprite>(status, "LvMaxIcon"), "m_EvoMaxIcon", Node<UISprite>(status, "EvoMaxIcon"),
			"m_LimitIcon", Node<UISprite>(status, "LimitIcon"), "m_LineTexture", Node<UITexture>(status, "Line"), "m_Atk", Node<UILabel>(status, "Atk"),
			"m_Hp", Node<UILabel>(status, "Hp"), "m_Cost", Node<UILabel>(status, "Cost"), "m_ScrollView", viewItem.GetComponent<UIScrollView>(),
			"defultStatusStr", "", "iconSpriteName", new[] { "icon_lv_off", "icon_lv_on", "icon_evo_off", "icon_evo_on" },
			"m_WallImagePanel", Node<UIPanel>(g, "WallImagePanel"), "m_SubTitle", Node<UILabel>(Node(root, "SubTitleBar"), "SubTitle"), "m_Logo", Node(g, "Logo"),
			"goMonthlyBtn", Button(g, "MonthlyButton", view, "OnGoMonthlyBtn").gameObject);
		Fades(view.m_StatusBG.gameObject);
		// The subtitle's parent, SubTitleBar, starts hidden.
		view.m_SubTitle.transform.parent.gameObject.SetActive(false);
		Button(g, "StatusButton", view, "OnStatus");
		Button(g, "StatusCloseButton", view, "OnStatusClose");
		Button(g, "DispOffButton", view, "OnDispOff");
		Button(g, "CloseDetailButton", view, "OnClose");
		// The whole detail view starts inactive.
		g.SetActive(false);
		return view;
	}

	static SephiCatalogFilterWindow FilterWindow(GameObject root)
	{
		GameObject g = Node(root, "FilterWindow", typeof(UIWidget), typeof(SephiCatalogFilterWindow));
		SephiCatalogFilterWindow window = g.GetComponent<SephiCatalogFilterWindow>();
		window.m_TweenHeight = g.AddComponent<TweenHeight>();
		window.m_TweenHeight.enabled = false;
		window.m_TweenAlpha_Start = Fade(g, 0, 0f, 1f);
		window.m_TweenAlpha_End = Fade(g, 1, 1f, 0f);
		GameObject titles = Node(g, "CreationScroll", typeof(UIScrollView));
		// The creation title is a standalone root, stored in creationTitleOriginal as a prefab.
		GameObject title = Root("CreationTitle", typeof(UIToggle), typeof(SephiCatalogCreationLabel));
		Set(title.GetComponent<SephiCatalogCreationLabel>(), "label", Node<UILabel>(title, "Label"));
		GameObject attributes = Node(g, "Attributes");
		// Three attribute toggles call OnClickAttribute, and six rarity toggles call
		// OnClickRarity.
		for (int i = 1; i <= 3; i++) Node<UIToggle>(attributes, "Button" + i).onChange.Add(new EventDelegate(window, "OnClickAttribute"));
		GameObject rarities = Node(g, "Rarities");
		for (int i = 1; i <= 6; i++) Node<UIToggle>(rarities, "Button" + i).onChange.Add(new EventDelegate(window, "OnClickRarity"));
		// The inputs are in the order name, then the lower view id, then the upper view id, and
		// this array is stored as input.
		UIInput[] inputs = { Node<UIInput>(g, "NameInput"), Node<UIInput>(g, "ViewIdBeforeInput"), Node<UIInput>(g, "ViewIdAfterInput") };
		inputs[0].onSubmit.Add(new EventDelegate(window, "OnSubmit"));
		inputs[1].onSubmit.Add(new EventDelegate(window, "OnViewIdBeforeInput"));
		inputs[2].onSubmit.Add(new EventDelegate(window, "OnViewIdAfterInput"));
		UIToggle all = Node<UIToggle>(g, "CreationAll");
		all.onChange.Add(new EventDelegate(window, "OnClickCollectionAll"));
		Fields(window, "creationScrollView", titles.GetComponent<UIScrollView>(), "creationTitleRoot", Node<UIGrid>(titles, "Titles").transform,
			"attributeRoot", attributes.transform, "rarityRoot", rarities.transform, "mask", Node<UITexture>(g, "Mask"),
			"baseWindow", Node<UISprite>(g, "BaseWindow"), "baseWidget", g.GetComponent<UIWidget>(),
			"executeButton", Button(g, "ExecuteButton", window, "OnExecute"), "creationAllToggle", all,
			"creationTitleOriginal", Engine.AsPrefab(title), "Line", Node<UITexture>(g, "Line"),
			"newButton", Button(g, "NewButton", window, "OnNewButton"), "input", inputs);
		// The filter window starts inactive.
		g.SetActive(false);
		return window;
	}

	// ----- Main -----

	static GameObject MainRoot(bool debugMenu)
	{
		// Main is added to the inactive root, so its Awake runs only at Wake, after Sound and the
		// other children exist.
		GameObject root = Root("Main", typeof(Main));
		GameObject sound = Node(root, "Sound", typeof(Sound));
		// Sound gets four named BGM clips and four named SE clips.
		Set(sound.GetComponent<Sound>(), "BGMList", Clips("bgm_mypage", "bgm_battle", "bgm_quest", "bgm_stage_boss"));
		Set(sound.GetComponent<Sound>(), "SEList", Clips("se_confirm", "se_cancel", "se_quest_clear", "se_counterattack"));
		Node(root, "ConnectMigrationController", typeof(ConnectMigrationController));
		Node(root, "AppRemoteNotification", typeof(AppRemoteNotification));
		if (debugMenu)
		{
			SceneDebugSetting debug = Node<SceneDebugSetting>(root, "DebugSetting");
			GameObject viewer = TextViewer();
			viewer.name = "TextViewer";
			GameObject inheriting = InheritingDialog();
			inheriting.name = "InheritingDialog";
			debug.dialogPrefabs = new[] { viewer, inheriting };
			debug.sceneName = new[] { "Setting" };
			debug.debug_url = new[] { "native_scene=Setting" };
		}
		return root;
	}
}

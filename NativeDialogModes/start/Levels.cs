// The game's start: levels 0 and 1 built in code, as the scene files would hold them, with the
// inspector values the scripts need. Art is a blank placeholder: sprites by name, colours as ramps.
using System.Linq;
using UnityEngine;

public static partial class Game
{
    /// <summary>
    /// Each entry is a name and a description split at '|' by the loop that fills op.chievos, and
    /// the order here becomes the order of op.chievos.
    /// </summary>
    static readonly string[] Achievements =
    {
        "Double Merge|Merge two pairs in one move", "Triple Merge|Merge three pairs in one move", "Quad Merge|Merge four pairs in one move",
        "Score 200|Reach 200 points", "Score 500|Reach 500 points", "Score 1000|Reach 1000 points", "Score 2000|Reach 2000 points",
        "Score 7000|Reach 7000 points", "Score 15000|Reach 15000 points", "Score 30000|Reach 30000 points",
        "Tile 64|Make a 64 tile", "Tile 128|Make a 128 tile", "Tile 256|Make a 256 tile", "Tile 512|Make a 512 tile",
        "Tile 1024|Make a 1024 tile", "Tile 2048|Make a 2048 tile", "Tile 4096|Make a 4096 tile", "Tile 8192|Make a 8192 tile",
        "Score 60000|Reach 60000 points", "Braggart|Brag on Facebook", "Challenger|Challenge your friends", "Regular|Play on 10 different days",
    };

    /// <summary>
    /// Level 0 holds only the boot object, tagged InitScene and set for the GPlay store and version
    /// 1, with a loading label that has no parent.
    /// </summary>
    static void BuildLevel0()
    {
        GameObject boot = Make("InitScene", null);
        boot.tag = "InitScene";
        InitScene init = boot.AddComponent<InitScene>();
        init.storeType = StoreType.GPlay;
        init.currentVersion = 1;
        init.loadinglabel = Label("LoadingLabel", null, string.Empty);
    }

    /// <summary>
    /// Level 1 links Operator, GUIManager and FBManager to each other by field, then hangs the
    /// board, the menu tabs and the achievement screen under the UI Root object.
    /// </summary>
    static void BuildLevel1()
    {
        GameObject root = Make("UI Root", null);
        Operator op = Make("Operator", null).AddComponent<Operator>();
        op.gameObject.tag = "operator";
        GUIManager gui = Make("GUIManager", null).AddComponent<GUIManager>();
        FBManager fb = Make("FBManager", null).AddComponent<FBManager>();
        fb.guiMan = op.guiMan = gui;
        fb.op = gui.op = op;
        gui.fbMan = fb;
        gui.rootUI = root.AddComponent<UIRoot>();
        gui.toastComp = Make("Toast", root).AddComponent<Toast>();
        gui.toastComp.toastDisp = Label("ToastLabel", gui.toastComp.gameObject, string.Empty);
        gui.loadingLabel = Label("Loading", root, "Loading...").gameObject;

        // The board and its prefabs.
        GameObject play = op.playUI = gui.playGroup = Make("PlayGroup", root);
        op.labelCurScore = Label("Score", play, string.Empty);
        op.slotsParent = Make("Board", play).AddComponent<UIWidget>();
        op.slotsParent.width = op.slotsParent.height = 600;
        // Prefabs are made inactive under the root, so the template never shows, and PrintScreen,
        // which lists only active objects, skips it.
        op.slotPrefab = Make("Slot", root, false).AddComponent<UIWidget>();
        // Setting the pivot shifts localPosition: going from the default Center (0.5, 0.5) to
        // BottomLeft (0, 0) at the default 100 by 100 size moves the slot by (-50, -50), so its
        // rectangle stays in place.
        op.slotPrefab.pivot = UIWidget.Pivot.BottomLeft;
        op.swipeAu = new AudioClip { name = "swipe" };
        op.scoreAu = new AudioClip { name = "score" };
        foreach (string a in Achievements)
        {
            op.chievos.Add(new Chievo { name = a.Split('|')[0], description = a.Split('|')[1] });
        }

        ScoreObj popup = Make("ScorePopup", root, false).AddComponent<ScoreObj>();
        popup.dScore = popup.gameObject.AddComponent<UILabel>();
        popup.tw = popup.gameObject.AddComponent<TweenPosition>();
        // Disabled so the popup's tween stays still until it is started; when it ends, the tweener
        // sends DoneTween to the popup's own object.
        popup.tw.enabled = false;
        popup.tw.eventReceiver = popup.gameObject;
        popup.tw.callWhenFinished = "DoneTween";

        GameObject unit = Make("Tile", root, false);
        unit.AddComponent<UIWidget>();
        unit.AddComponent<Animation>();
        op.unitPrefab = unit.AddComponent<UnitObj>();
        op.unitPrefab.op = op;
        op.unitPrefab.bg = Sprite("TileBackground", unit, "tile");
        op.unitPrefab.dValue = Label("TileValue", unit, string.Empty);
        op.unitPrefab.curve = new AnimationCurve();
        op.unitPrefab.twSc = unit.AddComponent<UITweener>();
        op.unitPrefab.twRo = unit.AddComponent<UITweener>();
        op.unitPrefab.twSc.duration = op.unitPrefab.twRo.duration = 0.2f;
        // One colour set per theme, 0 to 3, each built by Colours below.
        op.unitPrefab.allColors = Colours(0);
        op.unitPrefab.allColorsB = Colours(1);
        op.unitPrefab.allColorsC = Colours(2);
        op.unitPrefab.allColorsD = Colours(3);
        op.unitPrefab.scorePrefab = popup.gameObject;
        op.unitPrefab.scoreParent = play;

        // The menu: tabs local, world, friends and settings.
        GameObject ui = gui.uiGroup = Make("UIGroup", root);
        gui.buttCloseUI = Label("CloseButton", ui, "X").gameObject;
        // The tab order is local, world, friends, settings; the indices 0 to 3 used below depend
        // on it, and the marks follow the same order.
        gui.tabGrs = new[] { "TabLocal", "TabWorld", "TabFriends", "TabSettings" }.Select(n => Make(n, ui)).ToArray();
        gui.marks = new[] { "MarkLocal", "MarkWorld", "MarkFriends", "MarkSettings" }.Select(n => Sprite(n, ui, "tab mark").gameObject).ToArray();
        // There are three score labels, one per scoring tab; slots 1 and 2 stay null until the
        // world and friends scroll views exist below, and settings has none.
        gui.topLabels = new[] { Label("LocalScores", gui.tabGrs[0], string.Empty), null, null };
        gui.gameOverGroup = Label("GameOver", gui.tabGrs[0], "GAME OVER").gameObject;
        gui.newHighScoreObj = Label("NewHighScore", gui.tabGrs[0], "NEW HIGHSCORE!").gameObject;
        // The brag button is kept in no field, so it can be reached only by its name, as the click
        // command does.
        Label("BragButton", gui.tabGrs[0], "BRAG");

        gui.scrollW = Make("WorldScroll", gui.tabGrs[1]).AddComponent<UIScrollView>();
        gui.topLabels[1] = Label("WorldScores", gui.scrollW.gameObject, string.Empty);
        gui.labelRankW = Label("WorldRank", gui.tabGrs[1], string.Empty);
        gui.labelPostAsW = Label("WorldPostAs", gui.tabGrs[1], string.Empty);
        gui.inputName = Make("Nickname", gui.tabGrs[1]).AddComponent<UIInput>();
        gui.inputName.label = Label("NicknameLabel", gui.inputName.gameObject, string.Empty);
        // This is set after the label is assigned, because the UIInput setter writes through to
        // label.text and would fail on a null label.
        gui.inputName.value = "Your nickname";

        gui.scrollF = Make("FriendsScroll", gui.tabGrs[2]).AddComponent<UIScrollView>();
        gui.topLabels[2] = Label("FriendsScores", gui.scrollF.gameObject, string.Empty);
        gui.labelRankF = Label("FriendsRank", gui.tabGrs[2], string.Empty);
        gui.labelPostAsF = Label("FriendsPostAs", gui.tabGrs[2], string.Empty);
        gui.fbObjs = new[] { Label("LogoutButton", gui.tabGrs[2], "LOG OUT").gameObject, Label("ChallengeButton", gui.tabGrs[2], "CHALLENGE FRIENDS").gameObject };
        gui.nonFBobjs = new[] { Label("LoginButton", gui.tabGrs[2], "LOG IN WITH FACEBOOK").gameObject };

        gui.labelTheme = Label("Theme", gui.tabGrs[3], string.Empty);
        gui.iconRes = Sprite("IconLowRes", gui.tabGrs[3], string.Empty);
        gui.iconSen = Sprite("IconLowSensitivity", gui.tabGrs[3], string.Empty);
        gui.iconSound = Sprite("IconSound", gui.tabGrs[3], string.Empty);
        gui.iconVibrate = Sprite("IconVibrate", gui.tabGrs[3], string.Empty);
        gui.iconAnim = Sprite("IconAnimation", gui.tabGrs[3], string.Empty);
        gui.buttQuit = Label("QuitButton", gui.tabGrs[3], "QUIT").gameObject;

        // The achievements screen and its list item.
        gui.chievoGroup = Make("AchievementsGroup", root);
        gui.chieParent = Make("AchievementList", gui.chievoGroup).AddComponent<UIScrollView>();
        // The grid sits on the scroll view's object, so Reposition lays the list items out in name
        // order, one cell height (200) apart.
        gui.chieParent.gameObject.AddComponent<UIGrid>();
        // The list item is an inactive template like the other prefabs; DispInfos fills its three
        // labels.
        ChievoObj item = Make("AchievementItem", root, false).AddComponent<ChievoObj>();
        item.labelName = Label("AchievementName", item.gameObject, string.Empty);
        item.labelDescription = Label("AchievementDescription", item.gameObject, string.Empty);
        item.labelPercent = Label("AchievementProgress", item.gameObject, string.Empty);
        gui.chiePrefab = item.gameObject;
    }

    static GameObject Make(string name, GameObject parent, bool active = true)
    {
        GameObject go = new GameObject(name);
        // A null parent leaves the object at the top of the hierarchy.
        go.transform.parent = parent?.transform;
        // Active defaults to true; only the prefab templates pass false.
        go.SetActive(active);
        return go;
    }

    static UILabel Label(string name, GameObject parent, string text)
    {
        GameObject go = Make(name, parent);
        go.AddComponent<LabelScale>();
        UILabel label = go.AddComponent<UILabel>();
        label.text = text;
        return label;
    }

    static UISprite Sprite(string name, GameObject parent, string sprite)
    {
        UISprite s = Make(name, parent).AddComponent<UISprite>();
        s.spriteName = sprite;
        return s;
    }

    /// <summary>Placeholder tile colours for a theme: a ramp from light to dark over the values 2 to 2048.</summary>
    static Color[] Colours(int theme)
    {
        // There are eleven colours, for 2, 4, up to 2048. Each channel falls from 0.9 by 0.08 a
        // step, except the one the theme pins at 1: theme 0 pins none and gives greys from 0.9
        // down to 0.1, while theme 1 at i = 10 gives (1, 0.1, 0.1).
        return Enumerable.Range(0, 11).Select(i => new Color(theme == 1 ? 1 : 0.9f - i * 0.08f, theme == 2 ? 1 : 0.9f - i * 0.08f, theme == 3 ? 1 : 0.9f - i * 0.08f)).ToArray();
    }
}

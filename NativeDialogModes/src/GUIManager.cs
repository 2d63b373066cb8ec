/*
 * Runs the menu screens: a local-score tab, a world leaderboard, a Facebook friends board and a
 * settings tab, along with score submission, an achievement list and settings stored in
 * PlayerPrefs. ShowTabLocal/World/FB/Setting all go through ShowUI, which records curTab, swaps
 * panels and schedules ExecuteUI to fill the chosen tab. On the friends tab, ExecuteUI may start
 * FBManager's login chain and wait until FBManager calls ExecuteUI back. highScore tracks the
 * local records, the current score and the stored highestscore key, which FBManager also reads
 * when bragging. Settings load once in Start; each toggle saves and then reapplies them.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook;
using JALMEZA.Gaming;


public class GUIManager : MonoBehaviour
{
    public Operator op;
    public FBManager fbMan;

    public int highScore = 0;

    public GameObject[] fbObjs;
    public GameObject[] nonFBobjs;

    public UIInput inputName;
    public GameObject uiGroup;
    public GameObject playGroup;
    public GameObject chievoGroup;
    public GameObject buttCloseUI;

    public GameObject[] tabGrs;
    public GameObject[] marks;
    public int curTab = 0;

    public GameObject loadingLabel;

    public GameObject buttQuit;
    public UILabel[] topLabels;
    public UILabel labelRankW;
    public UILabel labelRankF;
    public UILabel labelPostAsW;
    public UILabel labelPostAsF;
    public UIScrollView scrollW;
    public UIScrollView scrollF;

    public GameObject gameOverGroup;
    public GameObject newHighScoreObj;

    /// <summary>
    /// Set while the friends tab waits for FBManager; GetFriendFBCallBack clears it.
    /// </summary>
    public bool watingForFacebook = false;

    private string packageName = "com.examplestudio.The2048";

    void Start()
    {
        this.chievoGroup.SetActive(false);

        this.LoadSettings();

        // Local records are read only after Scores is initialised, and the highest of them seeds
        // highScore.
        Scores.Initialise(packageName, 10);

        Scores.Record[] localRecords = Scores.LocalScores;
        foreach (Scores.Record record in localRecords)
        {
            if (record.Score > this.highScore)
            {
                this.highScore = (int)record.Score;
            }
        }

        this.loadingLabel.SetActive(false);

        this.buttCloseUI.SetActive(false);
    }

    public void CheckFBUIchanged()
    {
        foreach (GameObject obj in this.fbObjs)
        {
            // fbObjs and nonFBobjs are set to opposite states, following FBManager's login flag.
            obj.SetActive(this.fbMan.isFBLoggedIn);

        }

        foreach (GameObject obj in this.nonFBobjs)
        {
            obj.SetActive(!this.fbMan.isFBLoggedIn);

        }

        // The post-as labels change only while logged in; after a logout they keep the last name
        // until ShowUI rewrites them.
        if (this.fbMan.isFBLoggedIn)
        {
            this.labelPostAsW.text = "Post score as:\n" + this.fbMan.fbName;
            this.labelPostAsF.text = "Post score as:\n" + this.fbMan.fbName;
        }
    }

    public void CloseUI()
    {
        // -1 matches none of ExecuteUI's tab branches, so a later ExecuteUI fills no tab.
        this.curTab = -1;
        this.uiGroup.SetActive(false);
        this.playGroup.SetActive(true);
    }

    public void RateApp()
    {
        string link = string.Empty;
        // These are independent checks. Other reuses the Amazon link, Appota picks its link by
        // platform, and any other store leaves link empty.
        if (this.op.initer.storeType == StoreType.AMZ)
        {
            link = this.op.initer.urlRateAmz;
        }
        if (this.op.initer.storeType == StoreType.GPlay)
        {
            link = this.op.initer.urlRateGoogle;
        }
        if (this.op.initer.storeType == StoreType.IOS)
        {
            link = this.op.initer.urlRateApple;
        }
        if (this.op.initer.storeType == StoreType.Other)
        {
            link = this.op.initer.urlRateAmz;
        }
        if (this.op.initer.storeType == StoreType.Appota)
        {
            if (this.op.initer.isOnIos)
            {
                link = this.op.initer.urlRateAppotaiOS;
            }
            else
            {
                link = this.op.initer.urlRateAppotaApk;
            }
        }

        print(link);

        Application.OpenURL(link);
    }

    public void MoreGame()
    {
        Application.OpenURL("http://games.examplestudio.example");
    }

    public void PostScore()
    {
        //submit local highscores
        Scores.Record[] records = Scores.LocalScores;
        // highScore becomes the largest of itself, the current score and every local record. For
        // example, 2500, a current score of 3000 and a best record of 2800 give 3000.
        if (this.op.sc > this.highScore)
        {
            this.highScore = this.op.sc;
        }

        foreach (Scores.Record record in records)
        {
            if (record.Score > this.highScore)
            {
                this.highScore = (int)record.Score;
            }
        }

        // Stored so that FBManager's brag and ExecuteUI's new-highscore check read the same value.
        PlayerPrefs.SetInt("highestscore", highScore);

        // Sized to one so the final print can read rr[0] even when nothing is submitted.
        Scores.SubmitResult[] rr = new Scores.SubmitResult[1];

        // The Facebook path needs an open SDK session and both cached values; the score is filed
        // under the player's Facebook ID.
        if (FB.IsLoggedIn && !string.IsNullOrEmpty(fbMan.fbName) && !string.IsNullOrEmpty(fbMan.fbID))
        {
            Scores.RecordID[] rids = new Scores.RecordID[1];
            rids[0].Type = Scores.RecordIDTypes.FacebookID;
            rids[0].Value = this.fbMan.fbID;
            rr = Scores.Submit(this.fbMan.fbName, (uint)highScore, rids);

            if (rr[0].Successed)
            {
                this.Toast("Submit Successed");
                this.ExecuteUI();
            }
            else
            {
                this.Toast("This score wasn't submitted.");
            }
        }
        else if (!string.IsNullOrEmpty(this.inputName.value) && this.inputName.value != "Your nickname")
        {
            // Reached only with a typed name other than the placeholder text "Your nickname"; the
            // record is stored without a Facebook ID.
            rr[0] = Scores.Submit(this.inputName.value, (uint)highScore);

            if (rr[0].Successed)
            {
                this.Toast("Submit Successed");
                this.ExecuteUI();
            }
            else
            {
                this.Toast("This score wasn't submitted.");
            }
        }
        else
        {
            // With no usable name, the field is focused with a prompt and nothing is submitted.
            this.inputName.label.text = "Please enter your name";
            this.inputName.isSelected = true;
        }

        print("SubmitResult " + rr[0].Successed);
    }

    private static string ConvertScore(uint ss)
    {
        // Builds a score in NGUI color tags followed by dot padding, two dots for each digit short
        // of 8. For 1234 the loop runs for i = 4 to 7 and adds 8 dots; scores with 8 or more
        // digits get none.
        string s = "[0054ff]" + ss + "[-][ffffff]";
        for (int i = ss.ToString().Length; i < 8; i++)
        {
            s += "..";
        }
        s += "[-]";

        return s;
    }


    public void ShowTabLocal()
    {
        ShowUI(0);
    }

    public void ShowTabWorld()
    {
        ShowUI(1);
    }

    public void ShowTabFB()
    {
        ShowUI(2);
    }

    public void ShowTabSetting()
    {
        ShowUI(3);
    }

    private void ShowUI(int tabIndex)
    {
        // The quit button is hidden on iOS only.
        if (this.op.initer.isOnIos)
        {
            this.buttQuit.SetActive(false);
        }
        else
        {
            this.buttQuit.SetActive(true);
        }
        this.loadingLabel.SetActive(true);
        this.curTab = tabIndex;
        this.playGroup.SetActive(false);
        this.uiGroup.SetActive(true);

        foreach (GameObject tabGr in this.tabGrs)
        {
            tabGr.SetActive(false);
        }
        // tabGrs and marks need an entry for each tab index from 0 to 3; exactly one of each is
        // left active.
        this.tabGrs[tabIndex].SetActive(true);

        foreach (GameObject mark in this.marks)
        {
            mark.SetActive(false);
        }
        this.marks[tabIndex].SetActive(true);

        this.CheckFBUIchanged();
        this.labelPostAsW.text = "Post score as:\n" + this.fbMan.fbName;
        this.labelPostAsF.text = "Post score as:\n" + this.fbMan.fbName;

        // Filling the tab is deferred to a later frame so the panel switch and loading label
        // appear first.
        Invoke("ExecuteUI", 0.01f);

    }

    public void ExecuteUI()
    {
        this.CheckFBUIchanged();
        this.loadingLabel.SetActive(true);
        if (this.curTab == 0)
        {
            // A finished game (Over, Win or Lose) shows the game-over group; with no game data the
            // group stays hidden.
            if (this.op.gameData != null && (this.op.gameData.State == JALMEZA.Gaming.The2048.GameStates.Over || this.op.gameData.State == JALMEZA.Gaming.The2048.GameStates.Win || this.op.gameData.State == JALMEZA.Gaming.The2048.GameStates.Lose))
            {
                gameOverGroup.SetActive(true);

                // This runs before highestscore is rewritten below, so the new-highscore badge
                // shows only when this game beats the stored best.
                if (this.op.sc > PlayerPrefs.GetInt("highestscore"))
                {
                    newHighScoreObj.SetActive(true);
                    this.highScore = this.op.sc;
                }
                else
                {
                    newHighScoreObj.SetActive(false);
                }
            }
            else
            {
                gameOverGroup.SetActive(false);
            }

            this.topLabels [0].text = "[b9b9b9]Your score: [-]" + "[2072ee]" + op.sc + "[-]" + "[b9b9b9]\n\nDevice highscores:[-][2072ee]\n\n";
            Scores.Record[] records = Scores.LocalScores;
            foreach (Scores.Record record in records)
            {
                this.topLabels[0].text += "  " + record.Score + "\n";
                if (record.Score > this.highScore)
                {
                    this.highScore = (int)record.Score;
                }
            }

            // The best of the current value and the local records is written back each time the
            // local tab is drawn.
            PlayerPrefs.SetInt("highestscore", highScore);

            this.loadingLabel.SetActive(false);
        }
        else if (this.curTab == 1)
        {
            // The rank is for the current game's score, not the stored best.
            uint rank2048 = Scores.RequestRank(
				(uint)this.op.sc,
				Scores.OrderTypes.Highest
            );

            this.labelRankW.text = "Your rank with current score: " + rank2048;
            
            // Only records under device ids are listed, up to 50, highest first. Scores of
            // 999999 or more are skipped.
            Scores.Record[] records = Scores.RequestByType(
				Scores.RecordIDTypes.DeviceID,
                50,
                Scores.OrderTypes.Highest);

            // Reset both before and after replacing the text, so the scroll view sits at its start
            // once the new list is in place.
            scrollW.ResetPosition();
            this.topLabels[1].text = string.Empty;

            for (int i = 0; i < records.Length; i++)
            {
                Scores.Record record = records[i];
                if (record.Score < 999999)
                {
                    this.topLabels[1].text += "\n" + ConvertScore(record.Score) + "[704089]" + record.Nickname + "[-]";
                }
            }

            scrollW.ResetPosition();

            this.loadingLabel.SetActive(false);

        }
        else if (this.curTab == 2)
        {
            // Either flag counts, because isFBLoggedIn can come from the cached login while the
            // SDK session is not yet open.
            if (this.fbMan.isFBLoggedIn || FB.IsLoggedIn)
            {
                // An empty friend list starts FBManager's login chain. Its last callback clears
                // watingForFacebook and calls ExecuteUI again, which then draws the list.
                if (this.fbMan.allFBFriends.Count == 0)
                {
                    scrollF.ResetPosition();
                    this.topLabels[2].text = "Loading Friends Scores...";
                    scrollF.ResetPosition();
                    this.loadingLabel.SetActive(true);

                    this.watingForFacebook = true;

                    this.fbMan.FBlogIn();
                }
            }

            // Skipped while waiting, which leaves the loading text and label in place.
            if (!this.watingForFacebook)
            {
                scrollF.ResetPosition();
                this.topLabels[2].text = string.Empty;

                foreach (FBfriend f in this.fbMan.allFBFriends)
                {
                    this.topLabels[2].text += "\n" + ConvertScore(f.score) + "[704089]" + f.name + "[-]";
                }

                scrollF.ResetPosition();
                this.loadingLabel.SetActive(false);
            }
        }
        else if (curTab == 3)
        {
            // Settings need no data, so only the loading label is hidden.
            this.loadingLabel.SetActive(false);
        }
    }

    public Toast toastComp;

    public void Toast(string message)
    {
        // The component is enabled before each toast is displayed.
        this.toastComp.enabled = true;

        this.toastComp.DisplayToast(message);
    }

    public GameObject chiePrefab;
    public UIScrollView chieParent;
	public List<ChievoObj> allChieObj = new List<ChievoObj>();
    
    public void ShowAchievements()
    {
        // Refreshes op.chievos before the rows are built or updated.
        this.op.ReadAchievements();

        this.uiGroup.SetActive(false);
        this.chievoGroup.SetActive(true);

        this.chieParent.ResetPosition();
        
        // When the row count differs, a new row is created for each achievement and appended. When
        // the counts match, the existing rows are refilled in order.
        if (this.allChieObj.Count != this.op.chievos.Count)
        {
            for (int i = 0; i < this.op.chievos.Count; i++)
            {
                ChievoObj chiObj = NGUITools.AddChild(this.chieParent.gameObject, chiePrefab).GetComponent<ChievoObj>();

                chiObj.name = this.op.chievos[i].name;
                chiObj.description = this.op.chievos[i].description;
                chiObj.percent = this.op.chievos[i].per;

                // Two-digit prefixes such as 03 and 12 make the objects sort by index when ordered
                // by name. From index 100 on, no name is set here.
                if (i < 10)
                {
                    chiObj.gameObject.name = "0" + i + " comp.name";
                }
                else if (i >= 10 && i < 100)
                {
                    chiObj.gameObject.name = i + " comp.name";
                }

                chiObj.gameObject.SetActive(true);
                this.allChieObj.Add(chiObj);
                chiObj.DispInfos();
            }
        }
        else
        {
            for (int i = 0; i < this.op.chievos.Count; i++)
            {
                ChievoObj chiObj = this.allChieObj[i];

                chiObj.name = this.op.chievos[i].name;
                chiObj.description = this.op.chievos[i].description;
                chiObj.percent = this.op.chievos[i].per;

                this.allChieObj[i].DispInfos();
            }
        }

        // SendMessage calls Reposition on any component of the scroll view's GameObject that has
        // it, laying out the rows before scrolling back to the start.
        this.chieParent.SendMessage("Reposition");
        this.chieParent.ResetPosition();
        
    }

    public void CloseAchievements()
    {
        this.chievoGroup.SetActive(false);
        this.uiGroup.SetActive(true);
    }

    #region SETTINGS

    /// <summary>
    /// Holds the low-res value at load time; ApplySetting reloads the scene when canLowRes differs
    /// from it.
    /// </summary>
    public bool lastLowRes = false;
    public bool canLowRes = false;
    public bool canLowSen = false;
    public bool canSound;
    public bool canVibrate;
    public bool canAnim = true;
    public int theme = 0;


    public UILabel labelTheme;
    public UISprite iconRes;
    public UISprite iconSen;
    public UISprite iconSound;
    public UISprite iconVibrate;
    public UISprite iconAnim;
    public UIRoot rootUI;

    public void LoadSettings()
    {
        //first time
        if (PlayerPrefs.GetInt("notFirstTime") != 1)
        {
            // On first launch, sound, vibration and animation are turned on. Low-res,
            // low-sensitivity and theme stay 0, since GetInt returns 0 for a missing key.
            PlayerPrefs.SetInt("canSound", 1);
            PlayerPrefs.SetInt("canVibrate", 1);
            PlayerPrefs.SetInt("canAnim", 1);

            PlayerPrefs.SetInt("notFirstTime", 1);
        }

        // Any non-zero stored value counts as on.
        if (PlayerPrefs.GetInt("canLowRes") == 0)
        {
            canLowRes = false;
        }
        else
        {
            canLowRes = true;
        }
        // Records the low-res value in force now so ApplySetting can detect a change.
        this.lastLowRes = this.canLowRes;

        if (PlayerPrefs.GetInt("canLowSen") == 0)
        {
            canLowSen = false;
        }
        else
        {
            canLowSen = true;
        }

        if (PlayerPrefs.GetInt("canSound") == 0)
        {
            canSound = false;
        }
        else
        {
            canSound = true;
        }

        if (PlayerPrefs.GetInt("canVibrate") == 0)
        {
            canVibrate = false;
        }
        else
        {
            canVibrate = true;
        }

        if (PlayerPrefs.GetInt("canAnim") == 0)
        {
            canAnim = false;
        }
        else
        {
            canAnim = true;
        }

        theme = PlayerPrefs.GetInt("theme");

        ApplySetting();
    }

    void ApplySetting()
    {
        if (canLowRes)
        {
            iconRes.spriteName = "butt toggle ON";
        }
        else
        {
            iconRes.spriteName = "butt toggle OFF";
        }

        if (canLowSen)
        {
            iconSen.spriteName = "butt toggle ON";
        }
        else
        {
            iconSen.spriteName = "butt toggle OFF";
        }

        if (canSound)
        {
            iconSound.spriteName = "butt toggle ON";
        }
        else
        {
            iconSound.spriteName = "butt toggle OFF";
        }

        if (canVibrate)
        {
            iconVibrate.spriteName = "butt toggle ON";
        }
        else
        {
            iconVibrate.spriteName = "butt toggle OFF";
        }

        if (canAnim)
        {
            iconAnim.spriteName = "butt toggle ON";
        }
        else
        {
            iconAnim.spriteName = "butt toggle OFF";
        }

        //theme
        this.labelTheme.text = "CHANGE THEME: " + this.theme;

        // Every unit gets the animation flag and theme and is marked for reapplying.
        foreach (int x in this.op.allUnits.Keys)
        {
            this.op.allUnits[x].canAnim = this.canAnim;
            this.op.allUnits[x].theme = this.theme;
            this.op.allUnits[x].needReApply = true;
        }

        //display settings
        int screenH = UnityEngine.Screen.height;
        int screenW = UnityEngine.Screen.width;

        // Low-res caps the UI root's maximum height at 720. Otherwise it uses the larger screen
        // side, for example 1920 on a 1080×1920 screen.
        if (canLowRes)
        {
            this.rootUI.maximumHeight = 720;
        }
        else
        {
            if (screenH > screenW)
            {
                this.rootUI.maximumHeight = screenH;
            }
            else
            {
                this.rootUI.maximumHeight = screenW;
            }
        }

        // A changed low-res setting reloads scene 1. On reload, LoadSettings sets lastLowRes equal
        // to canLowRes again, so the reload happens only once.
        if (this.lastLowRes != this.canLowRes)
        {
            Application.LoadLevel(1);
        }

    }

    /// <summary>
    /// Writes each flag as 1 or 0, plus the theme index, under the keys LoadSettings reads.
    /// </summary>
    void SaveSetting()
    {
        if (canLowSen)
        {
            PlayerPrefs.SetInt("canLowSen", 1);
        }
        else
        {
            PlayerPrefs.SetInt("canLowSen", 0);
        }

        if (canLowRes)
        {
            PlayerPrefs.SetInt("canLowRes", 1);
        }
        else
        {
            PlayerPrefs.SetInt("canLowRes", 0);
        }

        if (canSound)
        {
            PlayerPrefs.SetInt("canSound", 1);
        }
        else
        {
            PlayerPrefs.SetInt("canSound", 0);
        }

        if (canVibrate)
        {
            PlayerPrefs.SetInt("canVibrate", 1);
        }
        else
        {
            PlayerPrefs.SetInt("canVibrate", 0);
        }

        if (canAnim)
        {
            PlayerPrefs.SetInt("canAnim", 1);
        }
        else
        {
            PlayerPrefs.SetInt("canAnim", 0);
        }

        PlayerPrefs.SetInt("theme", theme);
    }

    public void ToggleLowRes()
    {
        this.canLowRes = !this.canLowRes;
        // Saving must come before ApplySetting, because a scene reload reads canLowRes back from
        // PlayerPrefs in LoadSettings.
        this.SaveSetting();
        this.ApplySetting();
    }

    public void ToggleLowSen()
    {
        this.canLowSen = !this.canLowSen;
        this.SaveSetting();
        this.ApplySetting();
    }

    public void ToggleSound()
    {
        this.canSound = !this.canSound;
        this.SaveSetting();
        this.ApplySetting();
    }

    public void ToggleVibrate()
    {
        this.canVibrate = !this.canVibrate;
        this.SaveSetting();
        this.ApplySetting();
    }

    public void ToggleAnimation()
    {
        this.canAnim = !this.canAnim;
        this.SaveSetting();
        this.ApplySetting();
    }

    public void ChangeTheme()
    {
        // Themes cycle 0, 1, 2, 3 and back to 0.
        if (theme < 3)
        {
            theme += 1;
        }
        else
        {
            theme = 0;
        }

        this.SaveSetting();
        this.ApplySetting();
    }

    public void QuitApp()
    {
        Application.Quit();
    }

    #endregion

    void Update()
    {
        // Escape (the Android back key) or Menu opens settings during play, or closes the menu
        // once a game has started. Otherwise it does nothing.
        if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.Menu))
        {
            if (this.playGroup.activeInHierarchy)
            {
                this.ShowTabSetting();
            }
            else if (this.op.gameStarted)
            {
                this.CloseUI();
            }
        }
    }

    public void CancelLoading()
    {
        // Only hides the label; a pending ExecuteUI or Facebook callback can still show it again.
        this.loadingLabel.SetActive(false);
    }
}

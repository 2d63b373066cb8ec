/*
 * Drives the whole game through the GameRun harness. Each test seeds saved state with Save or
 * PlayerPrefs and boots a scene with Start. It then feeds scripted commands through Run, such as
 * keys, clicks naming an object and a method, swipes, typing and waits. Finally it checks label
 * text, which objects are shown, the Operator's fields and the captured log in output.
 * EngineLoop.Errors gathers errors raised while the loop runs, and several tests end by requiring
 * it to be empty.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests : GameRun
{
    [Fact]
    public void BootShowsLoadingProgressAppliesTheConfigAndLoadsTheGame()
    {
        // Boot takes the real startup path instead of Start, so the loading screen exists and its
        // progress text can be sampled.
        EngineLoop.Reset();
        Game.Boot();
        string loading = string.Empty;
        // Four zero-second waits sample the loading label once each, joined with ';', so the
        // assertion finds the 30 % stage whichever sample showed it.
        for (int i = 0; i < 4; i++)
        {
            Game.Wait(0);
            loading += Text("LoadingLabel") + ";";
        }
        Assert.Contains("LOADING... \n30 %;", loading);
        // After forty frames loading has finished, the loading label is destroyed and InitScene
        // holds the values read from the served config.
        Frames(40);
        InitScene init = Game.Find("InitScene").GetComponent<InitScene>();
        Assert.Equal("Smooth2048", init.gameName);
        Assert.Equal("market://details?id=com.examplestudio.The2048", init.urlRateGoogle);
        Assert.Same(init, Op.initer);
        Assert.Null(Game.Find("LoadingLabel"));
        Assert.Contains("FB.Init completed", output.ToString());
        Assert.Contains("AdMob init: ca-app-pub-0000000000000000/1111111111", output.ToString());
        // Split gives one more part than there are matches, so a length of 2 means exactly one
        // banner request was logged.
        Assert.Equal(1, output.ToString().Split("AdMob banner: SMART_BANNER at BOTTOM").Length - 1);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void ConfigTagsAreReadInOrderAndABadVersionReadsAsNoUpdate()
    {
        Start();
        GameObject init = Game.Find("InitScene");
        // Raw config text goes straight to ProcessInfos, mixing \r\n and \n endings; %20 in the
        // name reads back as a space. The assertions expect placement 3 to give BOTTOM_LEFT and
        // version 7 to mark the app as old, with an update toast.
        init.SendMessage("ProcessInfos", "[gameName]My%20Game\r\n[versionGoogle]7\n[placement]3\n[rateGOOGLE]market://x\n[smart]no\n");
        Game.Wait(0.1f);
        InitScene scene = init.GetComponent<InitScene>();
        Assert.Equal("My Game", scene.gameName);
        Assert.Equal(AdMobLocation.BOTTOM_LEFT, scene.placement);
        Assert.True(scene.oldVersion);
        Assert.Equal("New version of this app is available, please update for new features!", Text("ToastLabel"));

        // The second half serves a 2048.txt whose versionGoogle tag is empty; the other tags still
        // apply, including adGOOLE, which feeds the AdMob init.
        string folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "2048.txt"), "[versionGoogle]\n[gameName]Other\n[adGOOLE]ca-x\n");
        GameServer server = Setup.StartServer(folder);
        Start();
        // The server can stop straight after Start because the values checked below were already
        // read during Start.
        server.Stop();
        Assert.Equal("Other", Game.Find("InitScene").GetComponent<InitScene>().gameName);
        Assert.Contains("AdMob init: ca-x", output.ToString());
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void ServerDateCountsEachPlayDayOnce()
    {
        // Score 0 with two tiles of 2 in the bottom row at x 0 and x 3.
        Save(0, (0, 0, 2), (3, 0, 2));
        Start();
        Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), Op.today);
        // Two moves on the same day must leave playDay at 1 and record today as lastDay.
        Run("key LeftArrow", "wait 0.4", "key RightArrow", "wait 0.4");
        Assert.Equal(1, PlayerPrefs.GetInt("playDay"));
        Assert.Equal(Op.today, PlayerPrefs.GetString("lastDay"));

        // Backdating lastDay makes the next move count as a new play day, so playDay becomes 2 and
        // achievement 21 reads 20.
        PlayerPrefs.SetString("lastDay", "2000-01-01");
        Start();
        Run("key LeftArrow", "wait 0.4");
        Assert.Equal(2, PlayerPrefs.GetInt("playDay"));
        Assert.Equal(20, Op.chievos[21].per);
    }

    [Fact]
    public void FirstRunShowsSettingsAndNewGameStartsTwoTiles()
    {
        // With no saved game, Start opens the settings tab and leaves the board hidden and
        // unstarted.
        Start();
        Assert.True(Shown("TabSettings"));
        Assert.False(Shown("PlayGroup"));
        Assert.False(Op.gameStarted);

        Run("click Operator NewGame", "wait 0.6");
        Assert.True(Op.gameStarted);
        Assert.True(Shown("PlayGroup"));
        Assert.Equal(2, Op.allUnits.Count);
        // Board rows are joined and split on "2#", so two separators mean two tiles of value 2.
        Assert.Equal(2, string.Concat(Game.Board(Op)).Split("2#").Length - 1);
    }

    [Fact]
    public void MovesByKeyAndSwipeSlideMergeScoreAndSave()
    {
        // Two 2s side by side in the bottom row plus an 8 in the far corner.
        Save(0, (0, 0, 2), (1, 0, 2), (3, 3, 8));
        Start();
        // A leftward swipe merges 2+2, so the score becomes 4. Board rows run from y 3 down to y
        // 0, so the merged tile at (0, 0) starts row index 3.
        Run("swipe -300 0 1500", "wait 0.8");
        Assert.Equal("4 / 0", Text("Score"));
        Assert.StartsWith("   4#d1d1d1", Game.Board(Op)[3]);
        Assert.Equal("+4", Text("ScorePopup(Clone)"));
        Assert.Contains("Sound score", output.ToString());
        Assert.Contains("Vibrate", output.ToString());
        // The unit at index 1 is the one expected to play the Score animation after the merge.
        Assert.Equal("Score", Op.allUnits[1].animation.playing);
        // Each move writes the serialized game to saveGame.
        Assert.Equal(Op.gameData.SerializedString, PlayerPrefs.GetString("saveGame"));

        string saved = PlayerPrefs.GetString("saveGame");
        Run("key RightArrow", "wait 0.1");
        // The swipe sound is now counted twice, once for each move.
        Assert.Equal(2, output.ToString().Split("Sound swipe").Length - 1);
        Assert.NotEqual(saved, PlayerPrefs.GetString("saveGame"));
        Assert.Equal(Op.gameData.SerializedString, PlayerPrefs.GetString("saveGame"));
        // After two seconds the score popup has been destroyed.
        Game.Wait(2);
        Assert.Null(Game.Find("ScorePopup(Clone)"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void SlowSwipeIsDroppedUnderLowSensitivity()
    {
        Save(0, (0, 0, 2), (3, 3, 8));
        Start();
        // With low sensitivity on, a swipe with 500 as its third value is rejected and logged as
        // "Swipe false"; the board keeps its 2 tiles. The same swipe with 1500 is accepted and
        // adds a third tile.
        Run("click GUIManager ToggleLowSen", "swipe 300 0 500", "wait 0.4");
        Assert.Contains("Swipe false", output.ToString());
        Assert.Equal(2, Op.gameData.CurrentTitles.Length);
        Run("swipe 300 0 1500", "wait 0.1");
        Assert.Equal(3, Op.gameData.CurrentTitles.Length);
    }

    [Fact]
    public void SavedGameResumesAfterARestartAndCClearsIt()
    {
        // A saved game with score 12, a 4 at (2, 1) and an 8 at (0, 3).
        Save(12, (2, 1, 4), (0, 3, 8));
        Start();
        Assert.True(Op.gameStarted);
        Assert.True(Shown("PlayGroup"));
        Assert.Equal("12 / 0", Text("Score"));
        // The 8 at y 3 shows at the start of row index 0, since row index = 3 - y.
        Assert.StartsWith("   8#bcbcbc", Game.Board(Op)[0]);
        Assert.Contains("4#d1d1d1", Game.Board(Op)[2]);

        // The C key empties saveGame, so the next Start finds no game to resume.
        Run("key C");
        Assert.Equal(string.Empty, PlayerPrefs.GetString("saveGame"));
        Start();
        Assert.False(Op.gameStarted);
    }

    [Fact]
    public void GameEndSubmitsTheLocalScoreAndShowsTheLocalTab()
    {
        // Fills all 16 cells as a checkerboard: (x + y) even gives 2 and odd gives 4, e.g. (1, 0)
        // is 4. No two neighbours are equal, so the up move ends the game.
        Save(1000, Enumerable.Range(0, 16).Select(i => (i % 4, i / 4, (i % 4 + i / 4) % 2 == 0 ? 2 : 4)).ToArray());
        Start();
        Run("key UpArrow", "wait 0.3");
        Assert.False(Op.gameStarted);
        Assert.Equal(string.Empty, PlayerPrefs.GetString("saveGame"));
        Assert.True(Shown("TabLocal"));
        Assert.True(Shown("GameOver"));
        Assert.True(Shown("NewHighScore"));
        // On game over the close button is hidden, so the local tab cannot be dismissed.
        Assert.False(Shown("CloseButton"));
        Assert.StartsWith("[b9b9b9]Your score: [-][2072ee]1000[-]", Text("LocalScores"));
        Assert.Contains("  1000\n", Text("LocalScores"));
        Assert.Equal(1000, PlayerPrefs.GetInt("highestscore"));
        // The game-over score also reaches the Scores local list, whose last record holds 1000.
        Assert.Equal(1000u, JALMEZA.Gaming.Scores.LastSubmittedRecord.Score);
    }

    [Fact]
    public void TabsCloseAndTheEscapeKey()
    {
        Save(0, (0, 0, 2));
        Start();
        // The world tab shows its mark and rank line and hides the local tab.
        Run("click GUIManager ShowTabWorld", "wait 0.2");
        Assert.True(Shown("TabWorld"));
        Assert.True(Shown("MarkWorld"));
        Assert.False(Shown("TabLocal"));
        Assert.StartsWith("Your rank with current score: ", Text("WorldRank"));
        Run("click GUIManager ShowTabFB", "wait 0.2");
        Assert.True(Shown("TabFriends"));
        Assert.True(Shown("LoginButton"));
        Run("click GUIManager CloseUI");
        Assert.True(Shown("PlayGroup"));
        // Escape from the board opens the settings tab, and the Menu key returns to the board.
        Run("key Escape", "wait 0.1");
        Assert.True(Shown("TabSettings"));
        Run("key Menu");
        Assert.True(Shown("PlayGroup"));
    }

    [Fact]
    public void SettingsAreSavedShownAndKeptAfterARestart()
    {
        Save(0, (0, 0, 2));
        Start();
        // Each setting is toggled once and the theme changed once, then a second Start checks they
        // were stored. Sound, vibrate and animation end OFF and low sensitivity ends ON.
        Run("click GUIManager ToggleSound", "click GUIManager ToggleVibrate", "click GUIManager ToggleAnimation", "click GUIManager ToggleLowSen", "click GUIManager ChangeTheme");
        Start();
        Assert.Equal("butt toggle OFF", Game.Find("IconSound").GetComponent<UISprite>().spriteName);
        Assert.Equal("butt toggle OFF", Game.Find("IconVibrate").GetComponent<UISprite>().spriteName);
        Assert.Equal("butt toggle OFF", Game.Find("IconAnimation").GetComponent<UISprite>().spriteName);
        Assert.Equal("butt toggle ON", Game.Find("IconLowSensitivity").GetComponent<UISprite>().spriteName);
        Assert.Equal("CHANGE THEME: 1", Text("Theme"));
        Assert.Contains("2#ffe5e5", Game.Board(Op)[3]);
        Assert.False(Gui.canSound || Gui.canVibrate || Gui.canAnim);

        // Escape opens settings, and a second theme change alters the tile text of the value 2
        // tile in row 3.
        Run("key Escape", "click GUIManager ChangeTheme", "click GUIManager CloseUI");
        Assert.Contains("2#e5ffe5", Game.Board(Op)[3]);

        Operator before = Op;
        // Toggling low resolution rebuilds the scene, so Op is a new Operator, the UI root caps
        // height at 720 and canLowRes is stored as 1.
        Run("click GUIManager ToggleLowRes", "wait 0.3");
        Assert.NotSame(before, Op);
        Assert.Equal(720, Game.Find("UI Root").GetComponent<UIRoot>().maximumHeight);
        Assert.Equal(1, PlayerPrefs.GetInt("canLowRes"));
    }

    [Fact]
    public void RateMoreGamesCancelLoadingAndQuit()
    {
        Start();
        // Rate and more-games open their URLs, and CancelLoading hides the loading overlay.
        Run("click GUIManager RateApp", "click GUIManager MoreGame", "click GUIManager CancelLoading");
        Assert.Contains("Open URL: market://details?id=com.examplestudio.The2048", output.ToString());
        Assert.Contains("Open URL: http://games.examplestudio.example", output.ToString());
        Assert.False(Shown("Loading"));
        Run("click GUIManager QuitApp");
        Assert.True(EngineLoop.QuitRequested);
    }

    [Fact]
    public void ToastsQueueThreeSecondsEachThenFade()
    {
        Start();
        // Two toasts are queued; the first shows at once and the second only after three seconds.
        Gui.Toast("first");
        Gui.Toast("second");
        Game.Wait(0.2f);
        Assert.Equal("first", Text("ToastLabel"));
        Game.Wait(3);
        Assert.Equal("second", Text("ToastLabel"));
        Assert.True(Shown("ToastLabel"));
        // Another 3.5 seconds lets the second toast fade, leaving its label hidden and the toast
        // component disabled.
        Game.Wait(3.5f);
        Assert.False(Shown("ToastLabel"));
        Assert.False(Gui.toastComp.enabled);
    }

    [Fact]
    public void LabelsShrinkOnShortScreens()
    {
        // SCREEN sets a 480x640 screen, which should shrink the Theme label to font size 21 and
        // cap the UI root at 640.
        Environment.SetEnvironmentVariable("SCREEN", "480x640");
        try
        {
            Start();
            Assert.Equal(21, Game.Find("Theme").GetComponent<UILabel>().fontSize);
            Assert.Equal(640, Game.Find("UI Root").GetComponent<UIRoot>().maximumHeight);
        }
        finally
        {
            // Cleared in finally so later tests get the default screen even if an assertion fails.
            Environment.SetEnvironmentVariable("SCREEN", null);
        }
    }

    [Fact]
    public void AchievementsProgressUnlockWithAToastAndAreSaved()
    {
        // Score 150 with two 32s in the bottom row; the left move merges them into 64, raising the
        // score to 214.
        Save(150, (0, 0, 32), (1, 0, 32), (3, 3, 2));
        Start();
        Run("key LeftArrow", "wait 0.2");
        // Crossing 200 completes achievement 3, named Score 200, and achievement 10 completes with
        // the same move.
        Assert.Equal(100, Op.chievos[3].per);
        Assert.Equal(100, Op.chievos[10].per);
        Assert.Equal(42, Op.chievos[4].per);
        Assert.Equal("New Achievement Unlocked!\nScore 200", Text("ToastLabel"));
        // savedAchievement stores each percent in achievement order separated by '|', so slots 3
        // and 4 hold 100 and 42.
        Assert.StartsWith("0|0|0|100|42|", PlayerPrefs.GetString("savedAchievement"));

        Start();
        // After a restart, ReadAchievements loads the stored percents back.
        Op.ReadAchievements();
        Assert.Equal(100, Op.chievos[10].per);
    }
}

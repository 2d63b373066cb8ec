/*
 * Runs the grid board game. Init builds a gameRows by gameRows grid of slot widgets, records each
 * slot's centre in allPosX and allPosY, then restores the save or prepares a new game. Swipes and
 * arrow keys go through PlayInput to GameLogic. DisplayResult then moves, creates or drops UnitObj
 * tiles keyed by tile ID, refreshes the score label and runs the achievement and game-over checks.
 * Progress is kept in PlayerPrefs: the board under "saveGame", achievement percentages as a
 * pipe-separated list, and a day counter driven by the server date InitScene supplies in today.
 * DisplayResult depends on Init having filled the position lists first.
 */
using UnityEngine;
using System.Collections;
using JALMEZA.Gaming.The2048;
using System.Collections.Generic;
using System;

[System.Serializable]
public class Chievo
{
    public string name;
    public string description;
    public int per;
}

public class Operator : MonoBehaviour
{
    public int gameRows = 4;
    public InitScene initer;
    public bool clearAchivements = false;
    public bool gameStarted;
    /// <summary>
    /// Current score, copied from gameData after each result.
    /// </summary>
    public int sc;
    public GUIManager guiMan;
    int size;
    /// <summary>
    /// Slot pitch in local units; every slot and tile position is a multiple of it plus the centre
    /// offset.
    /// </summary>
    private float move;
    public UnitObj unitPrefab;
    public UIWidget slotPrefab;
    public UIWidget slotsParent;
    public JALMEZA.Gaming.The2048.GameData gameData;
    /// <summary>
    /// Tile objects keyed by the game's tile ID, so each move can find and animate the object of an
    /// existing tile.
    /// </summary>
    public Dictionary<int, UnitObj> allUnits = new Dictionary<int, UnitObj>();
    public List<UIWidget> allSlots = new List<UIWidget>();
    /// <summary>
    /// Slot centres in row-major order (index = row * gameRows + column), filled by Init.
    /// </summary>
    public List<float> allPosX = new List<float> ();
    public List<float> allPosY = new List<float> ();
    public UILabel labelCurScore;
    public AudioClip swipeAu;
    public AudioClip scoreAu;
    /// <summary>
    /// Time of the last accepted move, used by PlayInput's 0.3 s throttle.
    /// </summary>
    private float lastInput;
    /// <summary>
    /// Direction of the last move, passed to each tile's Execute.
    /// </summary>
    private int lastDir;
    public GameObject playUI;
    /// <summary>
    /// Count of tiles whose value became 0 in the latest result, used by the first three
    /// achievements.
    /// </summary>
    int combo;
    /// <summary>
    /// Read by the tile-value achievements (indices 10 to 17); nothing in this class sets it.
    /// </summary>
    public int tu;
    public List<Chievo> chievos = new List<Chievo>();
    /// <summary>
    /// Raw achievement string; ReadAchievements loads it from PlayerPrefs only while this is empty.
    /// </summary>
    public string savedAchievement;
    public bool bragged;
    public bool challenged;
    public string today;
    public int playDay;

    void Start()
    {
        // Wipes only achievements and the day counter; the board saved under "saveGame" is
        // untouched.
        if (clearAchivements)
        {
            PlayerPrefs.SetString ("savedAchievement", string.Empty);
            PlayerPrefs.SetInt ("playDay", 0);
            PlayerPrefs.SetString ("lastDay", string.Empty);
        }
        StartCoroutine(Init());
    }

    public IEnumerator Init ()
    {
        guiMan.LoadSettings();
        playUI.SetActive (true);
        // Removes slots and tiles from any earlier run so the board is rebuilt from scratch.
        foreach (UIWidget slot in allSlots)
        {
            Destroy (slot.gameObject);
        }
        allSlots.Clear();
        allPosX.Clear();
        allPosY.Clear();
        foreach (int id in allUnits.Keys)
        {
            if (allUnits[id].gameObject != null)
            {
                Destroy (allUnits[id].gameObject);
            }
        }
        allUnits.Clear();

        yield return new WaitForFixedUpdate();
        // Both operands are ints, so the division truncates before the float is stored: a width of
        // 610 with 4 rows gives move 152 and size 152.
        move = slotsParent.width / gameRows;
        size = Mathf.FloorToInt (move);
        unitPrefab.gameObject.SetActive(true);
        slotPrefab.gameObject.SetActive(true);
        UIWidget unitPrefabWidget = unitPrefab.GetComponent<UIWidget>();
        // The chained assignment gives slot and tile prefabs the same square size.
        slotPrefab.height = slotPrefab.width = unitPrefab.GetComponent<UIWidget>().height = unitPrefabWidget.width = size;
        unitPrefab.gameObject.SetActive(false);
        slotPrefab.gameObject.SetActive(false);

        yield return new WaitForFixedUpdate ();
        // Rows are outer and columns inner, so slot (yy, xx) gets list index yy * gameRows + xx
        // and local position (xx * move, yy * move).
        for (int yy =0; yy < gameRows; yy++)
        {
            for (int xx =0; xx < gameRows; xx++)
            {
                UIWidget comp = NGUITools.AddChild(slotsParent.gameObject, slotPrefab.gameObject).GetComponent<UIWidget>();
                comp.transform.localPosition = new Vector2(xx * move, yy * move);
                comp.gameObject.name = yy + "  " + xx;
                allSlots.Add (comp);
                comp.gameObject.SetActive(true);
                // The recorded position is read while the pivot is Center; the pivot is then set
                // back to BottomLeft.
                comp.pivot = UIWidget.Pivot.Center;
                allPosX.Add (comp.transform.localPosition.x);
                allPosY.Add (comp.transform.localPosition.y);
                comp.pivot = UIWidget.Pivot.BottomLeft;
            }
        }

        yield return new WaitForFixedUpdate();
        // Checked only after the positions exist, because restoring a save calls DisplayResult,
        // which indexes allPosX.
        CheckSaveGame();

        // The measuring slots are replaced with new ones placed at the recorded centres with a
        // Center pivot.
        for (int ii =0; ii < allSlots.Count; ii++)
        {
            Destroy (allSlots[ii].gameObject);
        }
        allSlots.Clear();

        yield return new WaitForFixedUpdate ();
        for (int xx =0; xx < allPosX.Count; xx++)
        {
            UIWidget comp = NGUITools.AddChild(slotsParent.gameObject, slotPrefab.gameObject).GetComponent<UIWidget>();
            allSlots.Add (comp);
            comp.gameObject.SetActive(true);
            comp.pivot = UIWidget.Pivot.Center;
            comp.transform.localPosition = new Vector2(allPosX[xx], allPosY[xx]);
        }
        // Every slot after the first becomes a child of the first.
        for (int ss = 1; ss < allSlots.Count; ss++)
        {
            allSlots[ss].transform.parent = allSlots[0].transform;
        }
    }

    void CheckSaveGame ()
    {
        string savedGame = PlayerPrefs.GetString("saveGame");
        // A stored board is restored and drawn at once. Otherwise new game data is generated but
        // not drawn, gameStarted stays false and the settings tab opens.
        if (!string.IsNullOrEmpty(savedGame))
        {
            gameData = JALMEZA.Gaming.The2048.GameData.Deserialize(savedGame);
            guiMan.buttCloseUI.SetActive (true);
            gameStarted = true;
            guiMan.CloseUI ();
            DisplayResult();
        }
        else
        {
            gameStarted = false;
            gameData = GameLogic.GenerateNewGame(2, (uint)gameRows, (uint)gameRows);
            guiMan.ShowTabSetting();
        }
    }

    public void NewGame ()
    {
        gameData = GameLogic.GenerateNewGame(2, (uint)gameRows, (uint)gameRows);
        // The new board is saved before level 1 reloads, so the reloaded Operator's CheckSaveGame
        // restores it; InitScene persists and relinks in OnLevelWasLoaded.
        PlayerPrefs.SetString("saveGame", gameData.SerializedString);
        gameStarted = true;
        Application.LoadLevel(1);
        guiMan.buttCloseUI.SetActive (true);
    }

    void DisplayResult ()
    {
        Title[] curTitles = gameData.CurrentTitles;
        combo = 0;
        for (int ii = 0; ii < curTitles.Length; ii++)
        {
            if (allUnits.ContainsKey (curTitles[ii].ID))
            {
                // X and Y both index allPosX. Its first gameRows entries are row 0's columns at k
                // * move plus the centre offset, which on a square grid equal the row offsets too.
                allUnits[curTitles[ii].ID].destination = new Vector2(allPosX[curTitles[ii].X], allPosX[curTitles[ii].Y]);
                allUnits[curTitles[ii].ID].value = curTitles[ii].Value;
                allUnits[curTitles[ii].ID].Execute (lastDir);
                // A tile whose value became 0 is still animated by Execute above but leaves
                // allUnits, and each such tile adds one to combo.
                if (curTitles[ii].Value == 0)
                {
                    allUnits.Remove(curTitles[ii].ID);
                    combo++;
                }
            }
            else
            {
                // A tile ID not seen before gets a new object that starts at its destination and
                // copies the animation and theme settings from GUIManager.
                GameObject comp = NGUITools.AddChild (slotsParent.gameObject, unitPrefab.gameObject);
                comp.SetActive(true);
                UnitObj unit = comp.GetComponent<UnitObj> ();
                unit.value = curTitles[ii].Value;
                comp.transform.localPosition = new Vector2(allPosX[curTitles[ii].X], allPosX[curTitles[ii].Y]);
                unit.destination = new Vector2(allPosX[curTitles[ii].X], allPosX[curTitles[ii].Y]);
                unit.canAnim = guiMan.canAnim;
                unit.theme = guiMan.theme;
                unit.Execute(lastDir);
                allUnits.Add(curTitles[ii].ID, unit);
            }
        }
        sc = gameData.Score;
        // Shows, for example, "1024 / 3000".
        labelCurScore.text = sc + " / " + guiMan.highScore;
        CheckAchievements ();
        CheckGameState();
    }

    void PlayInput (int dir)
    {
        // Moves within 0.3 s of the last accepted one, or while playUI is hidden, are ignored.
        if (Time.time > lastInput + 0.3f && playUI.activeSelf)
        {
            lastInput = Time.time;
            lastDir = dir;
            // 1 is Up, 2 Down, 3 Left and 4 Right; any other value submits nothing but still
            // redraws and plays the swipe sound.
            if (dir == 1)
            {
                GameLogic.SubmitInteraction(gameData, Interactions.Up);
            }
            if (dir == 2)
            {
                GameLogic.SubmitInteraction(gameData, Interactions.Down);
            }
            if (dir == 3)
            {
                GameLogic.SubmitInteraction(gameData, Interactions.Left);
            }
            if (dir == 4)
            {
                GameLogic.SubmitInteraction(gameData, Interactions.Right);
            }
            DisplayResult();
            if (guiMan.canSound)
            {
                NGUITools.PlaySound(swipeAu, 1.0f, UnityEngine.Random.Range(0.8f, 1.2f));
            }
        }
    }

    void OnSwipe(SwipeGesture gg)
    {
        bool canPlay = true;
        // With low sensitivity on, swipes slower than 1000 are dropped.
        if (guiMan.canLowSen && gg.Velocity < 1000)
        {
            canPlay = false;
            print ("Swipe false");
        }
        if (canPlay)
        {
            // The larger axis decides, and equal magnitudes count as horizontal; negative y sends
            // 1 and negative x sends 3.
            if (Mathf.Abs(gg.Move.y) > Mathf.Abs(gg.Move.x))
            {
                if (gg.Move.y < 0)
                {
                    PlayInput (1);
                }
                else
                {
                    PlayInput (2);
                }
            }
            else
            {
                if (gg.Move.x < 0)
                {
                    PlayInput (3);
                }
                else
                {
                    PlayInput (4);
                }
            }
        }
    }

    void Update ()
    {
        // At most one arrow key is handled per frame, checked in this order.
        if (Input.GetKeyUp(KeyCode.DownArrow))
        {
            PlayInput (1);
        }
        else if (Input.GetKeyUp(KeyCode.UpArrow))
        {
            PlayInput (2);
        }
        else if (Input.GetKeyUp(KeyCode.LeftArrow))
        {
            PlayInput (3);
        }
        else if (Input.GetKeyUp(KeyCode.RightArrow))
        {
            PlayInput (4);
        }
        // Releasing C clears the stored board; the game continues, and the next CheckGameState
        // saves it again unless the game is over.
        if (Input.GetKeyUp (KeyCode.C))
        {
            PlayerPrefs.SetString("saveGame", string.Empty);
        }
    }

    void CheckGameState ()
    {
        // The save is kept while neither Lose nor Win is set and wiped once either is; either one
        // also ends the game and submits the score.
        if ((gameData.State & GameStates.Over) == 0)
        {
            PlayerPrefs.SetString ("saveGame", gameData.SerializedString);
        }
        else
        {
            PlayerPrefs.SetString ("saveGame", string.Empty);
        }
        if ((gameData.State & GameStates.Over) > 0)
        {
            gameStarted = false;
            guiMan.buttCloseUI.SetActive (false);
            JALMEZA.Gaming.Scores.SubmitLocalScore("The2048", (uint)sc);
            guiMan.ShowTabLocal();
        }
        System.GC.Collect();
    }

    public void ScoreHaptic ()
    {
        // Plays the sound and vibration unless a ScoreHaptic invoke is pending; in that case it
        // schedules ScoreHapticAdditional 0.1 s later instead.
        if (!IsInvoking("ScoreHaptic"))
        {
            if (guiMan.canSound)
            {
                NGUITools.PlaySound(scoreAu, 1.0f, UnityEngine.Random.Range(0.8f, 1.2f));
            }
            if (guiMan.canVibrate)
            {
                Handheld.Vibrate ();
            }
        }
        else
        {
            Invoke ("ScoreHapticAdditional", 0.1f);
        }
    }

    public void ScoreHapticAdditional ()
    {
        // Plays the score sound louder and at a higher pitch (1.3 to 1.7) than ScoreHaptic,
        // skipped while another ScoreHapticAdditional invoke is pending.
        if (!IsInvoking ("ScoreHapticAdditional"))
        {
            if (guiMan.canSound)
            {

                NGUITools.PlaySound(scoreAu, 1.2f, UnityEngine.Random.Range(1.3f, 1.7f));
            }
        }
    }

    public void CheckAchievements ()
    {
        ReadAchievements ();
        int newChievo = -1;
        bool newAch = false;
        playDay = PlayerPrefs.GetInt ("playDay");
        // playDay rises by at most one for each distinct today value and stops at 10; an empty
        // today counts nothing.
        if (playDay < 10)
        {
            if (today != PlayerPrefs.GetString ("lastDay") && !string.IsNullOrEmpty (today))
            {
                playDay ++;
                PlayerPrefs.SetInt ("playDay", playDay);
                PlayerPrefs.SetString ("lastDay", today);
            }
        }
        // Each index has its own rule: 0 to 2 need a combo of exactly 2, 3 or 4; 3 to 9 and 18 are
        // score thresholds; 10 to 17 are tu thresholds; 19 is bragged, 20 challenged, 21 ten play
        // days. Indices past 21 never change.
        for (int ii =0; ii < chievos.Count; ii++)
        {
            newChievo = -1;
            bool notice = false;
            if (ii == 0)
            {
                if (combo == 2 && chievos[ii].per < 100)
                {
                    notice = true;
                }
            }
            else if (ii == 1)
            {
                if (combo == 3 && chievos[ii].per < 100)
                {
                    notice = true;
                }
            }
            else if (ii == 2)
            {
                if (combo == 4 && chievos[ii].per < 100)
                {
                    notice = true;
                }
            }
            else if (ii == 3)
            {
                if (sc >= 200 && chievos[ii].per < 100)
                {
                    notice = true;
                }
                else if (sc < 200 && chievos[ii].per < 100)
                {
                    // Integer division happens before rounding, so a score of 150 gives 150 * 100
                    // / 200 = 75. Progress is overwritten, so a lower-scoring game lowers it.
                    chievos[ii].per = Mathf.RoundToInt (sc * 100 / 200);
                }
            }
            else if (ii == 4)
            {
                if (sc >= 500 && chievos[ii].per < 100)
                {
                    notice = true;
                }
                else if (sc < 500 && chievos[ii].per < 100)
                {
                    chievos[ii].per = Mathf.RoundToInt (sc * 100 / 500);
                }

            }
            else if (ii == 5)
            {
                if (sc >= 1000 && chievos[ii].per < 100)
                {
                    notice = true;
                }
                else if (sc < 1000 && chievos[ii].per < 100)
                {
                    chievos[ii].per = Mathf.RoundToInt (sc * 100 / 1000);
                }
            }
            else if (ii == 6)
            {
                if (sc >= 2000 && chievos[ii].per < 100)
                {
                    notice = true;
                }
                else if (sc < 2000 && chievos[ii].per < 100)
                {
                    chievos[ii].per = Mathf.RoundToInt (sc * 100 / 2000);
                }
            }
            else if (ii == 7)
            {
                if (sc >= 7000 && chievos[ii].per < 100)
                {
                    notice = true;
                }
                else if (sc < 7000 && chievos[ii].per < 100)
                {
                    chievos[ii].per = Mathf.RoundToInt (sc * 100 / 7000);
                }
            }
            else if (ii == 8)
            {
                if (sc >= 15000 && chievos[ii].per < 100)
                {
                    notice = true;
                }
                else if (sc < 15000 && chievos[ii].per < 100)
                {
                    chievos[ii].per = Mathf.RoundToInt (sc * 100 / 15000);
                }
            }
            else if (ii == 9)
            {
                if (sc >= 30000 && chievos[ii].per < 100)
                {
                    notice = true;
                }
                else if (sc < 30000 && chievos[ii].per < 100)
                {
                    chievos[ii].per = Mathf.RoundToInt (sc * 100 / 30000);
                }
            }
            else if (ii == 10)
            {
                if (tu >= 64 && chievos[ii].per < 100)
                {
                    notice = true;
                }
                else if (tu < 64 && chievos[ii].per < 100)
                {
                    chievos[ii].per = Mathf.RoundToInt (tu * 100 / 64);
                }
            }
            else if (ii == 11)
            {
                if (tu >= 128 && chievos[ii].per < 100)
                {
                    notice = true;
                }
                else if (tu < 128 && chievos[ii].per < 100)
                {
                    chievos[ii].per = Mathf.RoundToInt (tu * 100 / 128);
                }
            }
            else if (ii == 12)
            {
                if (tu >= 256 && chievos[ii].per < 100)
                {
                    notice = true;
                }
                else if (tu < 256 && chievos[ii].per < 100)
                {
                    chievos[ii].per = Mathf.RoundToInt (tu * 100 / 256);
                }
            }
            else if (ii == 13)
            {
                if (tu >= 512 && chievos[ii].per < 100)
                {
                    notice = true;
                }
                else if (tu < 512 && chievos[ii].per < 100)
                {
                    chievos[ii].per = Mathf.RoundToInt (tu * 100 / 512);
                }
            }
            else if (ii == 14)
            {
                if (tu >= 1024 && chievos[ii].per < 100)
                {
                    notice = true;
                }
                else if (tu < 1024 && chievos[ii].per < 100)
                {
                    chievos[ii].per = Mathf.RoundToInt (tu * 100 / 1024);
                }
            }
            else if (ii == 15)
            {
                if (tu >= 2048 && chievos[ii].per < 100)
                {
                    notice = true;
                }
                else if (tu < 2048 && chievos[ii].per < 100)
                {
                    chievos[ii].per = Mathf.RoundToInt (tu * 100 / 2048);
                }
            }
            else if (ii == 16)
            {
                if (tu >= 4096 && chievos[ii].per < 100)
                {
                    notice = true;
                }
                else if (tu < 4096 && chievos[ii].per < 100)
                {
                    chievos[ii].per = Mathf.RoundToInt (tu * 100 / 4096);
                }
            }
            else if (ii == 17)
            {
                if (tu >= 8192 && chievos[ii].per < 100)
                {
                    notice = true;
                }
                else if (tu < 8192 && chievos[ii].per < 100)
                {
                    chievos[ii].per = Mathf.RoundToInt (tu * 100 / 8192);
                }
            }
            else if (ii == 18)
            {
                if (sc >= 60000 && chievos[ii].per < 100)
                {
                    notice = true;
                }
                else if (sc < 60000 && chievos[ii].per < 100)
                {
                    chievos[ii].per = Mathf.RoundToInt (sc * 100 / 60000);
                }
            }
            else if (ii == 19)
            {
                if (bragged && chievos[ii].per < 100)
                {
                    notice = true;
                }
            }
            else if (ii == 20)
            {
                if (challenged && chievos[ii].per < 100)
                {
                    notice = true;
                }
            }
            else if (ii == 21)
            {
                if (playDay >= 10 && chievos[ii].per < 100)
                {
                    notice = true;
                }
                else if (playDay < 10 && chievos[ii].per < 100)
                {
                    chievos[ii].per = Mathf.RoundToInt (playDay * 100 / 10);
                }
            }

            // Setting 100 stops this entry from being noticed again, and each unlock shows its own
            // toast.
            if (notice)
            {
                chievos[ii].per = 100;
                newChievo = ii;
            }

            if (newChievo >= 0)
            {
                newAch = true;
                AlertAchievements (newChievo);
            }
        }
        // Saving happens only when something unlocked, so partial percentages are stored only
        // together with an unlock.
        if (newAch)
        {
            SaveAchievements ();
        }
    }

    public void ReadAchievements ()
    {
        // PlayerPrefs is read only while savedAchievement is empty, so loaded percentages are not
        // reread on later calls.
        if (string.IsNullOrEmpty(savedAchievement))
        {
            savedAchievement = PlayerPrefs.GetString("savedAchievement");
            string[] splits = savedAchievement.Split("|"[0]);
            for (int ii = 0; ii < splits.Length; ii++)
            {
                // Empty pieces, such as the one after the trailing pipe, are skipped. A
                // non-numeric piece makes int.Parse throw, and chievos must hold at least as many
                // entries as the saved list.
                if (!string.IsNullOrEmpty(splits[ii]))
                {
                    chievos[ii].per = int.Parse (splits[ii]);
                }
            }
        }
    }

    void SaveAchievements ()
    {
        // Builds, for example, "100|75|0|" in chievos order, with a trailing pipe.
        string allSaves = string.Empty;
        foreach (Chievo chi in chievos)
        {
            allSaves += chi.per + "|";
        }
        PlayerPrefs.SetString("savedAchievement", allSaves);
    }

    void AlertAchievements (int newChievo)
    {
        guiMan.Toast("New Achievement Unlocked!\n" + chievos[newChievo].name);
    }

}

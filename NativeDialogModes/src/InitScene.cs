/*
 * Bootstraps the game from the first scene and stays alive into level 1. Start loads level 1
 * asynchronously while GetInfos downloads a tagged text file. Lines in that file override the ad
 * unit ID, banner options, share and rating URLs, and the newest store versions. AdmobOperate
 * creates the banner once an ad ID exists, and ProcessInfos marks the build as old by comparing
 * currentVersion with the newest version for its store. When level 1 loads, OnLevelWasLoaded links
 * this object and the scene's Operator to each other and starts CheckDate, whose server reply
 * becomes the Operator's today value.
 */
using UnityEngine;
using System.Collections;
using Facebook;

public class InitScene : MonoBehaviour
{
    public bool isOnIos;
    /// <summary>
    /// Picks the ad-ID tag ProcessInfos reads, the newest-version field the update check uses, and
    /// the fallback ad ID GetInfos sets.
    /// </summary>
    public StoreType storeType;
    /// <summary>
    /// Compared with the newest*Version fields below; any larger online value marks this build as
    /// old.
    /// </summary>
    public int currentVersion;
    public int newestGoogleVersion;
    public int newestAmzVersion;
    public int newestAppleVersion;
    /// <summary>
    /// Set in Start before its first yield; Update reads its progress for the loading label while
    /// firstScene is true.
    /// </summary>
    private AsyncOperation async;

    public UILabel loadinglabel;
    public string adID;
    public bool adInter = false;
    public bool adSmart = false;
    public bool adMobInited = false;

    public string onlineInfoFile = "2048";
    public string gameName = "Smooth 2048";
    public string urlBrag = "http://games.example/game.php?name=0Smooth2048";
    public string urlBragIMG = "http://i.imgur.com/yB3UwG8.png";
    public string urlRateGoogle = "market://details?id=com.SelleZo.smooth2048";
    public string urlRateApple = "itms-apps://itunes.apple.com/app/id863926369";
    public string urlRateAmz = "amzn://apps/android?p=com.SelleZo.The2048";
    public string urlRateAppotaApk = string.Empty;
    public string urlRateAppotaiOS = string.Empty;
    public AdMobLocation placement = AdMobLocation.BOTTOM;

    public bool firstScene = true;

    /// <summary>
    /// Guards GetInfos so only one download runs at a time; it stays true until AdmobOperate has
    /// run for the finished download.
    /// </summary>
    private bool watingForInfo = false;
    public Operator op;
    public GUIManager guiMan;
    public bool oldVersion;
    public string today;
    public bool isFBInit;
    /// <summary>
    /// Ad ID used when the info download fails; GetInfos sets it from the store type on every call.
    /// </summary>
    private string adIDFailSafe = string.Empty;

    private IEnumerator Start()
    {
        // Kept across scene loads, so OnLevelWasLoaded sees level 1 and the references set there
        // stay valid.
        DontDestroyOnLoad (gameObject);
        if (firstScene)
        {
            // The info download runs alongside the level load; whichever finishes first decides
            // whether ProcessInfos already finds guiMan set for its update toast.
            StartCoroutine(GetInfos());

            FB.Init(OnFBInitComplete, OnFBHideUnity, null);
            async = Application.LoadLevelAsync(1);
            yield return async;
            // Cleared only after level 1 has finished loading, which also stops Update from
            // writing the progress label.
            firstScene = false;
        }
    }

    IEnumerator GetInfos ()
    {
        if (storeType == StoreType.IOS) {
            adIDFailSafe = "YOUR_ADMOB_AD_UNIT_ID_IOS";
        } else {
            adIDFailSafe = "YOUR_ADMOB_AD_UNIT_ID_ANDROID";
        }
        // The fallback above is set before this guard, so even a call that skips the download
        // refreshes adIDFailSafe.
        if (!watingForInfo)
        {
            watingForInfo = true;
            WWW ww = new WWW("https://games.example/data/" + onlineInfoFile + ".txt");
            yield return ww;
            // On success ProcessInfos may or may not find an ad ID; on failure the fallback
            // becomes adID, so AdmobOperate still has something to initialise with.
            if (ww.error == null)
            {
                ProcessInfos(ww.text);
            }
            else if (ww.error != null)
            {
                adID = adIDFailSafe;
                print ("Failed to get infos: " + ww.error);
            }
            // This runs while watingForInfo is still true, so if adID is still empty the GetInfos
            // that AdmobOperate starts fails the guard and ends without downloading again.
            AdmobOperate();
            watingForInfo = false;
        }
    }

    private void OnLevelWasLoaded(int level)
    {
        if (level == 1)
        {
            // Looked up by tag only when no Operator is assigned yet.
            if (op == null)
            {
                op = GameObject.FindGameObjectWithTag ("operator").GetComponent<Operator>();
            }
            // Gives the Operator a reference back to this object.
            op.initer = this;
            // Does nothing if AdMob is already set up; otherwise it either initialises with an ad
            // ID that arrived earlier or asks GetInfos to fetch one.
            AdmobOperate ();
            StartCoroutine(CheckDate());
            guiMan = op.guiMan;
            // A date already fetched by an earlier CheckDate reaches the new Operator at once; the
            // fresh CheckDate result overwrites it when it arrives.
            if (!string.IsNullOrEmpty(today)) {
                op.today = today;
            }
        }
    }

    void AdmobOperate ()
    {
        // adMobInited limits initialisation to once per run and becomes true only after a banner
        // has been requested.
        if (!adMobInited)
        {
            if (!string.IsNullOrEmpty(adID))
            {
                // Values from the info file may be URL-escaped; this turns them back into plain
                // text before use.
                adID = WWW.UnEscapeURL(adID);
                print ("adID: _" + adID + "_");
                // The same ID is passed for both parameters.
                AdMob.init(adID, adID);
                if (adSmart)
                {
                    AdMob.createBanner(AdMobBanner.SMART_BANNER, placement);
                }
                else if (!adSmart)
                {
                    AdMob.createBanner(AdMobBanner.BANNER, placement);
                }
                adMobInited = true;
            }
            else
            {
                // An empty adID restarts the fetch, unless a download is already in progress.
                StartCoroutine(GetInfos());
            }
        }
    }

    void ProcessInfos (string allInfos)
    {
        // Each store reads its ad ID from one tag: GPlay and AMZ share one, IOS and Appota share
        // another, and Other has its own.
        string appIDInFile = string.Empty;
        if (storeType == StoreType.GPlay || storeType == StoreType.AMZ)
        {
            appIDInFile = "[adGOOLE]";
        }
        else if (storeType == StoreType.IOS || storeType == StoreType.Appota)
        {
            appIDInFile = "[adAPPLE]";
        }
        else if (storeType == StoreType.Other)
        {
            appIDInFile = "[adOTHER]";
        }
        // Spaces are removed from the whole file, so no value, including URLs and the game name,
        // can contain a space.
        allInfos = allInfos.Replace (" ", string.Empty);
        string[] individual = allInfos.Split("\n"[0]);
        for (int i =0; i < individual.Length; i++)
        {
            string curLine = individual[i];
            // Any CR or LF that escaping turns into %0d or %0a is dropped before unescaping, so
            // line-ending characters do not end up in the values.
            curLine = WWW.EscapeURL(curLine);
            curLine = curLine.Replace("\n", string.Empty);
            curLine = curLine.Replace("%0d", string.Empty);
            curLine = curLine.Replace("%0a", string.Empty);
            curLine = WWW.UnEscapeURL(curLine);

            // Tags are tested in this order and only the first match applies to a line; the value
            // is the line with its tag removed.
            if (curLine.Contains("[gameName]"))
            {
                gameName = WWW.UnEscapeURL(curLine.Replace("[gameName]", string.Empty));
            }
            else if (curLine.Contains("[versionGoogle]"))
            {
                // An empty or non-numeric value reads as 0, so it announces no update.
                int.TryParse(curLine.Replace("[versionGoogle]", string.Empty), out newestGoogleVersion);
            }
            else if (curLine.Contains("[versionAMZ]"))
            {
                int.TryParse(curLine.Replace("[versionAMZ]", string.Empty), out newestAmzVersion);
            }
            else if (curLine.Contains("[versionApple]"))
            {
                int.TryParse(curLine.Replace("[versionApple]", string.Empty), out newestAppleVersion);
            }
            else if (curLine.Contains(appIDInFile))
            {
                // adID is stored as written in the file; AdmobOperate unescapes it before use.
                adID = curLine.Replace(appIDInFile, string.Empty);
            }
            else if (curLine.Contains("[inter]no"))
            {
                adInter = false;
            }
            else if (curLine.Contains("[inter]yes"))
            {
                adInter = true;
            }
            else if (curLine.Contains("[smart]no"))
            {
                adSmart = false;
            }
            else if (curLine.Contains("[smart]yes"))
            {
                adSmart = true;
            }
            else if (curLine.Contains ("[placement]"))
            {
                // The first digit found, checked in order 1 to 7, picks the location.
                // "[placement]6" gives BOTTOM, "[placement]61" gives TOP_LEFT, and a line with no
                // digit leaves placement unchanged.
                if (curLine.Contains ("1"))
                {
                    placement = AdMobLocation.TOP_LEFT;
                }
                else if (curLine.Contains ("2"))
                {
                    placement = AdMobLocation.TOP_RIGHT;
                }
                else if (curLine.Contains ("3"))
                {
                    placement = AdMobLocation.BOTTOM_LEFT;
                }
                else if (curLine.Contains ("4"))
                {
                    placement = AdMobLocation.BOTTOM_RIGHT;
                }
                else if (curLine.Contains ("5"))
                {
                    placement = AdMobLocation.TOP;
                }
                else if (curLine.Contains ("6"))
                {
                    placement = AdMobLocation.BOTTOM;
                }
                else if (curLine.Contains ("7"))
                {
                    placement = AdMobLocation.CENTER;
                }
            }
            else if (curLine.Contains("[brag]"))
            {
                urlBrag = curLine.Replace("[brag]", string.Empty);
            }
            else if (curLine.Contains("[bragIMG]"))
            {
                urlBragIMG = curLine.Replace("[bragIMG]", string.Empty);
            }
            else if (curLine.Contains("[rateGOOGLE]"))
            {
                urlRateGoogle = curLine.Replace("[rateGOOGLE]", string.Empty);
            }
            else if (curLine.Contains("[rateAPPLE]"))
            {
                urlRateApple = curLine.Replace("[rateAPPLE]", string.Empty);
            }
            else if (curLine.Contains("[rateAMZ]"))
            {
                urlRateAmz = curLine.Replace("[rateAMZ]", string.Empty);
            }
            else if (curLine.Contains("[rateAPPOTAapk]"))
            {
                urlRateAppotaApk = curLine.Replace("[rateAPPOTAapk]", string.Empty);
            }
            else if (curLine.Contains("[rateAPPOTAios]"))
            {
                urlRateAppotaiOS = curLine.Replace("[rateAPPOTAios]", string.Empty);
            }
        }
        // Example: with storeType GPlay, currentVersion 12 and a file line "[versionGoogle]13",
        // oldVersion becomes true. AMZ and Other compare against the AMZ version, and Appota is
        // never flagged.
        oldVersion = false;
        if (storeType == StoreType.GPlay && newestGoogleVersion > currentVersion)
        {
            oldVersion = true;
        }
        if (storeType == StoreType.AMZ || storeType == StoreType.Other)
        {
            if (newestAmzVersion > currentVersion)
            {
                oldVersion = true;
            }
        }
        if (storeType == StoreType.IOS && newestAppleVersion > currentVersion)
        {
            oldVersion = true;
        }
        // guiMan is only set after level 1 loads, so a file processed before then updates
        // oldVersion without showing a toast.
        if (guiMan  != null)
        {
            if (oldVersion)
            {
                guiMan.Toast ("New version of this app is available, please update for new features!");
            }
        }
    }

    IEnumerator CheckDate ()
    {
        // today receives the raw response body; if the request fails, today keeps its previous
        // value.
        WWW ww = new WWW ("https://games.example/data/serverTime.php");
        yield return ww;
        if (ww.error == null)
        {
            today = ww.text;
            // Unity's bool conversion also treats a destroyed Operator as absent.
            if (op)
            {
                op.today = today;
            }
        }
    }

    void Update ()
    {
        if (firstScene)
        {
            if (loadinglabel != null)
            {
                // Example: a load progress of 0.456 shows "LOADING... 45 %".
                loadinglabel.text = "LOADING... \n" + Mathf.FloorToInt(async.progress * 100) + " %";
            }
        }
    }

    /// <summary>
    /// Callback passed to FB.Init; it only logs the login state.
    /// </summary>
    private void OnFBInitComplete()
    {
        print("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
    }

    private void OnFBHideUnity(bool isGameShown)
    {
        Debug.Log("Is game showing? " + isGameShown);
    }

}

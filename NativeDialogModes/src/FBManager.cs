/*
 * Signs in to Facebook, caches the player's name and ID in PlayerPrefs, looks up friends' scores
 * from the Scores service, and opens feed and app-request dialogs. A login runs as a chain of
 * callbacks. FBlogIn waits briefly, then ExecuteFBlogIn logs in or goes straight to
 * FBLoginCallback, which requests the user's name. FBGetUserNameCallBack stores the name,
 * refreshes the GUI and requests friends. GetFriendFBCallBack fills allFBFriends, clears
 * GUIManager's watingForFacebook flag and calls ExecuteUI so the friends tab can draw.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook;
using Facebook.MiniJSON;

[System.Serializable]
public class FBfriend
{
    public string id;
    public string name;
    public uint score;

    /// <summary>
    /// Keeps only the ID's Value string, dropping its type.
    /// </summary>
    public FBfriend(JALMEZA.Gaming.Scores.RecordID pID, string pName, uint pScore)
    {
        id = pID.Value;
        name = pName;
        score = pScore;
    }

}

public class FBManager : MonoBehaviour
{
    public GUIManager guiMan;
    public Operator op;

    public string fbName = "";
    public string fbID = "";

    InitScene initScene;
    public bool isFBInit = false;
    public bool isFBLoggedIn = false;

    public List<FBfriend> allFBFriends = new List<FBfriend>();

    public ChievoObj curChievo;

    // Use this for initialization
    void Start()
    {
        // Reads the SDK init flag from the InitScene object, so an object tagged InitScene must
        // exist when this starts.
        initScene = GameObject.FindGameObjectWithTag("InitScene").GetComponent<InitScene>();
        this.isFBInit = this.initScene.isFBInit;

        string temp_name = PlayerPrefs.GetString("fbName");
        string temp_id = PlayerPrefs.GetString("fbID");
        // A previous login is restored only when both cached values are non-empty. isFBLoggedIn
        // can then be true while FB.IsLoggedIn is still false, which is why GUIManager tests both.
        if (!string.IsNullOrEmpty(temp_name) && !string.IsNullOrEmpty(temp_id))
        {
            isFBLoggedIn = true;
            fbName = temp_name;
            fbID = temp_id;
        }
    }

    public void FBlogIn()
    {
        guiMan.loadingLabel.SetActive (true);
        // The login runs on a later frame, after the loading label has been switched on.
        Invoke ("ExecuteFBlogIn", 0.01f);
    }

    void ExecuteFBlogIn()
    {
        if (!FB.IsLoggedIn)
        {
            FB.Login("email", FBLoginCallback);
        }
        else
        {
            print("FB.IsLoggedIn " + FB.IsLoggedIn);
            // Already logged in, so this goes straight to the name request. The callback never
            // reads its argument, so null is accepted.
            FBLoginCallback(null);
        }
    }

    private void FBLoginCallback(FBResult result)
    {
        if (!FB.IsLoggedIn)
        {
            print("User cancelled login");
        }
        else
        {
            if (FB.IsLoggedIn)
            {
                this.isFBLoggedIn = FB.IsLoggedIn;

                FB.API("me?fields=name", HttpMethod.GET, FBGetUserNameCallBack);
            }
        }
    }

    private void FBGetUserNameCallBack(FBResult result)
    {
        if (result.Error != null)
        {
            print("FB error: " + result.Text);
        }
        else
        {
            IDictionary dict = Json.Deserialize(result.Text) as IDictionary;
            // Expects the reply JSON to carry both name and id keys; they are cached so Start can
            // restore them on the next launch.
            fbName = dict["name"].ToString();
            fbID = dict["id"].ToString();

            PlayerPrefs.SetString("fbName", fbName);
            PlayerPrefs.SetString("fbID", fbID);

            if (FB.IsLoggedIn)
            {
                guiMan.CheckFBUIchanged();

                FB.API("/me/friends?fields=id,name", HttpMethod.GET, GetFriendFBCallBack);
            }
        }
    }

    private void GetFriendFBCallBack(FBResult result)
    {
        if (result.Error != null)
        {
            print("FB error: " + result.Text);
        }
        else
        {
            Dictionary<string, object> dict = Json.Deserialize(result.Text) as Dictionary<string, object>;

            List<JALMEZA.Gaming.Scores.RecordID> listIDs = new List<JALMEZA.Gaming.Scores.RecordID>(JALMEZA.Gaming.Scores.RecordID.FromFacebookData(dict["data"]));
            // The player's own ID is added so their score appears beside friends' scores. Up to 50
            // records come back, highest first.
            listIDs.Add (new JALMEZA.Gaming.Scores.RecordID (fbID, JALMEZA.Gaming.Scores.RecordIDTypes.FacebookID));
            JALMEZA.Gaming.Scores.Record[] records = JALMEZA.Gaming.Scores.RequestByID(listIDs.ToArray(), 50, JALMEZA.Gaming.Scores.OrderTypes.Highest);

            allFBFriends.Clear();

            for (int i = 0; i < records.Length; i++)
            {
                JALMEZA.Gaming.Scores.Record rs = records[i];
                allFBFriends.Add(new FBfriend(rs.ID, rs.Nickname, rs.Score));
            }
        }
        // Runs on the error path as well, so the friends tab leaves its waiting state after this
        // reply either way.
        print ("FB LOGIN RESULT: " + isFBLoggedIn + " | " + fbName + " | " + fbID);
        guiMan.watingForFacebook = false;
        guiMan.ExecuteUI ();
    }

    public void FBlogOut()
    {
        // Clearing the cached name is enough to stop Start from restoring the login on the next
        // launch, because Start needs both keys non-empty.
        PlayerPrefs.SetString("fbName", string.Empty);
        PlayerPrefs.GetString("fbID", string.Empty);
        fbName = string.Empty;
        fbID = string.Empty;
        isFBLoggedIn = false;

        FB.Logout();

        this.guiMan.CheckFBUIchanged();
    }

    public void BragOnFacebook(GameObject chObj)
    {
        // An object without ChievoObj leaves curChievo as it is, so the score story is posted
        // unless an achievement is pending.
        if (chObj.GetComponent<ChievoObj>() != null)
        {
            this.curChievo = chObj.GetComponent<ChievoObj>();
        }

        if (!isFBLoggedIn)
        {
            // When not logged in, the feed dialog opens from the login callback.
            FB.Login("email", ExecuteBragOnFacebook);
        }
        else
        {
            this.guiMan.loadingLabel.SetActive(true);
            StartCoroutine(this.WaitForBrag());
        }

    }

    IEnumerator WaitForBrag()
    {
        // Defers the post until after the next fixed update, once the loading label is active.
        yield return new WaitForFixedUpdate();

        this.ExecuteBragOnFacebook(null);
    }

    void ExecuteBragOnFacebook(FBResult result)
    {
        string msg = string.Empty;
        string link = this.op.initer.urlBrag;
        // Falls back to GUIManager's highScore when no highestscore key is stored. A score of 0 or
        // less leaves the description empty.
        int sc = PlayerPrefs.GetInt("highestscore", this.guiMan.highScore);
        if (sc > 0)
        {
            msg = "I scored " + sc + " in " + this.op.initer.gameName + "!";
        }

        if (this.curChievo != null)
        {
            FB.Feed(
                toId: "",
                link: link,
                linkName: this.op.initer.gameName,
                linkCaption: "I've just got achievement " + this.curChievo.name + " in " + this.op.initer.gameName,
                linkDescription: "How to get: " + this.curChievo.description,
                picture: this.op.initer.urlBragIMG,
                mediaSource: "",
                actionName: "",
                actionLink: "",
                reference: "",
                properties: null,
                callback: BragCallback);

            // Cleared so that a later brag without an achievement object posts the score story.
            this.curChievo = null;
        }
        else
        {
            FB.Feed(
                toId: "",
                link: link,
                linkName: this.op.initer.gameName,
                linkCaption: "Can you beat my score in " + this.op.initer.gameName + "?",
                linkDescription: msg,
                picture: this.op.initer.urlBragIMG,
                mediaSource: "",
                actionName: "",
                actionLink: "",
                reference: "",
                properties: null,
                callback: BragCallback);
        }
    }

    void BragCallback(FBResult response)
    {
        Debug.Log(response.Text);
        this.guiMan.loadingLabel.SetActive(false);
        // The loading label is hidden for every response, but only an error-free one sets bragged
        // and reruns the achievement check.
        if (string.IsNullOrEmpty(response.Error))
        {
            this.guiMan.Toast("Brag Successed");
            this.op.bragged = true;
            this.op.CheckAchievements();
        }
    }

    public void ChallengeFriends()
    {
        if (!isFBLoggedIn)
        {
            FB.Login("email", ExecuteChallengeFriends);
        }
        else
        {
            StartCoroutine(this.WaitForChallenge());
        }
    }

    IEnumerator WaitForChallenge()
    {
        yield return new WaitForFixedUpdate();

        this.ExecuteChallengeFriends(null);
    }

    void ExecuteChallengeFriends(FBResult result)
    {
        // Passing no recipients lets the player pick friends in the request dialog.
        FB.AppRequest(message: "I challenge you to brake my highscore in " + this.op.initer.gameName + "!",
            to: null,
            filters: string.Empty,
            excludeIds: null,
            maxRecipients: null,
            data: string.Empty,
            title: "Select friends to challenge",
            callback: this.ChallengeCallback
        );

    }

    void ChallengeCallback(FBResult response)
    {
        Debug.Log(response.Text);
        this.guiMan.loadingLabel.SetActive(false);
        // As in BragCallback, only an error-free response marks challenged and rechecks
        // achievements.
        if (string.IsNullOrEmpty(response.Error))
        {
            this.guiMan.Toast("Challenge Successed");
            this.op.challenged = true;
            this.op.CheckAchievements();
        }
    }

}

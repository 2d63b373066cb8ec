/*
 * Exercises the world leaderboard, Facebook login, brag and challenge, and the achievements screen
 * through GameRun against the local server. PostOther sends another device's score straight to
 * scores.php, and SignIn writes the account file named by FB_ACCOUNT, so login gets user 100 (Ann
 * Lee) with one friend, 200. Tests that skip SignIn expect login to be cancelled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using Xunit;

public class SocialTests : GameRun
{
    /// <summary>Another player's score, sent to the leaderboard as another device would.</summary>
    static void PostOther(string nickname, int score, string ids)
    {
        using (HttpClient client = new HttpClient())
        {
            // Blocks on the post; EnsureSuccessStatusCode throws on an error status, so a failed
            // setup shows up here. ids is a comma list of type|value pairs.
            client.PostAsync(Environment.GetEnvironmentVariable("WWW_BASE") + "/services/scores.php", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["appID"] = "com.examplestudio.The2048", ["cmd"] = "send", ["nickname"] = nickname, ["score"] = score.ToString(), ["IDs"] = ids,
            })).Result.EnsureSuccessStatusCode();
        }
    }

    static void SignIn()
    {
        string account = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        // Bob is later posted under 2|200, so he shows as Ann's friend; Eve, under 2|999, does
        // not.
        File.WriteAllText(account, "{\"id\": \"100\", \"name\": \"Ann Lee\", \"friends\": [{\"id\": \"200\", \"name\": \"Bob\"}]}");
        Environment.SetEnvironmentVariable("FB_ACCOUNT", account);
    }

    [Fact]
    public void WorldTabShowsTheRankAndTopScoresAndPostsUnderTheNickname()
    {
        PostOther("Bob", 900, "1|bob-device");
        PostOther("Cid", 100, "1|cid-device");
        Save(150, (0, 0, 2));
        Start();
        Run("click GUIManager ShowTabWorld", "wait 0.2");
        // Bob's 900 is above the player's 150 and Cid's 100 below it, so the rank is 2.
        Assert.Equal("Your rank with current score: 2", Text("WorldRank"));
        // Rows are ordered highest first and each starts with a newline.
        Assert.Equal("\n[0054ff]900[-][ffffff]..........[-][704089]Bob[-]\n[0054ff]100[-][ffffff]..........[-][704089]Cid[-]", Text("WorldScores"));

        // Posting as Zed puts 150 between Bob's 900 and Cid's 100.
        Run("type Nickname Zed", "click GUIManager PostScore", "wait 0.2");
        Assert.Equal("Submit Successed", Text("ToastLabel"));
        Assert.Contains("[704089]Bob[-]\n[0054ff]150[-][ffffff]..........[-][704089]Zed[-]\n", Text("WorldScores"));
    }

    [Fact]
    public void PostingWithTheDefaultOrAnEmptyNicknameAsksForAName()
    {
        Save(150, (0, 0, 2));
        Start();
        // PostScore is tried with the default nickname, then with an empty one typed. Both fail,
        // so the label asks for a name, the input gets focus, and no list or toast appears.
        Run("click GUIManager ShowTabWorld", "click GUIManager PostScore", "type Nickname", "click GUIManager PostScore", "wait 0.2");
        Assert.Equal("Please enter your name", Text("NicknameLabel"));
        Assert.True(Gui.inputName.isSelected);
        Assert.Equal(2, output.ToString().Split("SubmitResult False").Length - 1);
        Assert.Equal(string.Empty, Text("WorldScores"));
        Assert.False(Shown("ToastLabel"));
    }

    [Fact]
    public void FacebookLoginListsFriendsScoresPostsAsTheUserAndLogsOut()
    {
        SignIn();
        PostOther("Bob", 900, "1|bob-device,2|200");
        PostOther("Eve", 999, "2|999");
        Save(150, (0, 0, 2));
        Start();
        // After login, the friends list holds only Bob, the friend ID 200; Eve's 999 is not
        // listed. The user's ID 100 is stored as fbID.
        Run("click GUIManager ShowTabFB", "click FBManager FBlogIn", "wait 0.3");
        Assert.Equal("\n[0054ff]900[-][ffffff]..........[-][704089]Bob[-]", Text("FriendsScores"));
        Assert.Equal("Post score as:\nAnn Lee", Text("FriendsPostAs"));
        Assert.True(Shown("LogoutButton"));
        Assert.False(Shown("LoginButton"));
        Assert.Equal("100", PlayerPrefs.GetString("fbID"));

        // PostScore now posts as Ann Lee, and the second login refreshes the list, where her 150
        // ends below Bob's 900.
        Run("click GUIManager PostScore", "click FBManager FBlogIn", "wait 0.3");
        Assert.Equal("Submit Successed", Text("ToastLabel"));
        Assert.EndsWith("[704089]Ann Lee[-]", Text("FriendsScores"));

        Run("click FBManager FBlogOut");
        Assert.True(Shown("LoginButton"));
        Assert.False(Shown("LogoutButton"));
        Assert.False(Facebook.FB.IsLoggedIn);
        Assert.Equal(string.Empty, PlayerPrefs.GetString("fbName"));
    }

    [Fact]
    public void BragAndChallengeWhenSignedInUnlockTheirAchievements()
    {
        SignIn();
        Save(150, (0, 0, 2));
        // A stored high score of 300 is what the brag message quotes below.
        PlayerPrefs.SetInt("highestscore", 300);
        Start();
        // Bragging from achievement item 03 quotes that achievement's name and description and
        // unlocks achievement 19.
        Run("click FBManager FBlogIn", "click GUIManager ShowAchievements", "click FBManager BragOnFacebook 03 comp.name", "wait 0.1");
        Assert.Contains("Feed dialog: Smooth2048 | I've just got achievement Score 200 in Smooth2048 | How to get: Reach 200 points |", output.ToString());
        Assert.Equal("Brag Successed", Text("ToastLabel"));
        Assert.Equal(100, Op.chievos[19].per);

        // The brag button quotes the high score; the challenge opens a request dialog and unlocks
        // achievement 20.
        Run("click FBManager BragOnFacebook BragButton", "click FBManager ChallengeFriends", "wait 0.1");
        Assert.Contains("Feed dialog: Smooth2048 | Can you beat my score in Smooth2048? | I scored 300 in Smooth2048! |", output.ToString());
        Assert.Contains("Request dialog: Select friends to challenge | I challenge you to brake my highscore in Smooth2048!", output.ToString());
        Assert.Equal(100, Op.chievos[20].per);
        // The last three slots, achievements 19, 20 and 21, read 100, 100 and 10.
        Assert.EndsWith("|100|100|10|", PlayerPrefs.GetString("savedAchievement"));
    }

    [Fact]
    public void WithoutAnAccountLoginIsCancelledAndBragAndChallengeEndWithoutAToast()
    {
        Save(150, (0, 0, 2));
        Start();
        // Without SignIn, login is logged as cancelled and the login button stays shown.
        Run("click GUIManager ShowTabFB", "click FBManager FBlogIn", "wait 0.1");
        Assert.Contains("Facebook login cancelled", output.ToString());
        Assert.True(Shown("LoginButton"));
        // The feed dialog still opens, but no toast appears and neither achievement moves.
        Run("click FBManager BragOnFacebook BragButton", "click FBManager ChallengeFriends", "wait 0.1");
        Assert.Contains("Feed dialog", output.ToString());
        Assert.False(Shown("ToastLabel"));
        Assert.Equal(0, Op.chievos[19].per + Op.chievos[20].per);
    }

    [Fact]
    public void AchievementsScreenListsAllInOrderAndRefreshes()
    {
        Save(150, (0, 0, 32), (1, 0, 32));
        Start();
        Run("click GUIManager ShowAchievements");
        Transform list = Game.Find("AchievementList").transform;
        // One list item per achievement, named by its two-digit index followed by " comp.name".
        Assert.Equal(22, list.childCount);
        Assert.Equal(Enumerable.Range(0, 22).Select(i => i.ToString("00") + " comp.name"), Enumerable.Range(0, 22).Select(i => list.GetChild(i).name));
        ChievoObj third = list.GetChild(3).GetComponent<ChievoObj>();
        Assert.Equal("Score 200", third.labelName.text);
        Assert.Equal("Reach 200 points", third.labelDescription.text);
        // A score of 150 toward 200 reads 75%.
        Assert.Equal("75%", third.labelPercent.text);
        Assert.False(Shown("UIGroup"));

        // Closing, merging the two 32s (score 214) and reopening refreshes the same list: still 22
        // items, now 100% for Score 200.
        Run("click GUIManager CloseAchievements", "click GUIManager CloseUI", "key LeftArrow", "click GUIManager ShowAchievements");
        Assert.Equal(22, list.childCount);
        Assert.Equal("100%", third.labelPercent.text);
        Run("click GUIManager CloseAchievements");
        // Closing achievements shows the main UI again and hides the achievements group.
        Assert.True(Shown("UIGroup"));
        Assert.False(Shown("AchievementsGroup"));
    }
}

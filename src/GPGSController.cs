/*
 * Wraps Google Play Games sign-in, leaderboards and achievements behind a status field.
 * InitializeGooglePlayGames configures and activates the platform and then calls SignIn. SignIn
 * holds status at authenticating until the callback sets signIn or failed. Every leaderboard and
 * achievement call checks that status first and does nothing unless it is signIn.
 */
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using System.Xml.Serialization;

public class GPGSController : SingletonBehaviour<GPGSController>
{
    /// <summary>
    /// nope is the starting value, since an unassigned enum field holds its first member.
    /// </summary>
    public enum GPGSStatus { nope, authenticating, signIn, failed };
    public GPGSStatus status;
	string leaderboardID = "YOUR_LEADERBOARD_ID";
	string leaderboardID_multi_kd = "YOUR_MULTI_KD_LEADERBOARD_ID";
	string leaderboardID_multi_kill = "YOUR_MULTI_KILL_LEADERBOARD_ID";
	string leaderboardID_multi_death = "YOUR_MULTI_DEATH_LEADERBOARD_ID";

    public void InitializeGooglePlayGames() {
         
        // Skips setup while signed in or mid-authentication, so repeated calls don't reinitialize;
        // nope and failed both allow another attempt.
        if (status == GPGSStatus.signIn || status == GPGSStatus.authenticating) {
            return;
        }
         
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
         
        PlayGamesPlatform.InitializeInstance(config);
         
        PlayGamesPlatform.DebugLogEnabled = true;
         
        PlayGamesPlatform.Activate();
		SignIn();
    }

    public void SignIn() {
        status = GPGSStatus.authenticating;
        Social.localUser.Authenticate((bool success) => {
            if (success) {
                status = GPGSStatus.signIn;
            } else {
                status = GPGSStatus.failed;
            }
        });
    }

    public void ShowLeaderboard() {
        if (status == GPGSStatus.signIn) {
			PlayGamesPlatform.Instance.ShowLeaderboardUI();
        }
    }

	/// <summary>
	/// The obscured score is cast to a plain int for reporting; the callback ignores the result, so
	/// a failed report is not retried.
	/// </summary>
	public void ReportScore2Leaderboard(CodeStage.AntiCheat.ObscuredTypes.ObscuredInt score)
	{
		if (status == GPGSStatus.signIn) {
			Social.ReportScore((int)score, leaderboardID, (bool success) => {
			});
		}
	}

	public void ReportScore2MultiKDLeaderboard(CodeStage.AntiCheat.ObscuredTypes.ObscuredInt score)
	{
		if (status == GPGSStatus.signIn) {

			Social.ReportScore((int)score, leaderboardID_multi_kd, (bool success) => {
			});
		}
	}

	public void ReportScore2MultiKillLeaderboard(CodeStage.AntiCheat.ObscuredTypes.ObscuredInt score)
	{
		if (status == GPGSStatus.signIn) {

			Social.ReportScore((int)score, leaderboardID_multi_kill, (bool success) => {
			});
		}
	}

	public void ReportScore2MultiDeathLeaderboard(CodeStage.AntiCheat.ObscuredTypes.ObscuredInt score)
	{
		if (status == GPGSStatus.signIn) {

			Social.ReportScore((int)score, leaderboardID_multi_death, (bool success) => {
			});
		}
	}

	public void ShowAchievement() {
        if (status == GPGSStatus.signIn) {
            Social.ShowAchievementsUI();
        }
    }

	public void UnlockingAchievement(string id)
	{
		if (status == GPGSStatus.signIn)
		{
			// PlayerPrefs keeps an unlock flag per achievement id so each is reported until one
			// report succeeds.
			if (PlayerPrefs.GetInt(id) != 1)
			{
				// GetInt gives 0 for a key never set, so a new id passes the check, and only a
				// successful callback stores 1.
				Social.ReportProgress(id, 100.0, (bool success) => {
					if (success) PlayerPrefs.SetInt(id, 1);
				});
			}
		}
	}

	/// <summary>
	/// Asks Social directly rather than reading status, so the two can differ while authentication
	/// is in progress.
	/// </summary>
	public bool IsAuthenticated()
	{
		return Social.localUser.authenticated;
	}
}

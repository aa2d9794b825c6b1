/*
 * Checks the rules under the player journeys directly. These cover level opening and global
 * numbering in the Data table, star totals and episode lookup, and records kept across a reload.
 * They also cover the popup queue, pool reuse across a scene load, the seven-day reward dates and
 * spline sampling by distance. Every test except the spline test starts from Player.Fresh, so
 * saved prefs, waiting messages and cheats from an earlier test are cleared.
 */
using System.Collections.Generic;
using System.Linq;
using BMCommon;
using UnityEngine;
using Xunit;
using static Player;

// The rules the jobs rest on.
public class RuleTests
{
	[Fact]
	public void LevelsOpenOneAfterAnotherAcrossAThemesEnd()
	{
		Data.Root data = Fresh();
		// levels[49] is the fiftieth and last level of theme 1.
		Data.Level last = data.themes[0].levels[49];
		Data.Level first = data.themes[1].levels[0];
		Assert.True(data.themes[0].levels[0].Opened);
		Assert.False(first.Opened);
		Assert.Equal(51, first.GlobalIndex);
		// Next stops at a theme's end, yet clearing that last level still opens the next theme's
		// first level.
		Assert.Null(last.Next);
		Assert.Same(data.themes[0].levels[1], data.themes[0].levels[0].Next);
		last.record.Cleared = true;
		Assert.True(first.Opened);
		Assert.Equal(WorldSceneHandler.lastLevel, data.themes[23].levels.Last().GlobalIndex);
		Assert.Null(data.themes[23].Next);
		Assert.Same(data.themes[0], data.currentTheme);
		Assert.True(data.themes[0].record.IsOpened);
		Assert.False(data.themes[1].record.IsOpened);
	}

	[Fact]
	public void StarsAddUpTheGradesAndEachLevelHasItsEpisode()
	{
		Data.Root data = Fresh();
		data.themes[0].levels[3].record.Grade = 2;
		data.themes[5].levels[7].record.Grade = 3;
		// In a fresh table every other grade is 0, so the total is 2 + 3 = 5.
		Assert.Equal(5, data.TotalStarCount);
		Assert.Same(data.themes[5].episodes[0], data.GetEpisode(data.themes[5], data.themes[5].levels[7]));
		// Looking up a level under the wrong theme gives null.
		Assert.Null(data.GetEpisode(data.themes[4], data.themes[5].levels[7]));
		Assert.Equal(0, data.themes[0].episodes[0].requireStarCount);
		Assert.True(data.themes[1].episodes[0].requireStarCount < data.themes[2].episodes[0].requireStarCount);
		Assert.All(data.themes, t => Assert.True(t.episodes[0].rewardCoin > 0));
	}

	[Fact]
	public void SavedRecordsAreReadBackWhenTheTableLoadsAgain()
	{
		Data.Root data = Fresh();
		data.themes[2].levels[6].record.Grade = 2;
		data.themes[2].levels[6].SaveContext();
		data.themes[2].episodes[0].record.GainedReward = true;
		data.themes[2].episodes[0].SaveContext();
		// The theme record is changed without SaveContext, so the reload below loses it while
		// keeping the saved level and episode records.
		data.themes[2].record.IsOpened = true;
		Data.Root again = Reload();
		Assert.Equal(2, again.themes[2].levels[6].record.Grade);
		Assert.True(again.themes[2].episodes[0].record.GainedReward);
		Assert.False(again.themes[2].record.IsOpened);
	}

	[Fact]
	public void QueuedPopupWaitsBehindOpenOnesAndEachCallbackGetsItsResult()
	{
		Fresh();
		// Loads a scene first so the popups have one to open in.
		Scene.ChangeUnityScene("MainScene", "MainScene", null, "Loading");
		List<string> results = new List<string>();
		Scene.ShowPopup("A", null, r => results.Add("A" + r));
		// B is queued behind the open popup A, so only A and then C are shown.
		Scene.QueuePopup("B", null, r => results.Add("B" + r));
		Scene.ShowPopup("C", null, r => results.Add("C" + r));
		Assert.Equal(new[] { "A", "C" }, Scene.popups.Select(p => p.name));
		// 1 closes C, the top popup, giving C1.
		Scene.ClosePopup(1);
		Assert.Equal(new[] { "A" }, Scene.popups.Select(p => p.name));
		// 2 closes A, and the queued B then appears, giving A2 and then B3.
		Scene.ClosePopup(2);
		Assert.Equal(new[] { "B" }, Scene.popups.Select(p => p.name));
		Scene.ClosePopup(3);
		Assert.Equal(new[] { "C1", "A2", "B3" }, results);
	}

	[Fact]
	public void PoolGivesBackAnAbandonedItemAfterASceneLoad()
	{
		Returning(0, 0);
		Enter("NONE");
		ParticlePlayer effect = BMPool.GetItem<ParticlePlayer>("ConvertToSpecial_02", Map.transform);
		effect.Play();
		Host.Run("wait 1.1");
		// After 1.1 s the played effect has switched itself off.
		Assert.False(effect.gameObject.activeSelf);
		Host.Run("escape");
		// After the scene load, the first request returns the abandoned effect and the second has
		// to make a new one.
		Assert.Same(effect, BMPool.GetItem<ParticlePlayer>("ConvertToSpecial_02", null));
		Assert.NotSame(effect, BMPool.GetItem<ParticlePlayer>("ConvertToSpecial_02", null));
	}

	[Theory]
	[InlineData(-1, -1, "Day7RewardPopup")]
	[InlineData(3, -1, "Day7RewardPopup")]
	[InlineData(3, 1, "Day7RewardPopup")]
	[InlineData(3, 0, null)]
	[InlineData(8, 1, "DailySpinPopup")]
	public void EntryRewardFollowsTheDaysSinceTheSevenDayRewardStarted(int startedDaysAgo, int givenDaysAgo, string popup)
	{
		Fresh();
		if(startedDaysAgo >= 0)
			PlayerPrefs.SetString("REWARD_START", System.DateTime.Now.AddDays(-startedDaysAgo).ToString());
		if(givenDaysAgo >= 0)
			PlayerPrefs.SetString("REWARD_TIME", System.DateTime.Now.AddDays(-givenDaysAgo).ToString());
		Host.Start("NONE");
		// A start 8 days ago with the last reward yesterday gives the daily spin. A reward already
		// given today gives no entry popup, and the weekend sale popup is skipped in every case.
		Assert.Equal(popup, Scene.popups.Select(p => p.name).FirstOrDefault(n => n != "WeekendSalePopup"));
	}

	[Fact]
	public void SevenDayRewardExpiresOnceSevenDaysHavePassed()
	{
		Fresh();
		Assert.False(JPMAlarm.IsExpiredSevenDaysDailyReward());
		// 6.9 days is not yet expired, while exactly 7 days is.
		PlayerPrefs.SetString("REWARD_START", System.DateTime.Now.AddDays(-6.9).ToString());
		Assert.False(JPMAlarm.IsExpiredSevenDaysDailyReward());
		PlayerPrefs.SetString("REWARD_START", System.DateTime.Now.AddDays(-7).ToString());
		Assert.True(JPMAlarm.IsExpiredSevenDaysDailyReward());
		JPMAlarm.RegisterDay7RewardAlarm();
		// Registering the alarm stores the current time as REWARD_TIME, checked to within 2
		// seconds.
		Assert.Equal(System.DateTime.Now, System.DateTime.Parse(PlayerPrefs.GetString("REWARD_TIME", null)), System.TimeSpan.FromSeconds(2));
	}

	[Fact]
	public void SplinePointsByDistanceStandEvenlyAlongThePath()
	{
		BezierSpline spline = new GameObject("spline").AddComponent<BezierSpline>();
		// The spline's transform sits at x = 1, which the sampled points must carry.
		spline.transform.position = new Vector3(1f, 0f, 0f);
		// Along a straight line, but with its control points bunched at the ends.
		spline.points = new[] { new Vector3(0f, 0f, 0f), new Vector3(0f, 1f, 0f), new Vector3(0f, 9f, 0f), new Vector3(0f, 10f, 0f) };
		for(int k = 0; k <= 4; k++)
		{
			// Evenly by distance, quarters of the 10-unit path give y = 0, 2.5, 5, 7.5 and 10,
			// checked to one decimal.
			Assert.Equal(2.5f * k, spline.GetPointByDistance(k / 4f).y, 1);
			Assert.Equal(1f, spline.GetPointByDistance(k / 4f).x, 3);
		}
	}
}

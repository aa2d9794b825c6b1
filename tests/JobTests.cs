using System.Linq;
using BMCommon;
using UnityEngine;
using Xunit;
using static Player;

// One test a job, run from the start as a player would.
public class JobTests
{
	[Fact]
	public void LoadingScreenPicksATutorialImageOnTheOneKeptObjectAtEachChange()
	{
		Returning(0, 0);
		Enter("NONE");
		tk2dSprite image = Host.loadingImage;
		// Each pass blanks the sprite name first, so a matching name proves a new pick at this
		// change, and Same proves the one kept image object was reused rather than rebuilt.
		foreach(string command in new[] { "escape", "enter NONE" })
		{
			image.spriteName = null;
			Host.Run(command);
			// The pattern allows only img_how-to-play01 through img_how-to-play05.
			Assert.Matches("^img_how-to-play0[1-5]$", image.spriteName);
			Assert.Same(image, Host.loadingImage);
			Assert.False(image.gameObject.activeSelf);
		}
	}

	[Fact]
	public void NoMoreMovesGrowsToTwiceItsWidthAndHeightWithABounce()
	{
		Host.Run("spawn NoMoreMoves");
		Transform banner = Object.FindObjectsOfType<NoMoreMoves>().Last().transform;
		// 0.25 s runs ceil(0.25 × 30 − 0.001) = 8 frames.
		Host.Run("wait 0.25");
		// Halfway a linear scale would stand at 1.5.
		Assert.InRange(banner.localScale.x, 1.7f, 1.8f);
		Host.Run("wait 0.25");
		// After 0.5 s the scale is exactly 2 on x and y while z stays at 1.
		Assert.Equal(new Vector3(2f, 2f, 1f), banner.localScale);
	}

	[Fact]
	public void MapEntryLaysOutEveryThemeAndPutsTheMarkerOnTheHighestOpenedLevel()
	{
		// Levels 1 to 7 are cleared with three stars, so level 8 is the highest opened.
		Returning(7, 3);
		Enter("NONE");
		Assert.Equal(WorldSceneHandler.lastLevel, WorldSceneHandler.episodeGateDic.Count);
		// 1175 is 23 full themes of 50 levels plus the 25 levels of the last theme.
		Assert.Equal(1175, WorldSceneHandler.episodeGateDic.Keys.Max(l => l.GlobalIndex));
		Assert.Equal(5.2f, Item(1).transform.localPosition.y, 3);
		Assert.Equal(-34.8f, Item(50).transform.localPosition.y, 3);
		Assert.True(Shown(1));
		Assert.False(Shown(2));
		Assert.True(Item(1).sign.activeSelf);
		Assert.True(Item(51).gate.activeSelf);
		// The first three reward levels are 5, 25 and 50.
		Assert.Equal(new[] { 5, 25, 50 }, WorldSceneHandler.jewelBoxList.Take(3).Select(j => j.level.GlobalIndex));
		Assert.Equal("jewel_box_close", Item(25).jewelBox.spriteName);
		AssertMarkerAt(8);
		Assert.True(Map.scrolls[0].contentContainer.transform.localPosition.y > 0f);
	}

	[Fact]
	public void EntryPopupsComeInOrderThenTheMarkerThenPushRewards()
	{
		Fresh();
		// A fresh player with no REWARD_START and a push message waiting before the game starts.
		PlayerPrefs.SetInt("lastPlayed", 1);
		PriveLio.ControlCenter.Receive(new PriveLio.ControlCenter.Msg { extraData1 = "gold-100", extraData2 = "x" });
		Host.Start("NONE");
		Assert.Equal("UpdatePopup", Scene.popups[0].name);
		Scene.ClosePopup(null);
		// With no seven-day reward started, its popup follows the update popup.
		Assert.Equal("Day7RewardPopup", Top);
		Vector3 before = Map.ME.transform.position;
		Scene.ClosePopup(null);
		// The marker moves only after the reward popup is closed.
		Assert.NotEqual(before, Map.ME.transform.position);
		Assert.Equal("Push_ItemReward", Top);
		// The message text gold-100 reaches the reward popup as two parameters.
		Assert.Equal(new object[] { "gold", "100" }, Scene.popups.Last().param);
		Scene.ClosePopup(true);
		Assert.Empty(PriveLio.ControlCenter.GetUnusedMessages());
		Assert.Empty(Director.pushMessages);
		System.DayOfWeek day = System.DateTime.Now.DayOfWeek;
		// The weekend sale popup depends on the real clock, so the expectation follows today's
		// weekday.
		Assert.Equal(day == System.DayOfWeek.Saturday || day == System.DayOfWeek.Sunday, Top == "WeekendSalePopup");
		Host.Start("NONE");
		// A second start with the same saved data shows neither the update popup nor the seven-day
		// popup again.
		Assert.DoesNotContain(Scene.popups, p => p.name == "UpdatePopup" || p.name == "Day7RewardPopup");
	}

	[Fact]
	public void ClearingALevelWalksTheMarkerToTheNextAndOpensItsReadyPopup()
	{
		Data.Root data = Returning(9, 3);
		Enter("NONE");
		Host.Run("level 10");
		Host.Run("answer 1");
		// Grade 2 with the READY move type.
		Host.Run("clear 2 READY");
		Host.Run("wait 0.5");
		// A touch during the walk is ignored.
		Host.Run("level 3");
		Assert.DoesNotContain(Scene.popups, p => p.name == "PlayReadyPopup");
		Host.Run("wait 4");
		// Grade 2 lights the first two of the three stars.
		Assert.Equal(new[] { true, true, false }, Item(10).stars.Select(s => s.gameObject.activeSelf));
		Assert.Equal(1f, Item(10).stars[1].color.a);
		AssertMarkerAt(11);
		Assert.Equal("PlayReadyPopup", Top);
		// levels[10] is global level 11, the next level after the one just cleared.
		Assert.Same(data.themes[0].levels[10], Scene.popups.Last().param);
	}

	[Theory]
	[InlineData(5, CLEAR_REWARD_TYPE.LEVEL_FIVE_CLEAR, false)]
	[InlineData(25, CLEAR_REWARD_TYPE.BOSS_CLEAR, true)]
	[InlineData(50, CLEAR_REWARD_TYPE.EPISODE_CLEAR, true)]
	public void LeavingARewardLevelOpensItsJewelBoxAndRecordsItsReward(int from, CLEAR_REWARD_TYPE type, bool asksRating)
	{
		// Every level before `from` is cleared, so `from` is the highest opened level.
		Data.Root data = Returning(from - 1, 3);
		Data.Level level = data.themes[0].levels[from - 1];
		Data.Episode episode = data.themes[0].episodes[0];
		Enter("NONE");
		Host.Run("level " + from);
		Host.Run("answer 1");
		Host.Run("clear 3 MOVE");
		Host.Run("wait 5");
		Assert.Equal("EpisodeClearPopup", Top);
		Assert.Equal(type, ((object[])Scene.popups.Last().param)[2]);
		// Level 50's reward is recorded on the episode; the other reward levels record it on the
		// level itself.
		Assert.Equal(from != 50, level.record.GainedReward);
		Assert.Equal(from == 50, episode.record.GainedReward);
		Scene.ClosePopup(null);
		Assert.Equal("jewel_box_open", Item(from).jewelBox.spriteName);
		// Only the boss and episode rewards lead to the rating popup.
		Assert.Equal(asksRating, Top == "RateSelectionPopup");
	}

	[Fact]
	public void ClearingAThemesLastLevelOpensTheNextThemeAndPortalsThere()
	{
		Data.Root data = Returning(49, 3);
		// With the first episode's reward already taken, the top popup after the walk is the ready
		// popup for level 51.
		data.themes[0].episodes[0].record.GainedReward = true;
		Enter("NONE");
		Host.Run("level 50");
		Host.Run("answer 1");
		Host.Run("clear 3 PORTAL");
		// Both records are opened at the clear itself, before any wait.
		Assert.True(data.themes[1].record.IsOpened);
		Assert.True(data.themes[1].episodes[0].record.IsOpened);
		Host.Run("wait 5");
		Assert.True(Shown(2));
		Assert.False(Shown(1));
		AssertMarkerAt(51);
		Assert.Equal("PlayReadyPopup", Top);
		Assert.Same(data.themes[1].levels[0], Scene.popups.Last().param);
	}

	[Fact]
	public void WithTheLastLevelClearedTheMarkerStaysOnItAndItsBossBoxOpens()
	{
		// Every level is cleared, and no level is played before the popup is checked.
		Data.Root data = Returning(1175, 3);
		Enter("NONE");
		Host.Run("wait 5");
		Assert.Equal("EpisodeClearPopup", Top);
		Assert.Equal(CLEAR_REWARD_TYPE.BOSS_CLEAR, ((object[])Scene.popups.Last().param)[2]);
		// themes[23].levels[24] is level 1175, the last theme's boss level.
		Assert.True(data.themes[23].levels[24].record.GainedReward);
		Scene.ClosePopup(null);
		Assert.Equal("jewel_box_open", Item(1175).jewelBox.spriteName);
		Assert.True(Shown(24));
		AssertMarkerAt(1175);
	}

	[Fact]
	public void LevelTouchOpensTheReadyPopupAndPlayLoadsThePlaySceneWithThatLevel()
	{
		Data.Root data = Returning(0, 0);
		Enter("NONE");
		Host.Run("level 1");
		Host.Run("answer 0");
		// Answer 0 declines the ready popup and leaves no popup open.
		Assert.Null(Top);
		Host.Run("level 1");
		Host.Run("answer 1");
		Assert.Equal("PlayScene", Application.loadedLevelName);
		Assert.Same(data.themes[0].levels[0], Object.FindObjectsOfType<PlaySceneHandler>().Single().level);
		// Leaving the world scene empties the map's level dictionary.
		Assert.Empty(WorldSceneHandler.episodeGateDic);
	}

	[Fact]
	public void LockedEpisodeAsksForThePurchaseWhichTheHostAnswersUnpaid()
	{
		// All of theme 1 is cleared with one star, plus level 50.
		Data.Root data = Returning(50, 1);
		Enter("NONE");
		Assert.True(Shown(2));
		Assert.False(data.themes[1].episodes[0].record.IsOpened);
		Host.Run("level 51");
		Assert.Equal("EpisodePurchasePopup", Top);
		Host.Run("answer true");
		Assert.Null(Top);
		Assert.True(Item(51).gate.activeSelf);
		Assert.False(Item(51).sign.activeSelf);
	}

	[Fact]
	public void GateShowsAnOpenedNeighbourThemeAndAClosedOneOnlyWithCheats()
	{
		// Levels up to 51 are cleared, so themes 1 and 2 are opened.
		Returning(51, 3);
		Enter("NONE");
		Transform gates = Map.scrolls[1].transform.Find("Contents/Gate");
		Assert.True(gates.Find("Go01/Effects").gameObject.activeSelf);
		Assert.False(gates.Find("Go03/Effects").gameObject.activeSelf);
		// Without cheats, the gate to closed theme 3 leaves theme 2 shown.
		Host.Run("gate Go03");
		Host.Run("wait 1");
		Assert.True(Shown(2));
		PriveLio.Profile.IsEnableCheat = true;
		Host.Run("gate Go03");
		// 0.4 s is 12 frames and the extra 0.2 s is 6 more, which brackets the moment of the theme
		// switch.
		Host.Run("wait 0.4");
		Assert.True(Shown(2));
		Host.Run("wait 0.2");
		Assert.True(Shown(3));
		Assert.False(Shown(2));
		PriveLio.Profile.IsEnableCheat = false;
		Host.Run("gate Go02");
		Host.Run("wait 1");
		Assert.True(Shown(2));
		Assert.False(Shown(3));
	}

	[Fact]
	public void BackKeyLoadsTheMainSceneAndClosesTheOverlayWhenNoPopupIsOpen()
	{
		Returning(0, 0);
		Enter("NONE");
		Host.Run("level 1");
		Host.Run("escape");
		Assert.Equal("WorldScene", Application.loadedLevelName);
		Host.Run("answer 0");
		Host.Run("escape");
		Assert.Equal("MainScene", Application.loadedLevelName);
		Assert.Empty(Object.FindObjectsOfType<WorldOverlayHandler>());
	}
}

using System.Linq;
using System.Reflection;
using BMCommon;
using UnityEngine;
using Xunit;

// The engine stand-in is static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A player of this machine, and what the tests look at on the map.
public static class Player
{
	// The level table read anew, as at a restart.
	public static Data.Root Reload()
	{
		typeof(DataContainer<Data.Root>).GetField("data", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		return DataContainer<Data.Root>.Data;
	}

	// A new player: nothing saved, no message waiting, no cheats.
	public static Data.Root Fresh()
	{
		PlayerPrefs.DeleteAll();
		foreach(PriveLio.ControlCenter.Msg msg in PriveLio.ControlCenter.GetUnusedMessages())
			PriveLio.ControlCenter.UseMessage(msg);
		PriveLio.Profile.IsEnableCheat = false;
		return Reload();
	}

	// A player past the seven-day reward who spun today, with the levels up to cleared at the grade.
	public static Data.Root Returning(int cleared, int grade)
	{
		Data.Root data = Fresh();
		PlayerPrefs.SetString("REWARD_START", System.DateTime.Now.AddDays(-8).ToString());
		PlayerPrefs.SetString("DAILY_SPIN", System.DateTime.Today.ToString("yyyy-MM-dd"));
		foreach(Data.Theme theme in data.themes)
		{
			foreach(Data.Level level in theme.levels.Where(l => l.GlobalIndex <= cleared))
			{
				level.record.Cleared = true;
				level.record.Grade = grade;
				theme.record.IsOpened = true;
			}
		}
		return data;
	}

	// Starts the game from the host; the weekend sale popup, when today has it, is closed.
	public static void Enter(string moveType)
	{
		Host.Start(moveType);
		if(Top == "WeekendSalePopup")
			Scene.ClosePopup(null);
	}

	public static string Top { get { return Scene.popups.Count == 0 ? null : Scene.popups.Last().name; } }
	public static WorldSceneHandler Map { get { return Object.FindObjectsOfType<WorldSceneHandler>().Single(); } }

	public static LevelItem Item(int globalIndex)
	{
		return WorldSceneHandler.episodeGateDic.First(p => p.Key.GlobalIndex == globalIndex).Value;
	}

	public static bool Shown(int theme)
	{
		return Map.scrolls[theme - 1].transform.parent.gameObject.activeSelf;
	}

	// The marker stands on the level's button or just right of it.
	public static void AssertMarkerAt(int globalIndex)
	{
		Assert.InRange(Map.ME.transform.position.x - Item(globalIndex).transform.position.x, -0.01f, 0.31f);
		Assert.InRange(Map.ME.transform.position.y - Item(globalIndex).transform.position.y, -0.5f, 0.1f);
	}
}

using System.Collections.Generic;
using UnityEngine;

public static class Director
{
	public static bool IsSawDailySpinPopup { get; set; }
	public static bool IsDataSetChanged { get; set; }
	// The messages ControlCenter handed out when the map was entered.
	public static List<PriveLio.ControlCenter.Msg> pushMessages;

	// True while no spin is recorded for today; the daily spin popup records it under DAILY_SPIN.
	public static bool IsAvailableDailySpin()
	{
		return PlayerPrefs.GetString("DAILY_SPIN", "NONE") != System.DateTime.Today.ToString("yyyy-MM-dd");
	}
}

public static class JPMAlarm
{
	// Seven days have passed since the seven-day reward started.
	public static bool IsExpiredSevenDaysDailyReward()
	{
		string startTime = PlayerPrefs.GetString("REWARD_START", "NONE");
		return !startTime.Equals("NONE") && (System.DateTime.Now - System.DateTime.Parse(startTime)).Days >= 7;
	}

	// Records now as the day the seven-day reward was last given.
	public static void RegisterDay7RewardAlarm()
	{
		PlayerPrefs.SetString("REWARD_TIME", System.DateTime.Now.ToString());
		PlayerPrefs.Save();
	}
}

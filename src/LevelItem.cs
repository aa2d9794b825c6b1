/*
 * Shows one level button of the world map and reports its taps. UpdateItem binds the theme and
 * level and draws the number, the lock state and the stars from the saved record. The episode
 * setters and SetJewelBox add the gate, the sign and the reward box, and CoOpenJewelBox marks that
 * reward gained and saves it. Taps go out through the static onClickLevel event.
 */
using System.Collections;
using UnityEngine;

// The level button of the world map.
public class LevelItem : MonoBehaviour
{
	/// <summary>
	/// Static, so a single subscription hears the taps of every level button; raised only when
	/// something has subscribed.
	/// </summary>
	public static event System.Action<LevelItem, Data.Theme, Data.Level> onClickLevel;

	public Data.Theme theme;
	public Data.Level level;
	public float splinePos;
	public tk2dTextMesh number;
	public tk2dSprite button;
	public GameObject emptyStars;
	public tk2dSprite[] stars;
	public GameObject gate;
	public GameObject sign;
	public tk2dSprite jewelBox;
	private Data.Episode jewelEpisode;
	private Data.Level jewelLevel;

	#region [Level..]
	public void UpdateItem(Data.Theme theme, Data.Level level)
	{
		this.theme = theme;
		this.level = level;
		number.text = level.GlobalIndex.ToString();
		button.spriteName = level.Opened ? "btn_level_open" : "btn_level_lock";
		// Stars are shown up to the grade: a grade of 2 turns on Star1 and Star2 and leaves Star3
		// off.
		emptyStars.SetActive(level.record.Cleared);
		for(int i = 0; i < stars.Length; i++)
			stars[i].gameObject.SetActive(i < level.record.Grade);
	}

	// Sent by the button's tk2dUIItem.
	private void OnClick(tk2dUIItem item)
	{
		if(onClickLevel != null)
			onClickLevel(this, theme, level);
	}
	#endregion

	#region [Episode..]
	public void SetEpisodeGate(Data.Episode episode)
	{
		gate.SetActive(!episode.record.IsOpened);
	}

	public void SetEpisodeSign(Data.Episode episode)
	{
		sign.SetActive(episode.record.IsOpened);
	}
	#endregion

	#region [Jewel Box..]
	/// <summary>
	/// Must be called before CoOpenJewelBox, which reads the episode and level stored here.
	/// </summary>
	public void SetJewelBox(Data.Episode episode, Data.Level level)
	{
		jewelEpisode = episode;
		jewelLevel = level;
		jewelBox.gameObject.SetActive(true);
		jewelBox.spriteName = (IsLevelReward() ? level.record.GainedReward : episode.record.GainedReward) ? "jewel_box_open" : "jewel_box_close";
	}

	public IEnumerator CoOpenJewelBox()
	{
		if(IsLevelReward())
		{
			// The record is saved before the opening animation, so stopping the coroutine midway
			// still leaves the reward gained.
			jewelLevel.record.GainedReward = true;
			jewelLevel.SaveContext();
		}
		else
		{
			jewelEpisode.record.GainedReward = true;
			jewelEpisode.SaveContext();
		}
		jewelBox.spriteName = "jewel_box_opening";
		yield return new WaitForSeconds(1f);
		jewelBox.spriteName = "jewel_box_open";
	}

	// Level five and the 25th level hold their own reward, an episode's last level the episode's.
	private bool IsLevelReward()
	{
		// Any level other than the episode's last gives true; the last level gives true only if it
		// sits at index 24. In a 10-level episode, index 9 uses the episode's record and every
		// other index uses its own.
		return jewelEpisode.levels.IndexOf(jewelLevel) == 24 || jewelLevel != jewelEpisode.levels[jewelEpisode.levels.Count - 1];
	}
	#endregion
}

public class JewelBoxInfo
{
	public Data.Episode episode;
	public Data.Level level;
	public LevelItem levelItem;
}

public enum CLEAR_REWARD_TYPE { EPISODE_CLEAR, BOSS_CLEAR, LEVEL_FIVE_CLEAR }

public enum READY_RESULT { CANCEL, PLAY }

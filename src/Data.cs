/*
 * Holds the level table read from JSON along with each entry's saved progress. After Json.NET
 * fills Root, OnLoaded numbers the themes and levels and builds the level lists of each episode
 * and theme. It also chains levels from first to last across the whole table and reads every
 * theme, episode, level and game-data record back from PlayerPrefs. Each Item remembers its own
 * key, so SaveContext writes back only that one record.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using UnityEngine;

namespace Data
{
	// An item of the level table whose record is saved through PlayerPrefs under its own key.
	public class Item<T> where T : new()
	{
		public T record;
		private string key;

		internal void Load(string key)
		{
			this.key = key;
			// A missing key gives a fresh record with default values: not opened, not cleared,
			// grade 0, no reward gained.
			record = PlayerPrefs.HasKey(key) ? JsonConvert.DeserializeObject<T>(PlayerPrefs.GetString(key, null)) : new T();
		}

		public void SaveContext()
		{
			// Load must have run first, since it sets the key written here.
			PlayerPrefs.SetString(key, JsonConvert.SerializeObject(record));
			PlayerPrefs.Save();
		}
	}

	public class Root
	{
		public Theme[] themes;
		public Theme currentTheme;
		public GameData gameData = new GameData();

		/// <summary>
		/// Sums the grades of every level in every theme, so a table of two levels graded 3 and 1
		/// gives 4.
		/// </summary>
		public int TotalStarCount
		{
			get
			{
				int count = 0;
				foreach(Theme theme in themes)
				{
					foreach(Level level in theme.levels)
						count += level.record.Grade;
				}
				return count;
			}
		}

		/// <summary>
		/// Matches by reference against each episode's level list; returns null when no episode of
		/// the theme holds the level.
		/// </summary>
		public Episode GetEpisode(Theme theme, Level level)
		{
			foreach(Episode episode in theme.episodes)
			{
				if(episode.levels.Contains(level))
					return episode;
			}
			return null;
		}

		// Links the table's themes, episodes and levels, and reads their saved records back.
		[OnDeserialized]
		private void OnLoaded(StreamingContext context)
		{
			Level previous = null;
			int baseIndex = 0;
			for(int i = 0; i < themes.Length; i++)
			{
				Theme theme = themes[i];
				theme.Index = i;
				// The number of levels in all earlier themes. If theme 1 has 30 levels, theme 2
				// gets 30, and its first level's GlobalIndex is 30 + 0 + 1 = 31.
				theme.baseIndex = baseIndex;
				theme.Next = i + 1 < themes.Length ? themes[i + 1] : null;
				theme.Load("Theme" + (i + 1));
				List<Level> levels = new List<Level>();
				for(int e = 0; e < theme.episodes.Length; e++)
				{
					Episode episode = theme.episodes[e];
					episode.Load("Episode" + (i + 1) + "_" + (e + 1));
					episode.levels = new List<Level>();
					for(int k = 0; k < episode.levelCount; k++)
					{
						// Index counts on across episodes within the theme, while previous crosses
						// theme borders. A theme's first level therefore follows the last level of
						// the theme before.
						Level level = new Level { theme = theme, previous = previous, Index = levels.Count };
						// GlobalIndex needs theme and Index, so both are set in the initializer
						// before the key "Level" + GlobalIndex is built.
						level.Load("Level" + level.GlobalIndex);
						// Next stays within a theme, so a theme's last level keeps a null Next
						// even though the next theme's first level points back to it.
						if(previous != null && previous.theme == theme)
							previous.Next = level;
						episode.levels.Add(level);
						levels.Add(level);
						previous = level;
					}
				}
				theme.levels = levels.ToArray();
				baseIndex += theme.levels.Length;
			}
			// Set in memory on every load and not saved, so the first theme counts as opened
			// whatever its stored record says.
			themes[0].record.IsOpened = true;
			currentTheme = themes[0];
			gameData.Load("GameData");
		}
	}

	public class GameData : Item<GameData.Record>
	{
		public class Record
		{
			public bool Rated;
			public bool SentFeedbackByRatePopup;
		}
	}

	public class Theme : Item<Theme.Record>
	{
		public class Record
		{
			public bool IsOpened;
		}

		public Episode[] episodes;
		public Level[] levels;
		public int baseIndex;
		public int Index { get; internal set; }
		public Theme Next { get; internal set; }
	}

	public class Episode : Item<Episode.Record>
	{
		public class Record
		{
			public bool IsOpened;
			public bool GainedReward;
		}

		public int levelCount;
		public int requireStarCount;
		public int rewardCoin;
		public List<Level> levels;
	}

	public class Level : Item<Level.Record>
	{
		public class Record
		{
			public bool Cleared;
			public int Grade;
			public bool GainedReward;
		}

		internal Theme theme;
		internal Level previous;
		public int Index { get; internal set; }
		public Level Next { get; internal set; }
		public int GlobalIndex { get { return theme.baseIndex + Index + 1; } }

		// The first level of all, a cleared one, or one whose previous level, across themes too, is cleared.
		public bool Opened { get { return previous == null || record.Cleared || previous.record.Cleared; } }
	}
}

/*
 * Builds and drives the world map. On entering the scene it picks the current theme and level from
 * the shared save data, lays a pooled level marker along each theme's spline for every level up to
 * lastLevel, and shows only the current theme's scroll. A chain of callback popups (update notice,
 * daily spin or seven-day reward, push rewards) runs before the character marker is placed, or
 * walked from the previous level to the current one. Reward boxes, theme gates and the ready popup
 * hang off that move, and the isMove flag blocks level clicks while it plays. Static lookups
 * filled during layout are emptied when the scene is left.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

using PriveLio;
using PriveLio.Diagnostics;
using BMCommon;
public class WorldSceneHandler : MonoBehaviour, IHandlerBase, IGameScene
{
	/// <summary>
	/// Global cap on layout: the first level whose theme.baseIndex + Index + 1 exceeds this value,
	/// and every later level in the same theme, gets no marker. With 1175, a theme whose baseIndex
	/// is 1170 places levels with Index 0 to 4 and stops at Index 5, since 1170 + 5 + 1 = 1176.
	/// </summary>
	public static int lastLevel = 1175;

	/// <summary>
	/// Per-theme layout state: the theme's data, its root transform, the spline the markers sit on,
	/// and the markers in placement order. Other methods read levelItems[level.Index], which relies
	/// on placement order matching each level's Index.
	/// </summary>
	private class ThemeItem
	{
		public Data.Theme theme;
		public Transform root;
		public BezierSpline path;
		public List<LevelItem> levelItems = new List<LevelItem>();

		public ThemeItem(){}

		public void Setup(Transform themeRoot, Data.Theme theme)
		{
			Debugger.Assert(theme != null);
			Debugger.Assert(themeRoot != null);
			this.theme = theme;
			this.root = themeRoot;
			this.path = themeRoot.Find("path").GetComponent<BezierSpline>();
			Debugger.Assert(path != null);
			// Each marker is offset from its spline point by 0.2 up and -3 on z. Later code adds
			// 0.3 on x and -0.2 on y to place the character beside a marker.
			Vector3 extraPos = new Vector3(0f, 0.2f, -3f);
			int totalLvCount = theme.levels.Length;
			// Spreads levels evenly over the spline's 0 to 1 distance range. With 101 levels the
			// interval is 0.01, so the 51st placed level (idx 50) sits at 0.5. The divisor counts
			// all levels of the theme even when lastLevel stops placement early, so a capped theme
			// keeps the same spacing.
			float interval = 1.0f / (totalLvCount - 1);
			int idx = 0;
			bool isOver = false;
			for(int i = 0, cnt = theme.episodes.Length; i < cnt; i++)
			{
				for (int j = 0, cnt2 = theme.episodes[i].levels.Count; j < cnt2; j++)
				{
					// The first level past lastLevel sets isOver, which ends both the inner and
					// the outer loop, so no later episode of this theme is placed.
					if( theme.baseIndex + theme.episodes[i].levels[j].Index + 1 > WorldSceneHandler.lastLevel)
					{
						isOver = true;
						break;
					}
					Vector3 pos = this.path.GetPointByDistance(idx*interval) + extraPos;
					// Markers come from the shared pool, parented under the theme root. The static
					// episodeGateDic maps each placed level to its marker, and Dictionary.Add
					// throws if a level is added again before the dictionary is cleared.
					LevelItem item = BMPool.GetItem<LevelItem>("Level", themeRoot);
					item.splinePos = idx*interval;
					item.transform.position = pos;
					episodeGateDic.Add(theme.episodes[i].levels[j], item);
					Debugger.Assert(item != null);
					item.UpdateItem(theme, theme.episodes[i].levels[j]);
					// Only the first level of an episode carries the episode gate, and its sign is
					// shown only once that level is open.
					if(j == 0)
					{
						// 필요한 별 개수를 모으면 해금 여부에 상관없이 해금으로 설정함
						if(theme.episodes[i].requireStarCount <= DataContainer<Data.Root>.Data.TotalStarCount)
						{
							theme.episodes[i].record.IsOpened = true;
							theme.episodes[i].SaveContext();
						}
						item.SetEpisodeGate(theme.episodes[i]);
						if(theme.episodes[i].levels[j].Opened)
						{
							item.SetEpisodeSign(theme.episodes[i]);
						}
					}
					// && binds tighter than ||, so this reads (i == 0 && j == 4) || j == 24 || j
					// == last. That puts a box on the fifth level of the first episode only, and
					// on the 25th and last level of every episode; an episode of 30 levels gets
					// boxes at j = 24 and j = 29.
					if(i == 0 && j == 4 || j == 24 || j == (theme.episodes[i].levels.Count-1))
					{
						item.SetJewelBox(theme.episodes[i], theme.episodes[i].levels[j]);
						JewelBoxInfo jewelInfo = new JewelBoxInfo();
						jewelInfo.episode = theme.episodes[i];
						jewelInfo.level = theme.episodes[i].levels[j];
						jewelInfo.levelItem = item;
						// Each box is also recorded in the static jewelBoxList, so SetJewelBox can
						// refresh all of them without walking the themes.
						jewelBoxList.Add(jewelInfo);
					}
					levelItems.Add(item);
					idx++;
				}
				if(isOver)
					break;
			}
		}

		/// <summary>
		/// Re-applies each marker's state from the current data. MoveCharacter calls it for the
		/// current theme when the character is placed without a walk.
		/// </summary>
		public void Update()
		{
			foreach(LevelItem item in levelItems)
			{
				item.UpdateItem(theme, item.level);
			}
		}
	}

	[SerializeField]
	private Camera cam;

	[SerializeField]
	private GameObject curtain;
	/// <summary>
	/// The character marker: it is reparented into the current theme's scroll contents, moved
	/// between level markers and bounced by seq.
	/// </summary>
	public GameObject ME;
	/// <summary>
	/// Holds every theme side by side; ChangeTheme slides it by -30 on x per theme to bring one
	/// theme into view.
	/// </summary>
	public GameObject themeRoot;

	private Data.Level currentLevel;
	/// <summary>
	/// True while a reward box or a walk plays; OnClickLevel ignores clicks until it is cleared.
	/// </summary>
	private bool isMove;

	private Sequence seq;
	/// <summary>
	/// Zero-based index of the scroll currently shown; ChangeThemeWithAnimation hides that scroll
	/// before switching.
	/// </summary>
	private int scrollIndex;

	public tk2dUIScrollableArea[] scrolls;
	private List<ThemeItem> themeItems;

	/// <summary>
	/// Static so ThemeItem.Setup can fill them. Both are emptied in OnLeaveScene and
	/// InitWorldScene, so they describe only the current layout.
	/// </summary>
	public static Dictionary<Data.Level, LevelItem> episodeGateDic = new Dictionary<Data.Level, LevelItem>();
	public static List<JewelBoxInfo> jewelBoxList = new List<JewelBoxInfo>();

	/// <summary>
	/// Set by SetCurrentTheme when it unlocks a theme on entry; read by CheckNewEpisode.
	/// </summary>
	private bool isNewEpisode;

	#region [MonoBehaviour..]
	private void Awake()
	{
		Debugger.Assert(scrolls != null);
		Debugger.Assert(ME != null);
	}
	#endregion

	#region [IHandlerBase..]
	public void DoDataExchange()
	{
	}
	#endregion

	#region [IGameScene..]
	/// <summary>
	/// param must be a string move type. READY, MOVE and PORTAL walk the character from the
	/// previous level; any other value places it directly. The theme must be chosen before the
	/// level, the level before the layout, and the layout must exist before CheckNewEpisode looks
	/// up markers in episodeGateDic.
	/// </summary>
	public void OnEnterScene(object param)
	{
		string moveType = (string)param;
		LevelItem.onClickLevel += OnClickLevel;

		// 상단바
		Scene.ShowOverlay("WorldOverlay", null);

		// 테마 세팅
		SetCurrentTheme();
		SetCurrentLevel();

		MakeThemeItems();

		// 다음 에피소드를 플레이 해금하였을 경우 특정 에피소드에 깃발 셋팅
		CheckNewEpisode();

		// Character placement waits for the popup chain. When the seven-day reward has expired,
		// placement follows the optional daily spin; otherwise it follows Day7Reward. In the
		// expired branch the push-message coroutine starts at once rather than after the spin
		// popup closes.
		ShowUpdatePopup(() => {
			if(JPMAlarm.IsExpiredSevenDaysDailyReward())
			{
				if(!Director.IsSawDailySpinPopup && Director.IsAvailableDailySpin())
				{
					Scene.QueuePopup("DailySpinPopup", string.Empty, (result) => {
						MoveCharacter(moveType);
						ScrollMoveToCharacter();
					} );
				}
				else
				{
					MoveCharacter(moveType);
					ScrollMoveToCharacter();
				}
				if(Director.pushMessages != null && Director.pushMessages.Count > 0)
				{
					StartCoroutine(CoShowPushMessage());
				}
			}
			else
			{
				Day7Reward(() => {
					MoveCharacter(moveType);
					ScrollMoveToCharacter();
					if(Director.pushMessages != null && Director.pushMessages.Count > 0)
					{
						StartCoroutine(CoShowPushMessage());
					}
				} );
			}
		} );
		Scene.SendMessage<WorldOverlayHandler>("ShowWeekendSalePopup", null, SendMessageOptions.RequireReceiver);
	}

	/// <summary>
	/// Walks themes in array order, and each opened theme becomes the candidate, so the last opened
	/// one wins. An unopened theme past the candidate is opened and saved when the candidate's last
	/// level is cleared and the new theme's first level has an episode; isNewEpisode is then set
	/// and the scan stops.
	/// </summary>
	private void SetCurrentTheme()
	{
		Data.Theme currentTheme = DataContainer<Data.Root>.Data.currentTheme;
		isNewEpisode = false;
		for(int i = 0, cnt = DataContainer<Data.Root>.Data.themes.Length; i < cnt; ++i)
		{
			Data.Theme theme = DataContainer<Data.Root>.Data.themes[i];
			if(theme.record.IsOpened)
			{
				currentTheme = theme;
				continue;
			}
			// 레벨이 오픈되었지만 테마가 오픈되지 않았을 시 테마 오픈
			if(theme.Index > currentTheme.Index)
			{
				int lastIdx = currentTheme.levels.Length - 1;
				Data.Level prevLevel = currentTheme.levels[lastIdx];
				Data.Level nextLevel = theme.levels[0];
				Data.Episode nextEpisode = DataContainer<Data.Root>.Data.GetEpisode(theme, nextLevel);
				if(prevLevel.record.Cleared && nextEpisode != null)
				{
					currentTheme = theme;
					currentTheme.record.IsOpened = true;
					currentTheme.SaveContext();

					isNewEpisode = true;
					break;
				}
			}
		}
		Debugger.Assert(currentTheme != null);
		DataContainer<Data.Root>.Data.currentTheme = currentTheme;
	}

	/// <summary>
	/// With unchanged data, the first call builds the layout and later calls only refresh markers
	/// of themes other than the current one. With IsDataSetChanged set, as OnLeaveScene does,
	/// everything is returned to the pool and rebuilt before the flag is cleared.
	/// </summary>
	private void MakeThemeItems()
	{
		if(Director.IsDataSetChanged == false)
		{
			if(themeItems == null)
			{
				themeItems = new List<ThemeItem>();
				for (int i = 0, cnt = DataContainer<Data.Root>.Data.themes.Length; i < cnt; ++i)
				{
					Data.Theme theme = DataContainer<Data.Root>.Data.themes[i];
					// Scroll i and the T01-style root under it belong to themes[i], and a missing
					// root only logs and skips that theme. Elsewhere themeItems is indexed by
					// theme.Index, which lines up only when no theme is skipped here.
					Transform themeRoot = this.scrolls[i].gameObject.transform.Find("Contents/T" + (i+1).ToString("00"));
					if(themeRoot == null)
					{
						Debug.LogWarning("theme root not found : T" + (i+1).ToString("00"));
						continue;
					}
					ThemeItem item = new ThemeItem();
					item.Setup(themeRoot, theme);
					themeItems.Add(item);
					// Only the current theme's scroll stays active; for i = 2, ChangeTheme
					// receives "T03" and positions the view and gate effects.
					if(theme == DataContainer<Data.Root>.Data.currentTheme)
					{
						// 해당 테마로 이동한다
						this.scrolls[i].transform.parent.gameObject.SetActive(true);
						scrollIndex = i;
						ChangeTheme("T" + (i+1).ToString("00"));
					}
					else
					{
						this.scrolls[i].transform.parent.gameObject.SetActive(false);
					}
				}
			}
			else
			{
				for (int i = 0, cnt = themeItems.Count; i < cnt; ++i)
				{
					foreach(LevelItem levelItem in themeItems[i].levelItems)
					{
						if(DataContainer<Data.Root>.Data.currentTheme != themeItems[i].theme)
						{
							levelItem.UpdateItem(themeItems[i].theme, levelItem.level);
						}
					}
				}
			}
		}
		else
		{
			InitWorldScene();

			for (int i = 0, cnt = DataContainer<Data.Root>.Data.themes.Length; i < cnt; ++i)
			{
				Data.Theme theme = DataContainer<Data.Root>.Data.themes[i];
				Transform themeRoot = this.scrolls[i].gameObject.transform.Find("Contents/T" + (i+1).ToString("00"));
				if(themeRoot == null)
				{
					Debug.LogWarning("theme root not found : T" + (i+1).ToString("00"));
					continue;
				}
				ThemeItem item = new ThemeItem();
				item.Setup(themeRoot, theme);
				themeItems.Add(item);
				if(theme == DataContainer<Data.Root>.Data.currentTheme)
				{
					// 해당 테마로 이동한다
					this.scrolls[i].transform.parent.gameObject.SetActive(true);
					scrollIndex = i;
					ChangeTheme("T" + (i+1).ToString("00"));
				}
				else
				{
					this.scrolls[i].transform.parent.gameObject.SetActive(false);
				}
			}

			Director.IsDataSetChanged = false;
		}
	}

	/// <summary>
	/// Chooses between walking and placing. Walk types start the reward-then-move coroutine; any
	/// other type snaps ME beside the current level's marker, starts the bounce and refreshes all
	/// boxes.
	/// </summary>
	private void MoveCharacter(string moveType)
	{
		Debugger.Assert(moveType != null, "WorldSceneHandler.MoveCharacter moveType is null");
		// 스토리 레벨인지
		bool isNormalLevel = true;
		// 마지막 테마의 마지막 level을 클리어했을 때
		if(currentLevel.record.Cleared && currentLevel.Next == null && DataContainer<Data.Root>.Data.currentTheme.Next == null)
		{
			// 레벨을 선택하지 못하게 한다
			moveType = "NONE";
			currentLevel = DataContainer<Data.Root>.Data.currentTheme.levels[currentLevel.Index];
			StartCoroutine(CoRewardJewelBox());
		}
		if(DataContainer<Data.Root>.Data.currentTheme.record.IsOpened)
		{
			Transform realContent = this.scrolls[DataContainer<Data.Root>.Data.currentTheme.Index].transform.Find("Contents");
			// Reparenting into the scroll's Contents makes ME move with the markers when the
			// content scrolls.
			ME.transform.parent = realContent;
		}
		if(moveType.Equals("READY") || moveType.Equals("MOVE") || moveType.Equals("PORTAL"))
		{
			Data.Theme fromTheme = null;
			Data.Theme toTheme = null;

			Data.Level fromLevel = null;
			Data.Level toLevel = null;

			// 첫번째 레벨이면
			if(DataContainer<Data.Root>.Data.currentTheme.Index > 0 && currentLevel.Index == 0)
			{
				int lastIdx = DataContainer<Data.Root>.Data.themes[DataContainer<Data.Root>.Data.currentTheme.Index-1].levels.Length - 1;
				fromTheme = DataContainer<Data.Root>.Data.themes[DataContainer<Data.Root>.Data.currentTheme.Index-1];
				toTheme = DataContainer<Data.Root>.Data.currentTheme;

				fromLevel = DataContainer<Data.Root>.Data.themes[DataContainer<Data.Root>.Data.currentTheme.Index-1].levels[lastIdx];
				toLevel = currentLevel;

				isNormalLevel = false;
			}
			else
			{
				fromTheme = DataContainer<Data.Root>.Data.currentTheme;
				toTheme = fromTheme;

				fromLevel = DataContainer<Data.Root>.Data.currentTheme.levels[currentLevel.Index-1];
				toLevel = currentLevel;
			}
			Debugger.Assert(fromTheme != null, "MoveCharacter : Null fromTheme");
			Debugger.Assert(toTheme != null, "MoveCharacter : Null toTheme");
			Debugger.Assert(fromLevel != null, "MoveCharacter : Null fromLevel");
			Debugger.Assert(toLevel != null, "MoveCharacter : Null toLevel");
			// 다음 레벨 이동 시 에피소드 보상을 확인하여 진행한다.
			StartCoroutine(CoRewardJewelBox(fromTheme, toTheme, fromLevel, toLevel, isNormalLevel, moveType));
		}
		else
		{
			ThemeItem titem = themeItems[DataContainer<Data.Root>.Data.currentTheme.Index];
			Debugger.Assert(titem != null, "titem is null");
			titem.Update();
			// ME sits 0.3 to the right of the marker, and CharacterBounce captures this spot as
			// its rest point.
			ME.transform.position = themeItems[DataContainer<Data.Root>.Data.currentTheme.Index].levelItems[currentLevel.Index].transform.position;
			Vector3 pos = ME.transform.position;
			pos.x += 0.3f;
			ME.transform.position = pos;
			CharacterBounce();
			SetJewelBox();
		}
	}

	/// <summary>
	/// The first five levels show the top of the content. Past those, the scroll value is the
	/// character's distance from y 7 divided by the scrollable length: with ME at local y 27,
	/// ContentLength 100 and VisibleAreaLength 20, Value is 20 / 80 = 0.25.
	/// </summary>
	private void ScrollMoveToCharacter()
	{
		int theme = DataContainer<Data.Root>.Data.currentTheme.Index;
		if(currentLevel.Index >= 0 && currentLevel.Index < 5)
		{
			scrolls[theme].contentContainer.transform.localPosition = Vector3.zero;
		}
		else
		{
			float curPosY = Mathf.Abs(ME.transform.localPosition.y - 7f);
			scrolls[theme].Value = curPosY / (scrolls[theme].ContentLength - scrolls[theme].VisibleAreaLength);
		}
	}

	/// <summary>
	/// Reads levels in order and keeps the Index of the last opened one. If none is opened, the
	/// first level is used.
	/// </summary>
	private void SetCurrentLevel()
	{
		int idx = 0;
		for(int i = 0, cnt = DataContainer<Data.Root>.Data.currentTheme.levels.Length; i < cnt; i++)
		{
			if(DataContainer<Data.Root>.Data.currentTheme.levels[i].Opened)
			{
				idx = DataContainer<Data.Root>.Data.currentTheme.levels[i].Index;
			}
		}
		currentLevel = DataContainer<Data.Root>.Data.currentTheme.levels[idx];
		Debugger.Assert(currentLevel != null);
	}

	/// <summary>
	/// Called from MoveCharacter after the final level is cleared. It opens that level's box, waits
	/// 5 seconds for the box animation, then shows the clear popup, typed as boss clear when the
	/// level is the 25th of its episode. isMove stays true until the popup closes.
	/// </summary>
	private IEnumerator CoRewardJewelBox()
	{
		Data.Episode episode = DataContainer<Data.Root>.Data.GetEpisode(DataContainer<Data.Root>.Data.currentTheme, currentLevel);
		if(CanEpisodeClearReward(episode, currentLevel) || CanBossClearReward(currentLevel))
		{
			isMove = true;
			ThemeItem titem = themeItems[DataContainer<Data.Root>.Data.currentTheme.Index];
			LevelItem itemObj = titem.levelItems[currentLevel.Index];
			StartCoroutine(itemObj.CoOpenJewelBox());
			yield return new WaitForSeconds(5f);
			// 에피소드 클리어 팝업 호출
			object[] param = new object[3];
			param[0] = episode;
			param[1] = currentLevel;
			// 보스 클리어일 때만 보스 클리어라고 띄어준다.
			if(episode.levels.IndexOf(currentLevel) == 24) param[2] = CLEAR_REWARD_TYPE.BOSS_CLEAR;
			else param[2] = CLEAR_REWARD_TYPE.EPISODE_CLEAR;
			Scene.ShowPopup("EpisodeClearPopup", param, (object obj) =>
				{
					isMove = false;
					itemObj.SetJewelBox(episode, currentLevel);
					ShowRateSelection(() => {});
				});
		}
	}

	private IEnumerator CoRewardJewelBox(Data.Theme fromTheme, Data.Theme toTheme, Data.Level fromLevel, Data.Level toLevel, bool useSpline, string moveType)
	{
		Data.Episode fEpisode = DataContainer<Data.Root>.Data.GetEpisode(fromTheme,fromLevel);
		int lvIdx = fEpisode.levels.Count - 1;
		// A box is due on the level being left in three cases: it is level 5 overall with its
		// reward not taken, it is the 25th of its episode with the boss reward pending, or it is
		// the episode's last level with the episode reward pending. The box then opens, the popup
		// follows after 5 seconds, and the walk continues from the popup callback; otherwise the
		// walk starts at once.
		if( ((fEpisode.levels[4].GlobalIndex == 5 && fEpisode.levels[4] == fromLevel && !fEpisode.levels[4].record.GainedReward)
			|| (fEpisode.levels[24] == fromLevel && CanBossClearReward(fEpisode.levels[24]))
			|| (fEpisode.levels[lvIdx] == fromLevel && CanEpisodeClearReward(fEpisode, fEpisode.levels[lvIdx]))))
		{
			isMove = true;
			ThemeItem fTheme = themeItems[fromTheme.Index];
			LevelItem fItem = fTheme.levelItems[fromLevel.Index];
			StartCoroutine(fItem.CoOpenJewelBox());
			yield return new WaitForSeconds(5f);
			// 에피소드 클리어 팝업 호출
			object[] param = new object[3];
			param[0] = fEpisode;
			param[1] = currentLevel;
			// 보스 클리어일 때만 보스 클리어라고 띄어준다.
			if(fEpisode.levels[24] == fromLevel)
			{
				param[2] = CLEAR_REWARD_TYPE.BOSS_CLEAR;
			}
			else if(fromLevel.GlobalIndex == 5)
			{
				param[2] = CLEAR_REWARD_TYPE.LEVEL_FIVE_CLEAR;
			}
			else
			{
				param[2] = CLEAR_REWARD_TYPE.EPISODE_CLEAR;
			}
			Scene.ShowPopup("EpisodeClearPopup", param, (object obj) =>
				{
					fItem.SetJewelBox(fEpisode, fromLevel);
					// The level-five reward skips the rating prompt and walks on directly.
					if(fromLevel.GlobalIndex != 5)
						ShowRateSelection(() => {
							StartCoroutine(CoNextLevel(fromTheme, toTheme, fromLevel, toLevel, useSpline, moveType));
						});
					else
						StartCoroutine(CoNextLevel(fromTheme, toTheme, fromLevel, toLevel, useSpline, moveType));
				});
		}
		else
		{
			StartCoroutine(CoNextLevel(fromTheme, toTheme, fromLevel, toLevel, useSpline, moveType));
		}
		yield return null;
	}

	/// <summary>
	/// Plays one step from fromLevel's marker to toLevel's. Stars appear on the source marker, then
	/// an optional portal switch, then a spline walk, a straight tween or nothing. A particle, a
	/// sound and a marker refresh follow, and finally the ready popup for READY and PORTAL.
	/// </summary>
	private IEnumerator CoNextLevel(Data.Theme fromTheme, Data.Theme toTheme, Data.Level fromLevel, Data.Level toLevel, bool useSpline, string moveType)
	{
		isMove = true;
		Debugger.Assert(fromLevel != null, "CoNextLevel.fromLevel is null");
		Debugger.Assert(toLevel != null, "CoNextLevel.toLevel is null");
		Debugger.Assert(fromLevel.record.Cleared, "CoNextLevel.fromLevel.record.Cleared is false");
		Debugger.Assert(toLevel.Opened, "CoNextLevel.toLevel.Opened is false");

		ThemeItem fTheme = themeItems[fromTheme.Index];
		Debugger.Assert(fTheme != null, "CoNextLevel.fTheme is null");

		ThemeItem tTheme = themeItems[toTheme.Index];
		Debugger.Assert(tTheme != null, "CoNextLevel.tTheme is null");
		LevelItem fItem = fTheme.levelItems[fromLevel.Index];
		Debugger.Assert(fItem != null, "CoNextLevel.fItem is null");
		LevelItem tItem = tTheme.levelItems[toLevel.Index];
		Debugger.Assert(tItem != null, "CoNextLevel.tItem is null");

		// Stops the looping bounce before ME is moved, since the bounce tweens the same transform.
		if(seq != null)
			seq.Kill();

		ME.transform.position = fItem.transform.position + new Vector3(0f, -0.2f, 0f);
		Vector3 pos2 = ME.transform.position;
		pos2.x += 0.3f;
		ME.transform.position = pos2;

		// star count
		if(fromLevel.record.Cleared)
		{
			fItem.emptyStars.SetActive(true);
			fItem.stars[0].gameObject.SetActive(false);
			fItem.stars[1].gameObject.SetActive(false);
			fItem.stars[2].gameObject.SetActive(false);
		}
		else
		{
			fItem.emptyStars.SetActive(false);
		}
		// Stars appear one at a time up to the grade: grade 2 fades in stars 0 and 1 after 0.3 and
		// 0.6 seconds.
		for(int i = 0; i < fItem.stars.Length; i++)
		{
			if(i < fromLevel.record.Grade)
			{
				yield return new WaitForSeconds(0.3f);
				fItem.stars[i].gameObject.PopupFadeIn(0.3f);
			}
		}
		yield return new WaitForSeconds(0.3f);

		// 차원문을 사용하여 이동
		if(moveType.Equals("PORTAL"))
		{
			// 해당 차원문의 이펙트 출력 및 카메라 이동
			string gate = string.Empty;
			// Picks the gate named after the current theme's one-based number. Index 3 gives
			// Index-1 == 2 and "Go04", and ChangeTheme then shows scrolls[3]. An Index outside 1
			// to 23 leaves the string empty and skips the switch.
			if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 0)
			{
				gate = "Go02";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 1)
			{
				gate = "Go03";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 2)
			{
				gate = "Go04";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 3)
			{
				gate = "Go05";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 4)
			{
				gate = "Go06";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 5)
			{
				gate = "Go07";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 6)
			{
				gate = "Go08";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 7)
			{
				gate = "Go09";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 8)
			{
				gate = "Go10";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 9)
			{
				gate = "Go11";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 10)
			{
				gate = "Go12";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 11)
			{
				gate = "Go13";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 12)
			{
				gate = "Go14";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 13)
			{
				gate = "Go15";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 14)
			{
				gate = "Go16";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 15)
			{
				gate = "Go17";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 16)
			{
				gate = "Go18";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 17)
			{
				gate = "Go19";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 18)
			{
				gate = "Go20";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 19)
			{
				gate = "Go21";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 20)
			{
				gate = "Go22";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 21)
			{
				gate = "Go23";
			}
			else if(DataContainer<Data.Root>.Data.currentTheme.Index-1 == 22)
			{
				gate = "Go24";
			}
			if(gate != string.Empty)
			{
				ChangeThemeWithAnimation(gate);
			}

			ScrollMoveToCharacter();

			// Without a spline walk, the character jumps straight to the target marker after the
			// portal.
			if(!useSpline)
				ME.transform.position = tItem.transform.position + new Vector3(0f, -0.2f, 0f);
			yield return new WaitForSeconds(Scene.SceneChangeTime);
		}

		// The walk uses fromTheme's path; useSpline comes from isNormalLevel, which is false
		// whenever the two themes differ. tVal runs linearly from the source to the target
		// marker's spline distance over 0.5 seconds. The final snap corrects the last frame's
		// overshoot and adds the marker offset.
		if(useSpline)
		{
			float dur = 0.5f;
			float time = 0f;
			float tVal = 0f;
			float tDelta = tItem.splinePos - fItem.splinePos;
			while(time < dur)
			{
				time += Time.deltaTime;
				tVal = fItem.splinePos + tDelta * time/dur;
				Vector3 pos = fTheme.path.GetPointByDistance(tVal);
				ME.transform.position = pos;
				yield return null;
			}

			ME.transform.position = tItem.transform.position + new Vector3(0f, -0.2f, 0f);
			pos2 = ME.transform.position;
			pos2.x += 0.3f;
			ME.transform.position = pos2;
		}
		else if(!moveType.Equals("PORTAL"))
		{
			// A straight 0.5-second tween handles moves between themes that are not portals.
			HOTween.To(ME.transform, 0.5f, new TweenParms().Prop("position", tItem.transform.position + new Vector3(0f, -0.2f, 0f)).Ease(EaseType.Linear));
		}

		yield return new WaitForSeconds(0.5f);
		ParticlePlayer pp = BMPool.GetItem<ParticlePlayer>("ConvertToSpecial_02", transform);
		pp.gameObject.transform.position = tItem.transform.position;
		pp.Play();

		BMSoundHelper.Play("change_block");

		yield return new WaitForSeconds(0.5f);
		tItem.UpdateItem(DataContainer<Data.Root>.Data.currentTheme, toLevel);

		yield return new WaitForSeconds(0.5f);
		// Clicks are allowed again before the ready popup opens, because OnClickLevel returns
		// early while isMove is true.
		isMove = false;
		if(moveType.Equals("READY") || moveType.Equals("PORTAL"))
			OnClickLevel(tItem, DataContainer<Data.Root>.Data.currentTheme, toLevel);
		yield return new WaitForSeconds(1f);
		CharacterBounce();
	}

	public void OnLeaveScene()
	{
		isMove = false;
		episodeGateDic.Clear();
		jewelBoxList.Clear();
		// The level lookups are emptied, so a handler kept across scenes rebuilds its level items
		// on the next enter.
		Director.IsDataSetChanged = true;
		if(seq != null)
			seq.Kill();
		LevelItem.onClickLevel -= OnClickLevel;
		Scene.CloseOverlay("WorldOverlay");
	}
	#endregion
	#region [Level Click..]
	/// <summary>
	/// Records the clicked theme and level as current, then opens the ready popup. For an episode's
	/// first level it first unlocks the episode when enough stars are held, or offers the purchase
	/// popup when the episode is still locked.
	/// </summary>
	private void OnClickLevel(LevelItem item, Data.Theme theme, Data.Level level)
	{
		// 움직이는 중엔 클릭 못함
		if(isMove)
		{
			return;
		}
		BMSoundHelper.Play("button_click");

		Debugger.Assert(theme != null);
		Debugger.Assert(level != null);

		DataContainer<Data.Root>.Data.currentTheme = theme;
		currentLevel = level;

		// remake level select
		Data.Episode episode = DataContainer<Data.Root>.Data.GetEpisode(theme, level);
		if(level == episode.levels[0])
		{
			// 에피소드 진입 갯수 보다 전체 별이 많으면 바로 해금
			if(DataContainer<Data.Root>.Data.TotalStarCount >= episode.requireStarCount)
			{
				episode.record.IsOpened = true;
				episode.SaveContext();
				ShowReadyPopup(level);
			}
			else if(episode.record.IsOpened)
			{
				ShowReadyPopup(level);
			}
			// 에피소드가 닫혀있으면 퍼즐 구매 팝업을 띄운다
			else
			{
				Scene.ShowPopup("EpisodePurchasePopup", episode, (object isOpen) => {
					bool opened = (bool)isOpen;
					if(opened)
					{
						item.SetEpisodeSign(episode);
					}
				});
			}
		}
		else
		{
			ShowReadyPopup(level);
		}
		UpdateEpisodeSign();
	}
	#endregion

	#region [Gate Click..]
	/// <summary>
	/// Gate objects end in a two-digit one-based theme number, so "Go03" becomes index 2 and "Go00"
	/// is ignored. Without cheats, a gate to a theme that is not opened does nothing.
	/// </summary>
	private void OnClickGate(tk2dUIItem item)
	{
		string strNum = item.name.Substring(item.name.Length-2, 2);
		int num = System.Convert.ToInt32(strNum) - 1;
		if(num < 0)
		{
			return;
		}
		if(!PriveLio.Profile.IsEnableCheat)
		{
				if(!DataContainer<Data.Root>.Data.themes[num].record.IsOpened)
				{
						return;
				}
		}
		BMSoundHelper.Play("button_click");

		ChangeThemeWithAnimation(item.name);
	}

	/// <summary>
	/// Uses the same parsing as OnClickGate: the gate is open when the theme it names is opened.
	/// </summary>
	private bool IsGateOpen(string name)
	{
		Debugger.Assert (name != null, "WorldSceneHandler.IsGateOpen name is null");
		string strNum = name.Substring(name.Length-2, 2);
		int num = System.Convert.ToInt32(strNum) - 1;
		if(num < 0)
		{
			return false;
		}
		if(!DataContainer<Data.Root>.Data.themes[num].record.IsOpened)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The current scroll is hidden and the new theme shown inside the transition callback, so the
	/// swap happens under the scene animation.
	/// </summary>
	private void ChangeThemeWithAnimation(string name)
	{
		Debugger.Assert(name != null, "WorldSceneHandler.ChangeThemeWithAnimation name is null");
		SceneTransition.SceneAnimation(() => {
			scrolls[scrollIndex].transform.parent.gameObject.SetActive(false);
			ChangeTheme(name);
		});
	}

	/// <summary>
	/// name may be a T or a Go name; only its last two digits count. "T03" shows scrolls[2] and
	/// moves themeRoot to x = -60.
	/// </summary>
	private void ChangeTheme(string name)
	{
		Debugger.Assert(name != null, "WorldSceneHandler.ChangeTheme name is null");
		string strNum = name.Substring(name.Length-2, 2);
		int num = System.Convert.ToInt32(strNum);

		scrolls[num-1].transform.parent.gameObject.SetActive(true);
		scrollIndex = num - 1;

		float x_val = -30f;
		themeRoot.transform.localPosition = new Vector3(x_val*(num-1), 0f, 0f);

		Scene.SendMessage<WorldOverlayHandler>("CloseMinimap", null, SendMessageOptions.RequireReceiver);

		// Each theme lights the gates to its neighbours: scroll k checks Go{k} and Go{k+2}, the
		// previous and next themes' one-based numbers. The first and the 24th scroll each have one
		// neighbour.
		if(scrollIndex == 0)
		{
			SetGateStatus("Go02", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 1)
		{
			SetGateStatus("Go01", scrolls[scrollIndex]);
			SetGateStatus("Go03", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 2)
		{
			SetGateStatus("Go02", scrolls[scrollIndex]);
			SetGateStatus("Go04", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 3)
		{
			SetGateStatus("Go03", scrolls[scrollIndex]);
			SetGateStatus("Go05", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 4)
		{
			SetGateStatus("Go04", scrolls[scrollIndex]);
			SetGateStatus("Go06", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 5)
		{
			SetGateStatus("Go05", scrolls[scrollIndex]);
			SetGateStatus("Go07", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 6)
		{
			SetGateStatus("Go06", scrolls[scrollIndex]);
			SetGateStatus("Go08", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 7)
		{
			SetGateStatus("Go07", scrolls[scrollIndex]);
			SetGateStatus("Go09", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 8)
		{
			SetGateStatus("Go08", scrolls[scrollIndex]);
			SetGateStatus("Go10", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 9)
		{
			SetGateStatus("Go09", scrolls[scrollIndex]);
			SetGateStatus("Go11", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 10)
		{
			SetGateStatus("Go10", scrolls[scrollIndex]);
			SetGateStatus("Go12", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 11)
		{
			SetGateStatus("Go11", scrolls[scrollIndex]);
			SetGateStatus("Go13", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 12)
		{
			SetGateStatus("Go12", scrolls[scrollIndex]);
			SetGateStatus("Go14", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 13)
		{
			SetGateStatus("Go13", scrolls[scrollIndex]);
			SetGateStatus("Go15", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 14)
		{
			SetGateStatus("Go14", scrolls[scrollIndex]);
			SetGateStatus("Go16", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 15)
		{
			SetGateStatus("Go15", scrolls[scrollIndex]);
			SetGateStatus("Go17", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 16)
		{
			SetGateStatus("Go16", scrolls[scrollIndex]);
			SetGateStatus("Go18", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 17)
		{
			SetGateStatus("Go17", scrolls[scrollIndex]);
			SetGateStatus("Go19", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 18)
		{
			SetGateStatus("Go18", scrolls[scrollIndex]);
			SetGateStatus("Go20", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 19)
		{
			SetGateStatus("Go19", scrolls[scrollIndex]);
			SetGateStatus("Go21", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 20)
		{
			SetGateStatus("Go20", scrolls[scrollIndex]);
			SetGateStatus("Go22", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 21)
		{
			SetGateStatus("Go21", scrolls[scrollIndex]);
			SetGateStatus("Go23", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 22)
		{
			SetGateStatus("Go22", scrolls[scrollIndex]);
			SetGateStatus("Go24", scrolls[scrollIndex]);
		}
		else if(scrollIndex == 23)
		{
			SetGateStatus("Go23", scrolls[scrollIndex]);
		}
	}
	#endregion

	#region [Navigate..]
	private void ShowReadyPopup(Data.Level level)
	{
		Debugger.Assert(level != null, "WorldSceneHandler.ShowReadyPopup level is null");
		// The popup returns a boxed int. Only PLAY loads the play scene with the level; any other
		// result stays on the map.
		Scene.ShowPopup("PlayReadyPopup", level, (object param) => {
			READY_RESULT result = (READY_RESULT)(int)param;
			if(result == READY_RESULT.PLAY)
			{
				Scene.ChangeUnityScene("PlayScene", "PlayScene", level, "Loading");
			}
		});
	}
	#endregion

	#region [Character Bounce..]
	/// <summary>
	/// Loops forever. After 0.2 seconds ME drops 0.25 over 0.3 seconds, then returns over 0.6
	/// seconds to the position captured here, so each cycle lasts 1.1 seconds. Any earlier sequence
	/// is killed first, so only one runs.
	/// </summary>
	private void CharacterBounce()
	{
		if(seq != null)
			seq.Kill();

		Vector3 originPos = ME.transform.localPosition;
		seq = new Sequence(new SequenceParms().Loops(-1));
		seq.Insert(0.2f, HOTween.To(ME.transform, 0.3f, new TweenParms().Prop("localPosition", ME.transform.localPosition + new Vector3(0f, -0.25f, 0f)).Ease(EaseType.Linear)));
		seq.Append(HOTween.To(ME.transform, 0.6f, new TweenParms().Prop("localPosition", originPos).Ease(EaseType.Linear)));
		seq.Play();
	}
	#endregion

	/// <summary>
	/// Re-applies every box recorded in jewelBoxList during layout.
	/// </summary>
	private void SetJewelBox()
	{
		for(int i = 0, cnt = jewelBoxList.Count; i < cnt; i++)
		{
			JewelBoxInfo info = jewelBoxList[i];
			info.levelItem.SetJewelBox(info.episode, info.level);
		}
	}

	/// <summary>
	/// Unlocks the current episode if the stars now cover it, then shows its sign when the current
	/// level is its first. The indexer throws if currentLevel has no marker in episodeGateDic.
	/// </summary>
	private void UpdateEpisodeSign()
	{
		Data.Episode episode = DataContainer<Data.Root>.Data.GetEpisode(DataContainer<Data.Root>.Data.currentTheme, currentLevel);
		CheckUnlockedEpisode(episode);
		LevelItem levelItem = episodeGateDic[currentLevel];
		if(episode.levels[0] == currentLevel)
		{
			levelItem.SetEpisodeSign(episode);
		}
	}

	private void OnEscape()
	{
		Scene.ChangeUnityScene("MainScene", "MainScene", null, "Loading");
	}

	// 별 카운트로 해금 체크
	private void CheckUnlockedEpisode(Data.Episode episode)
	{
		if(episode.requireStarCount <= DataContainer<Data.Root>.Data.TotalStarCount)
		{
			episode.record.IsOpened = true;
			episode.SaveContext();
		}
	}

	/// <summary>
	/// Runs callback once the seven-day reward step is done. On the first call the start time is
	/// stored and the popup is shown at once. With no access time yet, the popup is queued;
	/// otherwise it is queued only within 7 days of the start and at least one whole day after the
	/// access time. This method reads REWARD_TIME but never writes it.
	/// </summary>
	private void Day7Reward(System.Action callback)
	{
		string startTime = PlayerPrefs.GetString("REWARD_START", "NONE");
		string accessTime = PlayerPrefs.GetString("REWARD_TIME", "NONE");
		if(startTime.Equals("NONE"))
		{
			PlayerPrefs.SetString("REWARD_START", System.DateTime.Now.ToString());
			PlayerPrefs.Save();
			Scene.ShowPopup("Day7RewardPopup", null, (object result) =>
			{
				JPMAlarm.RegisterDay7RewardAlarm();
				if(callback != null)
					callback();
			});
		}
		else if(accessTime.Equals("NONE"))
		{
			Scene.QueuePopup("Day7RewardPopup", null, (object result) =>
			{
				JPMAlarm.RegisterDay7RewardAlarm();
				if(callback != null)
					callback();
			});
		}
		else
		{
			System.TimeSpan elapsedTime = System.DateTime.Now - System.DateTime.Parse(startTime);

			if(elapsedTime.Days < 7)
			{
				// 하루가 지났을 때
				System.TimeSpan compareTime = System.DateTime.Now - System.DateTime.Parse(accessTime);
				// TimeSpan.Days counts whole days, so 23 hours since the last access gives 0 and
				// no popup.
				if(compareTime.Days > 0)
				{
					Scene.QueuePopup("Day7RewardPopup", null, (object result) =>
					{
						JPMAlarm.RegisterDay7RewardAlarm();
						if(callback != null)
							callback();
					});
				}
				else
				{
					if(callback != null)
						callback();
				}
			}
			else
			{
				if(callback != null)
					callback();
			}
		}
	}

	/// <summary>
	/// Turns the gate's Effects child on when the theme it names is opened, and off otherwise. The
	/// path Contents/Gate/&lt;name&gt;/Effects must exist under the scroll.
	/// </summary>
	private void SetGateStatus(string name, tk2dUIScrollableArea scroll)
	{
		Debugger.Assert(name != null, "WorldSceneHandler.SetGateStatus name is null");
		Debugger.Assert(scroll != null, "WorldSceneHandler.SetGateStatus scroll is null");	

		bool b_open = IsGateOpen(name);
		GameObject go = scroll.transform.Find("Contents/Gate/" + name + "/Effects").gameObject;
		if(b_open)
		{
			go.SetActive(true);
		}
		else
		{
			go.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the update popup only when a lastPlayed key exists and the stored UpdatePopupSaw is
	/// below 53. Both branches store 53, so a player without lastPlayed skips it and the popup does
	/// not repeat on later entries.
	/// </summary>
	private void ShowUpdatePopup(System.Action callback)
	{
		if(PlayerPrefs.HasKey("lastPlayed") && PlayerPrefs.GetInt("UpdatePopupSaw", 0) < 53)
		{
			PlayerPrefs.SetInt("UpdatePopupSaw", 53);
			PlayerPrefs.Save();
			Scene.QueuePopup("UpdatePopup", string.Empty, (object result) =>
			{
				if(callback != null)
					callback();
			});
		}
		else
		{
			PlayerPrefs.SetInt("UpdatePopupSaw", 53);
			PlayerPrefs.Save();
			if(callback != null)
				callback();
		}
	}

	private IEnumerator CoShowPushMessage()
	{
		// Iterates a copy because accepted messages are removed from Director.pushMessages inside
		// the popup callbacks.
		foreach(PriveLio.ControlCenter.Msg msg in new List<PriveLio.ControlCenter.Msg>(Director.pushMessages))
		{
			bool isDone = false;
			try
			{
				// An extraData1 containing '-' is split, and each part is passed as a popup
				// argument, so "a-b" gives two arguments; otherwise extraData2 is the single
				// argument. A null extraData1 throws here and is logged like any other failure.
				if(msg.extraData1.Contains("-"))
				{
					string[] extraDatas = msg.extraData1.Split('-');
					if(extraDatas != null)
					{
						object[] array = new object[extraDatas.Length];
						for(int i = 0; i < array.Length; i++)
						{
							array[i] = extraDatas[i];
						}
						Scene.ShowPopup("Push_ItemReward", array, (object ok) => {
							if((bool)ok)
							{
								PriveLio.ControlCenter.UseMessage(msg);
								Director.pushMessages.Remove(msg);
							}
							isDone = true;
						});
					}
				}
				else
				{
					Scene.ShowPopup("Push_ItemReward", new object[]{msg.extraData2}, (object ok) => {
						if((bool)ok)
						{
							PriveLio.ControlCenter.UseMessage(msg);
							Director.pushMessages.Remove(msg);
						}
						isDone = true;
					});
				}
			}
			catch(System.Exception e)
			{
				Debug.LogError(e.Message);
				isDone = true;
			}

			// Popups are shown one at a time. The loop waits until a message's popup closes or fails;
			// a declined message stays in the inbox.
			while(!isDone)
			{
				yield return null;
			}
		}
	}

	// 평가하기를 하지 않고 피드백을 보내지 않았으면 노출
	private bool CanShowRatePopup() { return !DataContainer<Data.Root>.Data.gameData.record.Rated && !DataContainer<Data.Root>.Data.gameData.record.SentFeedbackByRatePopup; }
	/// <summary>
	/// Offers the rating choice only when the player has neither rated nor sent feedback from this
	/// prompt. Each path, including skipping the prompt, ends by calling callback.
	/// </summary>
	private void ShowRateSelection(System.Action callback)
	{
		if(CanShowRatePopup())
		{
			Scene.ShowPopup("RateSelectionPopup", null,  (object result) => {
				bool isRate = (bool) result;
				if(isRate)
				{
					ShowRate(callback);
				}
				else
				{
					ShowSendFeedback(callback);
				}
			});
		}
		else
		{
			if (callback != null)
				callback();
		}
	}

	private void ShowRate(System.Action callback)
	{
		Scene.ShowPopup("RatePopup", null, (object result) => 
		{
			if(callback != null)		 
				callback();
		});
	}

	private void ShowSendFeedback(System.Action callback)
	{
		Scene.ShowPopup("SendFeedbackPopup", null, (object result) => {
			if(callback != null)
				callback();
		} );
	}

	/// <summary>
	/// Runs only after SetCurrentTheme opened a new theme. It unlocks and signs that theme's first
	/// episode, refreshes the minimap, recomputes the current level after the unlock and shows the
	/// theme's scroll. It needs the markers that MakeThemeItems put in episodeGateDic.
	/// </summary>
	private void CheckNewEpisode()
	{
		// 위 조건에 만족하면 에피소드 처음 레벨(1~5레벨 근처) 기준으로 Sign을 생성한다.

		if(isNewEpisode)
		{
			Data.Theme currentTheme = DataContainer<Data.Root>.Data.currentTheme;
			Data.Level firstLevel = currentTheme.levels[0];

			Data.Episode episode = DataContainer<Data.Root>.Data.GetEpisode(currentTheme, firstLevel);
			CheckUnlockedEpisode(episode);
			LevelItem item = episodeGateDic[firstLevel];
			item.SetEpisodeSign(episode);
			Scene.SendMessage<WorldOverlayHandler>("SetMinimap", null, SendMessageOptions.RequireReceiver);

			SetCurrentLevel();

			for (int i = 0, cnt = DataContainer<Data.Root>.Data.themes.Length; i < cnt; ++i)
			{
				Data.Theme theme = DataContainer<Data.Root>.Data.themes[i];
				if(theme == DataContainer<Data.Root>.Data.currentTheme)
				{
					// 해당 테마로 이동한다
					this.scrolls[i].transform.parent.gameObject.SetActive(true);
					scrollIndex = i;
					ChangeTheme("T" + (i+1).ToString("00"));
				}
				else
				{
					this.scrolls[i].transform.parent.gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// True when the episode's reward is not taken, the level is cleared, the episode pays coins
	/// and the level is not its 25th, which the boss check covers instead.
	/// </summary>
	private bool CanEpisodeClearReward(Data.Episode episode, Data.Level curLevel)
	{
		if(!episode.record.GainedReward && curLevel.record.Cleared && episode.rewardCoin > 0  && episode.levels.IndexOf(curLevel) != 24)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Checks only the level's own reward and clear state; callers decide which level index counts
	/// as a boss.
	/// </summary>
	private bool CanBossClearReward(Data.Level curLevel)
	{
		if(!curLevel.record.GainedReward && curLevel.record.Cleared)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns every marker to the pool and empties the lists before a rebuild. The handler is
	/// removed and then added again, so the subscription made in OnEnterScene is not doubled.
	/// </summary>
	private void InitWorldScene()
	{
		LevelItem.onClickLevel -= OnClickLevel;
		if(themeItems != null)
		{
			foreach(ThemeItem themeItem in themeItems)
			{
				foreach(LevelItem lItem in themeItem.levelItems)
				{
					BMPool.Abandon(lItem.gameObject);
				}
				themeItem.levelItems.Clear();
			}
			themeItems.Clear();
		}
		else
		{
			themeItems = new List<ThemeItem>();
		}
		LevelItem.onClickLevel += OnClickLevel;

		if(episodeGateDic != null)
		{
			episodeGateDic.Clear();
		}

		if(jewelBoxList != null)
		{
			jewelBoxList.Clear();
		}
	}
}

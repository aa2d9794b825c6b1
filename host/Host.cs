// The start. It does the engine's part: it registers the scene and prefab recipes, runs frames and
// passes touches and the back key, starts the world map, then takes one command a line and prints
// what changed after each.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using BMCommon;
using PriveLio;

/// <summary>
/// All state is static and lives for the whole run; Report reads the game objects fresh after every
/// command.
/// </summary>
public static class Host
{
	/// <summary>
	/// Set by the Loading recipe; Report reads its spriteName without a null check, so the Loading
	/// recipe must have run before the first Report.
	/// </summary>
	public static tk2dSprite loadingImage;
	/// <summary>
	/// Gathers Unity log lines, unknown commands and caught errors until the next Report, which
	/// appends and then clears it, so each line is printed once.
	/// </summary>
	private static StringBuilder log = new StringBuilder();
	/// <summary>
	/// The values printed by the previous Report. It is replaced as a whole, so a key that drops
	/// out, such as marker after leaving the map, is printed again once it comes back.
	/// </summary>
	private static Dictionary<string, string> shown = new Dictionary<string, string>();
	/// <summary>
	/// Objects made by the spawn command, kept for the rest of the run; two with the same name
	/// share one scale key, and the later one wins.
	/// </summary>
	private static List<GameObject> spawned = new List<GameObject>();
	// Each theme's path, from its first level at the top down to its last.
	private static Vector3[] path = { new Vector3(0f, 5f, 0f), new Vector3(5f, 2f, 0f), new Vector3(5f, -3f, 0f), new Vector3(0f, -6f, 0f), new Vector3(-5f, -9f, 0f), new Vector3(-5f, -16f, 0f), new Vector3(0f, -20f, 0f), new Vector3(5f, -24f, 0f), new Vector3(5f, -31f, 0f), new Vector3(0f, -35f, 0f) };

	/// <summary>
	/// The first argument is the move type, or "NONE" when none is given; then each input line is
	/// run until end of input, printing what changed.
	/// </summary>
	public static void Main(string[] args)
	{
		System.Console.Write(Start(args.Length > 0 ? args[0] : "NONE"));
		string line;
		while((line = System.Console.ReadLine()) != null)
			System.Console.Write(Run(line));
	}

	#region [Recipes..]
	/// <summary>
	/// Runs before any Host member is used, so the log hook and every recipe are registered before
	/// the first command.
	/// </summary>
	static Host()
	{
		// Type and message only; stack traces are dropped.
		Application.logMessageReceived += (condition, stackTrace, type) => log.AppendLine(type + ": " + condition);
		Engine.scenes["Loading"] = () => {
			GameObject go = new GameObject("Loading");
			loadingImage = go.AddComponent<tk2dSprite>();
			// The handler's tutorialImage is the same sprite as loadingImage, so Report shows
			// whatever sprite it is given.
			go.AddComponent<LoadingBySceneHandler>().tutorialImage = loadingImage;
		};
		Engine.scenes["WorldScene"] = BuildWorldScene;
		// The main scene is not part of this code: a blank placeholder.
		Engine.scenes["MainScene"] = () => new GameObject("MainScene");
		Engine.scenes["PlayScene"] = () => new GameObject("PlayScene").AddComponent<PlaySceneHandler>();
		Engine.prefabs["Level"] = BuildLevel;
		Engine.prefabs["ConvertToSpecial_02"] = () => new GameObject("ConvertToSpecial_02").AddComponent<ParticlePlayer>().gameObject;
		Engine.prefabs["NoMoreMoves"] = () => new GameObject("NoMoreMoves").AddComponent<NoMoreMoves>().gameObject;
		Engine.prefabs["WorldOverlay"] = () => {
			GameObject go = new GameObject("WorldOverlay");
			GameObject minimap = Child(go, "Minimap", false);
			go.AddComponent<WorldOverlayHandler>().minimap = minimap;
			// Named T01 to T24 because SetMinimap finds each theme's mark by its one-based index
			// in two digits.
			for(int i = 1; i <= 24; i++)
				Child(minimap, "T" + i.ToString("00"), false);
			return go;
		};
	}

	/// <summary>
	/// Builds 24 theme panels 30 units apart on x, each a scroll area 52 long showing 10, with a
	/// path spline and gates. ME is a separate root object, not a child of the scene.
	/// </summary>
	private static void BuildWorldScene()
	{
		GameObject scene = new GameObject("WorldScene");
		WorldSceneHandler handler = scene.AddComponent<WorldSceneHandler>();
		handler.ME = new GameObject("ME");
		handler.themeRoot = Child(scene, "themeRoot", true);
		handler.scrolls = new tk2dUIScrollableArea[24];
		for(int i = 0; i < 24; i++)
		{
			// i is zero-based but names are one-based: i = 0 gives Panel01 at x 0, and i = 23
			// gives Panel24 at x 690.
			GameObject panel = Child(handler.themeRoot, "Panel" + (i + 1).ToString("00"), true);
			panel.transform.localPosition = new Vector3(30f * i, 0f, 0f);
			tk2dUIScrollableArea scroll = Child(panel, "ScrollArea", true).AddComponent<tk2dUIScrollableArea>();
			scroll.contentContainer = Child(scroll.gameObject, "Contents", true);
			scroll.ContentLength = 52f;
			scroll.VisibleAreaLength = 10f;
			handler.scrolls[i] = scroll;
			// Every spline's points field refers to the same path array; its ten points make (10 -
			// 1) / 3 = 3 cubic curves.
			Child(Child(scroll.contentContainer, "T" + (i + 1).ToString("00"), true), "path", true).AddComponent<BezierSpline>().points = path;
			GameObject gates = Child(scroll.contentContainer, "Gate", true);
			// A gate to each neighbour theme, named after its one-based number.
			foreach(int n in new int[] { i, i + 2 })
			{
				// For i = 0 the candidates are 0 and 2, so only Go02 is made; for i = 23 they are
				// 23 and 25, so only Go23 is made.
				if(n < 1 || n > 24)
					continue;
				tk2dUIItem gate = Child(gates, "Go" + n.ToString("00"), true).AddComponent<tk2dUIItem>();
				// The gate names the scene object and its OnClickGate method as the click's
				// receiver.
				gate.target = scene;
				gate.method = "OnClickGate";
				Child(gate.gameObject, "Effects", true);
			}
		}
	}

	/// <summary>
	/// The click points back at the same object's OnClick, LevelItem's private handler. Gate, Sign
	/// and JewelBox start inactive until LevelItem's episode and jewel box setters show them.
	/// </summary>
	private static GameObject BuildLevel()
	{
		GameObject go = new GameObject("Level");
		LevelItem item = go.AddComponent<LevelItem>();
		tk2dUIItem touch = go.AddComponent<tk2dUIItem>();
		touch.target = go;
		touch.method = "OnClick";
		item.button = go.AddComponent<tk2dSprite>();
		item.number = Child(go, "Number", true).AddComponent<tk2dTextMesh>();
		item.emptyStars = Child(go, "EmptyStars", true);
		item.stars = new tk2dSprite[3];
		for(int i = 0; i < 3; i++)
			item.stars[i] = Child(go, "Star" + (i + 1), true).AddComponent<tk2dSprite>();
		item.gate = Child(go, "Gate", false);
		item.sign = Child(go, "Sign", false);
		item.jewelBox = Child(go, "JewelBox", false).AddComponent<tk2dSprite>();
		return go;
	}

	/// <summary>
	/// Places a named child at the parent's origin; an inactive child also hides anything parented
	/// under it later.
	/// </summary>
	private static GameObject Child(GameObject parent, string name, bool active)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		go.SetActive(active);
		return go;
	}
	#endregion

	#region [Commands..]
	// The start enters the map as the enter command does.
	public static string Start(string moveType)
	{
		return Run("enter " + moveType);
	}

	/// <summary>
	/// Splits on spaces, dropping empty words, and dispatches on the first word. A blank line, a
	/// missing argument, a bad number or a failing game call throws, and the catch logs it so the
	/// loop keeps going. The report is built after the catch in every case.
	/// </summary>
	public static string Run(string line)
	{
		string[] words = line.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
		try
		{
			switch(words[0])
			{
			case "wait":
				// Parsed with the invariant culture, so "wait 0.5" means half a second under any
				// locale.
				Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
				break;
			case "level":
				// Matches the one-based global level number among the live level buttons, as in
				// "level 7".
				Touch(Object.FindObjectsOfType<LevelItem>().FirstOrDefault(i => i.level.GlobalIndex == int.Parse(words[1])), line);
				break;
			case "gate":
				// Gates are named Go plus two digits, as in "gate Go02".
				Touch(Object.FindObjectsOfType<tk2dUIItem>().FirstOrDefault(i => i.name == words[1]), line);
				break;
			case "answer":
				Answer(words[1]);
				break;
			case "escape":
				Engine.Press(KeyCode.Escape);
				break;
			case "clear":
				// Director gets a fresh copy of the inbox before each change into the map; a later
				// push does not alter a copy already handed over.
				Director.pushMessages = ControlCenter.GetUnusedMessages();
				// Single throws unless exactly one play scene exists, and the error is logged; the
				// form is "clear 3 NONE".
				Object.FindObjectsOfType<PlaySceneHandler>().Single().Clear(int.Parse(words[1]), words[2]);
				break;
			case "enter":
				Director.pushMessages = ControlCenter.GetUnusedMessages();
				// words[1] is the move type passed as the world scene's param.
				Scene.ChangeUnityScene("WorldScene", "WorldScene", words[1], "Loading");
				break;
			case "push":
				ControlCenter.Receive(new ControlCenter.Msg { extraData1 = words[1], extraData2 = words[2] });
				break;
			case "spawn":
				spawned.Add((GameObject)Object.Instantiate(Resources.Load(words[1])));
				break;
			default:
				log.AppendLine("unknown command: " + line);
				break;
			}
		}
		catch(System.Exception e)
		{
			log.AppendLine("error: " + e.Message);
		}
		return Report();
	}

	private static void Touch(Component item, string line)
	{
		// A missing target is logged rather than thrown, so the rest of the report still prints.
		if(item == null)
			log.AppendLine("not on screen: " + line);
		else
			item.GetComponent<tk2dUIItem>().Click();
	}

	// The purchase popup is answered unpaid, whatever is typed.
	private static void Answer(string value)
	{
		if(Scene.popups.Count == 0)
		{
			log.AppendLine("no popup is open");
			return;
		}
		// "none" becomes null, "true" or "false" a bool, and anything else must parse as an
		// integer, or Run logs the error. Parsing comes before the purchase check, so even that
		// popup needs a parsable value.
		object result = value == "none" ? null : value == "true" || value == "false" ? bool.Parse(value) : int.Parse(value);
		// Only the top popup, the last in the list, is closed.
		Scene.ClosePopup(Scene.popups.Last().name == "EpisodePurchasePopup" ? false : result);
	}
	#endregion

	#region [Report..]
	/// <summary>
	/// Builds the current values, prints only the keys that are new or changed, then appends and
	/// clears the log. The marker and level keys appear only while their handler exists.
	/// </summary>
	public static string Report()
	{
		Dictionary<string, string> now = new Dictionary<string, string>();
		now["scene"] = Application.loadedLevelName;
		// A popup's param follows its name unless it is null or empty, so a Level param prints as
		// "level 7".
		now["popups"] = string.Join(", ", Scene.popups.Select(p => p.name + (p.param == null || p.param.Equals(string.Empty) ? "" : " " + Text(p.param))));
		// Index is zero-based, so the first theme reports 1.
		now["theme"] = (DataContainer<Data.Root>.Data.currentTheme.Index + 1).ToString();
		WorldSceneHandler map = Object.FindObjectsOfType<WorldSceneHandler>().FirstOrDefault();
		PlaySceneHandler play = Object.FindObjectsOfType<PlaySceneHandler>().FirstOrDefault();
		if(map != null)
		{
			Vector3 marker = map.ME.transform.position;
			// The level button nearest to ME in world space names the marker's position, giving a
			// line such as "at level 12".
			LevelItem near = Object.FindObjectsOfType<LevelItem>().OrderBy(i => Vector3.Distance(i.transform.position, marker)).FirstOrDefault();
			now["marker"] = marker + (near == null ? "" : " at level " + near.level.GlobalIndex);
		}
		if(play != null)
			now["level"] = play.level.GlobalIndex.ToString();
		now["loading image"] = loadingImage.spriteName;
		foreach(GameObject go in spawned)
			now[go.name + " scale"] = go.transform.localScale.ToString();
		StringBuilder output = new StringBuilder();
		foreach(KeyValuePair<string, string> pair in now)
		{
			string before;
			if(!shown.TryGetValue(pair.Key, out before) || before != pair.Value)
				output.AppendLine(pair.Key + ": " + pair.Value);
		}
		// Kept for the next report's comparison.
		shown = now;
		output.Append(log);
		log.Clear();
		return output.ToString();
	}

	/// <summary>
	/// Recurses into object arrays, so a level and an episode print as "[level 3, episode from
	/// level 1]".
	/// </summary>
	private static string Text(object param)
	{
		if(param is Data.Level)
			return "level " + ((Data.Level)param).GlobalIndex;
		if(param is Data.Episode)
			return "episode from level " + ((Data.Episode)param).levels[0].GlobalIndex;
		if(param is object[])
			return "[" + string.Join(", ", ((object[])param).Select(Text)) + "]";
		return param == null ? "none" : param.ToString();
	}
	#endregion
}

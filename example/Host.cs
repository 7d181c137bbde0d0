// The host's part: what the Unity player does for this game. It builds scenes 0/1/2 in code from the
// game's own classes (with blank placeholder objects for the UI they reference), runs the frames and
// passes on the player's taps, swipes and keys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static class Host
{
	const int LetterLayer = 8;
	/// <summary>
	/// Field names, looked up on GameManager and chpN, whose objects get an EscapeScipt in
	/// BuildGameScene; State then lists the active ones as open windows.
	/// </summary>
	static readonly string[] windows = { "gameShopPanel", "hiddenWordsPanel", "dictionaryPanel", "dailyChallenge_menu",
		"specialWordsListPanel", "gameRatePanel", "levelChapterUI", "chapterRoot", "userSpecialOffer", "allSpecialOffer" };
	/// <summary>
	/// An inactive holder for templates (letter button, rows, cells, level item), made again with
	/// each game scene; LetterTemplate needs it set first.
	/// </summary>
	static GameObject prefabs;

	/// <summary>Registers the three scenes and opens scene 0, as the player does on launch.</summary>
	public static void Start()
	{
		SceneManager.RegisterScene(0, BuildLauncher);
		SceneManager.RegisterScene(1, () => BuildGameScene(true));
		SceneManager.RegisterScene(2, () => BuildGameScene(false));
		SceneManager.LoadScene(0);
		// Runs the engine for three seconds so scene 0's startup work can play out before the
		// first command.
		Wait(3f);
	}

	/// <summary>
	/// Every object is made inactive, parented, then given an AudioSource, Animator and
	/// ParticleSystem; later code reads these with GetComponent (letter sound, autoSelectSource,
	/// Placeholder's reuse) instead of adding them.
	/// </summary>
	static GameObject Make(string name, Transform parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		if (parent != null) go.transform.SetParent(parent, false);
		go.AddComponent<AudioSource>();
		go.AddComponent<Animator>();
		go.AddComponent<ParticleSystem>();
		if (active) go.SetActive(true);
		return go;
	}

	static void BuildLauncher()
	{
		List<GameObject> kept = new List<GameObject>();
		GameObject launcher = Make("_Startup");
		launcher.SetActive(false);
		StartupGame startup = launcher.AddComponent<StartupGame>();
		TextAsset split = Resources.Load<TextAsset>("chapters");
		startup.allchapters_split = split;
		List<Vector2> days = new List<Vector2>();
		// chapters.json gives the level count of each chapter; for example counts [2, 3] give the
		// days (1,1), (1,2), (2,1), (2,2), (2,3), with chapters 1-based.
		int[] counts = JsonUtility.FromJson<chStr>(split.text).levels;
		for (int c = 0; c < counts.Length; c++)
			for (int l = 1; l <= counts[c]; l++) days.Add(new Vector2(c + 1, l));
		startup.challenges = days.ToArray();
		// The code changes with the app version, so RewardForUpdate, which saves the code under
		// "pdfrSu", pays the 40 coins once per version.
		startup.updateReward = new rewUp { version = Application.version, reward = 40, code = "u" + Application.version };
		// Scene 2 is the one BuildGameScene(false) builds, the level scene.
		launcher.AddComponent<FastStartScript>().fastLevelLoadID = 2;
		launcher.AddComponent<GameControllerExample>();
		GameObject inApp = Make("_InAppPurchase", null, false);
		inApp.AddComponent<InAppScript>();
		GameObject ads = Make("_MobileAds", null, false);
		ads.AddComponent<MobileAds>();
		GameObject message = Make("_Message", null, false);
		MessageScript messageScript = message.AddComponent<MessageScript>();
		messageScript.window = Make("window", message.transform, false); // the texts and buttons show with the window
		// Depth 2 fills the message fields and one level of their nested serializable objects; the
		// loop below then moves the three texts under the objects that own them.
		Wire(messageScript, messageScript.window.transform, 2);
		foreach ((Text text, GameObject owner) in new[] { (messageScript.coinsText, messageScript.coinsLine), (messageScript.okText, messageScript.okButton), (messageScript.cancelText, messageScript.cancelButton) })
			text.transform.SetParent(owner.transform, false);
		foreach (GameObject go in new[] { launcher, inApp, ads, message }) {
			UnityEngine.Object.DontDestroyOnLoad(go);
			go.SetActive(true);
		}
	}

	static void BuildGameScene(bool menu)
	{
		prefabs = Make("Prefabs", null, false);
		GameObject root = Make(menu ? "Menu" : "Level", null, false);
		GameObject gmObject = Make("GameManager", root.transform);
		gmObject.SetActive(false);
		GameManager gm = gmObject.AddComponent<GameManager>();
		gm.mainMenu = menu;
		gm.mpc = gmObject.AddComponent<MyPassLock>();
		gmObject.AddComponent<GameShared>();
		gm.circleLayer = 1 << LetterLayer;
		gm.circleWordScript = LetterTemplate();
		gm.circleWordParent = Make("circleWordParent", root.transform).transform;
		gm.circleWordParent.position = new Vector3(360, 400, 0);
		gm.mainRowLine = Make("mainRowLine", prefabs.transform);
		gm.mainRowLine.AddComponent<GridLayoutGroup>();
		Wire(gm.mainRowLine.AddComponent<WordLineScript>(), gm.mainRowLine.transform, 1);
		GameObject cell = Make("mainWordRows", prefabs.transform);
		gm.mainWordRows = cell.AddComponent<WordWriteText>();
		Wire(gm.mainWordRows, cell.transform, 1);
		gm.mainAnswerPanel = Make("mainAnswerPanel", root.transform).transform;
		gm.mainAnswerPanel.gameObject.AddComponent<GridLayoutGroup>();
		gm.mainAnswerChallengePanel = Make("mainAnswerChallengePanel", root.transform).transform;
		gm.mainAnswerChallengePanel.gameObject.AddComponent<GridLayoutGroup>();
		gm.WriteWordRoot = Make("WriteWordRoot", root.transform);
		gm.WriteWordRoot.AddComponent<TextMaterial>();
		GameObject music = Make("__MusicManager", prefabs.transform);
		music.GetComponent<AudioSource>().loop = true;
		AudioScript musicScript = music.AddComponent<AudioScript>();
		musicScript.audioType = audioTy.Music;
		musicScript.dontDestroy = true;
		musicScript.audioClip = new AudioClip("music", 60f);
		gm.musicManager = music;
		GameObject inApp = Make("_InAppPurchase", prefabs.transform);
		inApp.AddComponent<InAppScript>();
		gm._inAppPurchase = inApp;
		gm.autoSelectSource = Enumerable.Range(0, 4).Select(i => Make("autoSelectSource" + i, root.transform).GetComponent<AudioSource>()).ToArray();
		// Fills every field still empty, three levels deep; the lines below reach gameShopPanel,
		// completedPanel, chapterManager and dailyBonusPanel, so they must come after this call.
		Wire(gm, root.transform, 3);
		Make("transactionField", gm.gameShopPanel.transform).AddComponent<InputField>(); // where the player types a transaction id
		AudioScript completeSound = gm.completedPanel.AddComponent<AudioScript>();
		completeSound.audioClip = new AudioClip("levelComplete", 2f);
		completeSound.startTimer = 0.5f;
		// When eventShow was empty, Wire made it eight slots long, so indexes 0 to 2 exist; slot 1
		// is replaced by a template under prefabs.
		gm.chapterManager.levelChapterUI.eventShow[1] = Make("levelItem", prefabs.transform);
		gm.chapterManager.levelChapterUI.eventShow[0].SetActive(true); // the level list's content, shown with its window
		gm.dailyBonusPanel.eventShow[2].SetActive(true); // a chest to tap (DailyBonusUpdate eventShow2), shown with its window
		Wire(gm.chapterManager.levelChapterUI.eventShow[1].AddComponent<ItemScript>(), gm.chapterManager.levelChapterUI.eventShow[1].transform, 1);
		// A window field may hold a Component or a GameObject; fields declared on chpN are read
		// from gm.chapterManager, the others from gm.
		foreach (FieldInfo f in Fields(typeof(GameManager)).Concat(Fields(typeof(chpN)))) {
			if (!windows.Contains(f.Name)) continue;
			object owner = f.DeclaringType == typeof(chpN) ? (object)gm.chapterManager : gm;
			Component c = f.GetValue(owner) as Component;
			GameObject w = c != null ? c.gameObject : f.GetValue(owner) as GameObject;
			w.AddComponent<EscapeScipt>();
		}
		gmObject.SetActive(true);
		root.SetActive(true);
	}

	/// <summary>One letter button of the circle: the letter child carries the collider the pointer hits.</summary>
	static CircleWordScript LetterTemplate()
	{
		GameObject button = Make("CircleWord", prefabs.transform);
		// The template stays inactive so only clones of it take part in play.
		button.SetActive(false);
		CircleWordScript script = button.AddComponent<CircleWordScript>();
		script.audioFx = button.GetComponent<AudioSource>();
		script.selectButton = button.GetComponent<Animator>();
		GameObject letter = Make("mainWord", button.transform);
		script.mainWord = letter.AddComponent<LockTransform>();
		letter.tag = "Words";
		letter.layer = LetterLayer;
		// Swipe finds this collider with GetComponentInChildren and moves the pointer to its
		// position.
		letter.AddComponent<Collider>();
		letter.AddComponent<Transfer>().trans_root = button;
		script.mainText = Make("mainText", letter.transform).AddComponent<Text>();
		Wire(script, button.transform, 1);
		script.lightRoot.SetActive(false);
		return script;
	}

	/// <summary>
	/// Walks up the base types, stopping at MonoBehaviour or object, and yields the fields Unity
	/// would serialize: public or [SerializeField], and not [NonSerialized].
	/// </summary>
	static IEnumerable<FieldInfo> Fields(Type t)
	{
		for (; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)))
					yield return f;
	}

	/// <summary>What the inspector would hold: every empty object field gets a blank placeholder.</summary>
	static void Wire(object owner, Transform parent, int depth)
	{
		// Three cases: arrays of Unity objects (null or empty becomes eight slots, each null slot
		// gets a placeholder named field plus index), single Unity object fields, and serializable
		// classes from the game's assembly, which are created when null and wired one level less
		// deep.
		foreach (FieldInfo f in Fields(owner.GetType())) {
			Type t = f.FieldType;
			object value = f.GetValue(owner);
			if (t.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(t.GetElementType())) {
				Array a = value as Array;
				if (a == null || a.Length == 0) {
					a = Array.CreateInstance(t.GetElementType(), 8);
					f.SetValue(owner, a);
				}
				for (int i = 0; i < a.Length; i++)
					if (a.GetValue(i) == null) a.SetValue(Placeholder(t.GetElementType(), f.Name + i, parent, depth), i);
			} else if (typeof(UnityEngine.Object).IsAssignableFrom(t)) {
				// The bool test of a UnityEngine.Object is false for a destroyed object too, so
				// such a field is also replaced.
				if (value == null || !(UnityEngine.Object)value) f.SetValue(owner, Placeholder(t, f.Name, parent, depth));
			} else if (t.IsClass && t.IsDefined(typeof(SerializableAttribute)) && t.Assembly == typeof(GameManager).Assembly && depth > 0) {
				if (value == null) { value = Activator.CreateInstance(t); f.SetValue(owner, value); }
				Wire(value, parent, depth - 1);
			}
		}
	}

	/// <summary>
	/// Sound, sprite and texture fields get tiny blank assets; TextAsset fields stay null.
	/// GameObject and ItemScript placeholders start inactive, and a component is reused if Make
	/// already added it.
	/// </summary>
	static object Placeholder(Type t, string name, Transform parent, int depth)
	{
		if (t == typeof(AudioClip)) return new AudioClip(name, 0.5f);
		if (t == typeof(Sprite)) return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
		if (t == typeof(Texture2D)) return new Texture2D(1, 1);
		if (t == typeof(TextAsset)) return null;
		bool hidden = t == typeof(GameObject) || t == typeof(ItemScript);
		GameObject go = Make(name, parent, !hidden);
		if (t == typeof(GameObject)) return go;
		if (t == typeof(Transform) || t == typeof(RectTransform)) return go.transform;
		Component c = go.GetComponent(t) ?? go.AddComponent(t);
		// Only game components are wired further, with depth one less, so nesting ends at depth 0.
		if (depth > 0 && t.Assembly == typeof(GameManager).Assembly) Wire(c, go.transform, depth - 1);
		return c;
	}

	public static void Wait(float seconds) { Engine.Run(seconds); }

	/// <summary>Moves the pointer over the letter buttons in the order of the word, then lets go.</summary>
	public static bool Swipe(string word)
	{
		// The circle may be rebuilding; pointing at letters before it settles would hit old
		// buttons.
		WaitForCircle();
		List<CircleWordScript> letters = UnityEngine.Object.FindObjectsOfType<CircleWordScript>().Where(c => c.gameObject.activeInHierarchy).ToList();
		List<CircleWordScript> used = new List<CircleWordScript>();
		foreach (char ch in word) {
			// Each character takes a button not used yet, so a repeated letter needs a second
			// button with that letter; for example "ABA" fails with one "A".
			CircleWordScript b = letters.FirstOrDefault(c => !used.Contains(c) && c.GetWord() == ch.ToString());
			if (b == null) { Release(); return false; }
			used.Add(b);
			// The pointer rests on the letter for two frames, then moves off-screen still pressed
			// for one, so each letter is entered separately before the next.
			Input.SetMouse(b.GetComponentInChildren<Collider>().transform.position, true);
			Engine.Frame();
			Engine.Frame();
			Input.SetMouse(new Vector3(-1000, -1000, 0), true);
			Engine.Frame();
		}
		Release();
		return true;
	}

	static void Release()
	{
		// Lets the pointer go off-screen, then plays one second so the word's result shows.
		Input.SetMouse(new Vector3(-1000, -1000, 0), false);
		Engine.Frame();
		Wait(1f);
	}

	static void WaitForCircle()
	{
		FieldInfo busy = typeof(GameManager).GetField("rearrangeCircleWord", BindingFlags.Instance | BindingFlags.NonPublic);
		// The flag is private, so it is read by reflection; waiting stops after 600 frames or when
		// no GameManager exists.
		for (int i = 0; i < 600 && GameManager._interface && (bool)busy.GetValue(GameManager._interface); i++) Engine.Frame();
	}

	/// <summary>What a button's OnClick does: calls Method on GameManager, or Component.Method on that component.</summary>
	public static object Tap(string target, string arg = null)
	{
		// "Method" calls GameManager._interface; "Type.Method" calls the first object of that type
		// in the game's assembly.
		object obj = GameManager._interface;
		string method = target;
		int dot = target.IndexOf('.');
		if (dot > 0) {
			Type t = typeof(GameManager).Assembly.GetType(target.Substring(0, dot));
			obj = UnityEngine.Object.FindObjectOfType(t);
			method = target.Substring(dot + 1);
		}
		// The argument count picks the overloads; among one-argument ones a non-string parameter
		// sorts first, so "3" goes to an int overload before a string one. First throws when
		// nothing matches, and Command reports it.
		MethodInfo m = obj.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
			.Where(x => x.Name == method && x.GetParameters().Length == (arg == null ? 0 : 1))
			.OrderBy(x => x.GetParameters().Length > 0 && x.GetParameters()[0].ParameterType == typeof(string) ? 1 : 0).First();
		object[] args = arg == null ? new object[0] : new[] { Convert(arg, m.GetParameters()[0].ParameterType) };
		if (args.Length > 0 && args[0] is Toggle toggle) toggle.isOn = !toggle.isOn; // a click on a toggle flips it first
		object result = m.Invoke(obj, args);
		// A method returning IEnumerator is run as a coroutine on the same object, as a button
		// would.
		if (result is IEnumerator routine) ((MonoBehaviour)obj).StartCoroutine(routine);
		Engine.Frame();
		return result;
	}

	static object Convert(string arg, Type t)
	{
		if (t == typeof(string)) return arg;
		if (t == typeof(int)) return int.Parse(arg);
		// Any text but "true" or "1" gives false.
		if (t == typeof(bool)) return arg == "true" || arg == "1";
		if (t == typeof(float)) return float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture);
		// Other types take the argument as an object name: the object itself, or its component of
		// that type.
		GameObject go = GameObject.Find(arg);
		return t == typeof(GameObject) ? (object)go : go.GetComponent(t);
	}

	public static string State()
	{
		GameManager gm = GameManager._interface;
		StringBuilder s = new StringBuilder();
		s.AppendLine("scene " + SceneManager.GetActiveScene().buildIndex + "  coins " + GameCenter.w_coins + "  screen " + Screen.width + "x" + Screen.height);
		if (gm) {
			s.AppendLine("level " + gm.chapterNumber + "-" + gm.levelNumber + " (" + gm.fakeLevel + ")  challenge " + GameCenter.challengeTimer);
			if (!gm.mainMenu && gm.chapterWords != null && gm.chapterWords.levels != null && gm.wordCompleted != null) {
				// levelNumber is 1-based; found words are those whose wordCompleted slot is set.
				string[] words = gm.chapterWords.levels[gm.levelNumber - 1].words;
				s.AppendLine("circle " + gm.mainWordText + "  found " + string.Join(" ", words.Where((w, i) => i < gm.wordCompleted.Length && gm.wordCompleted[i]))
					+ "  (" + gm.wordCompleted.Count(b => b) + "/" + words.Length + ")");
			}
			s.AppendLine("bonus bar " + GameCenter.LoadGame("hwc", "-"));
			// Open windows are active objects with an EscapeScipt, plus the four panels checked by
			// activeSelf.
			s.AppendLine("open " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<EscapeScipt>().Where(e => e.gameObject.activeInHierarchy).Select(e => e.name)
				.Concat(new[] { gm.completedPanel, gm.chapterCompletedPanel, gm.newUpdateButton, gm.dailyBonusPanel.gameObject }.Where(g => g && g.activeSelf).Select(g => g.name))));
		}
		MessageScript m = MessageScript._message;
		if (m && m.window && m.window.activeSelf)
			s.AppendLine("message " + string.Join(" | ", new[] { m.titleText, m.descriptionText, m.advTitleText, m.advDescriptionText }
				.Where(t => t && !string.IsNullOrEmpty(t.text)).Select(t => t.text)));
		if (Application.openedURLs.Count > 0) s.AppendLine("last URL " + Application.openedURLs.Last());
		// Every active Text with content is listed by object name.
		foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text)))
			s.AppendLine(t.name + ": " + t.text);
		string[] sounds = UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying).Select(a => a.clip.name).ToArray();
		if (sounds.Length > 0) s.AppendLine("playing " + string.Join(", ", sounds));
		return s.ToString();
	}

	/// <summary>Runs one command line; returns false on quit.</summary>
	public static bool Command(string line)
	{
		// At most three parts, so the third keeps its spaces, as in "type NAME some text"; a blank
		// line does nothing.
		string[] p = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (p.Length == 0) return true;
		try {
			switch (p[0]) {
				case "swipe": Console.WriteLine(Swipe(p[1]) ? "swiped " + p[1] : "no such letters: " + p[1]); break;
				case "tap": Tap(p[1], p.Length > 2 ? p[2] : null); Wait(0.5f); break;
				case "type": GameObject.Find(p[1]).GetComponent<InputField>().text = p.Length > 2 ? p[2] : ""; break;
				case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), p[1])); Engine.Frame(); Wait(0.5f); break;
				case "wait": Wait(float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture)); break;
				case "pause": Engine.SendApplicationPause(true); Engine.Frame(); break;
				case "resume": Engine.SendApplicationPause(false); Wait(0.5f); break;
				case "state": Console.Write(State()); break;
				case "quit": return false;
				default: Console.WriteLine("commands: swipe WORD | tap Method [arg] | type NAME TEXT | key Escape | wait S | pause | resume | state | quit"); break;
			}
		} catch (Exception e) {
			Engine.Report(e is TargetInvocationException ? e.InnerException : e); // as Unity logs an exception in a handler and goes on
		}
		// Returns false once the game asks to quit, which ends the read loop in Program.
		return !Application.quitRequested;
	}
}

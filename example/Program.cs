/*
 * Builds the game scene for the chosen platform and quality, then plays it from commands read one
 * per line on standard input, printing what the player would see. Run advances the engine one
 * frame at a time and lets ScreenPrinter report screen and label changes after each frame. Command
 * turns each input line into key states, simulated NGUI messages or engine calls. Simulated
 * fingers are kept in Touches by name, and every change is copied into UICamera.activeTouches
 * through SyncTouches. EngineHost.Log has to point at the printer before Scene.Build runs, and the
 * printer has to watch the scene before the first frame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// The start: builds the scene, then plays the engine's part frame by frame, fed by input lines
/// on standard input, and prints what the screen shows.
/// </summary>
public static class Program
{
	static Scene Game;
	static ScreenPrinter Printer;
	/// <summary>
	/// Simulated fingers, keyed by the name given in the command; pinch adds a second finger under
	/// the name plus "+". Each entry keeps the object it started on and whether a drag began.
	/// </summary>
	static readonly Dictionary<string, UICamera.MouseOrTouch> Touches = new Dictionary<string, UICamera.MouseOrTouch>();
	/// <summary>
	/// Names clicked since the last frame; Run drops their fingers once that frame has passed.
	/// </summary>
	static readonly List<string> Taps = new List<string>();

	public static int Main(string[] Args)
	{
		RuntimePlatform Platform = RuntimePlatform.Android;
		bool Low = false;
		for (int i = 0; i < Args.Length; i++)
		{
			// The platform name is matched case-insensitively. A name that is not a
			// RuntimePlatform member makes Enum.Parse throw before anything is built.
			if (Args[i] == "--platform" && i + 1 < Args.Length)
				Platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), Args[++i], true);
			else if (Args[i] == "--low")
				Low = true;
		}

		Printer = new ScreenPrinter();
		// Hooked up before Build so that messages logged while the scene wakes also carry the
		// clock stamp.
		EngineHost.Log = Printer.Log;
		Game = Scene.Build(Platform, Low);
		Printer.Watch(Game);
		Printer.Log("platform " + Application.platform + ", one frame " + EngineHost.FrameTime + " s; type 'help' for the commands");
		// One frame runs before any input is read, so the first screen state prints at once.
		Run(1);

		string Line;
		while (!EngineHost.QuitRequested && (Line = Console.ReadLine()) != null)
		{
			Line = Line.Trim();
			if (Line.Length == 0 || Line.StartsWith("#"))
				continue;
			// Echoing only when input is piped keeps a transcript of the commands next to their
			// effects; a live console already shows what was typed.
			if (Console.IsInputRedirected)
				Printer.Log("> " + Line);
			// With null separators, Split breaks on any whitespace. The trimmed line is not empty,
			// so W always has at least one word.
			if (!Command(Line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)))
				break;
		}
		EngineHost.Quit();
		return 0;
	}

	static void Run(int Frames)
	{
		// Stops early if the engine asked to quit partway through, so "seconds" never runs past a
		// quit.
		for (int i = 0; i < Frames && !EngineHost.QuitRequested; i++)
		{
			EngineHost.Frame();
			Printer.Frame();
			// A tap lasts one frame.
			foreach (string Name in Taps) Touches.Remove(Name);
			Taps.Clear();
			// Held presses stay in UICamera.activeTouches; only the tapped fingers drop out here.
			SyncTouches();
		}
	}

	static void SyncTouches()
	{
		// Rebuilt whole each time, so the list is always an exact copy of Touches.
		UICamera.activeTouches.Clear();
		UICamera.activeTouches.AddRange(Touches.Values);
	}

	static bool Command(string[] W)
	{
		string Verb = W[0].ToLowerInvariant();
		string Arg = W.Length > 1 ? W[1] : "";
		try
		{
			switch (Verb)
			{
				case "frames": Run(int.Parse(Arg)); break;
				// Seconds are turned into frames, rounding up. With a frame time of 0.02 s,
				// "seconds 0.05" gives 2.5 and so 3 frames.
				case "seconds": Run(Mathf.CeilToInt(Num(Arg) / EngineHost.FrameTime)); break;
				case "hold": Input.SetKey(Key(Arg), true); break;
				case "release":
					// A name that has an active finger is released as a touch. Any other name is
					// parsed as a KeyCode.
					if (Touches.ContainsKey(Arg)) Release(Arg);
					else Input.SetKey(Key(Arg), false);
					break;
				case "click":
					// The finger is registered only for the coming frame, and OnClick is sent
					// without any OnPress.
					if (Target(Arg) is GameObject C) { Touch(Arg, C, false); Taps.Add(Arg); C.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver); }
					break;
				case "press":
					if (Target(Arg) is GameObject P) { Touch(Arg, P, false); P.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver); }
					break;
				case "drag":
					if (Target(Arg) is GameObject D)
					{
						// A drag on an object that is not already pressed is wrapped in its own
						// press and release. After "press NAME", the finger stays down until
						// "release NAME".
						bool Held = Touches.ContainsKey(Arg);
						if (!Held) D.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
						Touch(Arg, D, true);
						// Missing DX or DY raises IndexOutOfRangeException, which the catch below
						// logs.
						D.SendMessage("OnDrag", new Vector2(Num(W[2]), Num(W[3])), SendMessageOptions.DontRequireReceiver);
						if (!Held) Release(Arg);
					}
					break;
				case "scroll":
					if (Target(Arg) is GameObject O) O.SendMessage("OnScroll", Num(W[2]), SendMessageOptions.DontRequireReceiver);
					break;
				case "doubleclick":
					if (Target(Arg) is GameObject DC) DC.SendMessage("OnDoubleClick", SendMessageOptions.DontRequireReceiver);
					break;
				case "pinch":
					// Two fingers dragging on the object, the second one moved D pixels away from the first.
					if (Target(Arg) is GameObject Pi)
					{
						Touch(Arg, Pi, true);
						Touch(Arg + "+", Pi, true);
						Pi.SendMessage("OnDrag", Vector2.zero, SendMessageOptions.DontRequireReceiver);
						// Only the second finger moves, D pixels along x, between the zero drag
						// and the drag by D.
						Touches[Arg + "+"].pos.x += Num(W[2]);
						Pi.SendMessage("OnDrag", new Vector2(Num(W[2]), 0), SendMessageOptions.DontRequireReceiver);
						// The second finger lifts first, so each finger gets its OnDragEnd and
						// OnPress false.
						Release(Arg + "+");
						Release(Arg);
					}
					break;
				// Every word after "pad" makes up a single controller name; "pad none" leaves no
				// controllers.
				case "pad": Input.SetJoystickNames(Arg == "none" ? new string[0] : new[] { string.Join(" ", W, 1, W.Length - 1) }); break;
				case "notify":
					// A trailing "opened" is a flag, not part of the title. With no words after
					// "notify", the title is empty.
					bool Opened = W[W.Length - 1] == "opened";
					OneSignal.DeliverNotification(string.Join(" ", W, 1, W.Length - (Opened ? 2 : 1)), Opened);
					break;
				case "tilt": Input.acceleration = new Vector3(Num(W[1]), Num(W[2]), Num(W[3])); break;
				// Returning false ends the read loop in Main.
				case "quit": return false;
				case "help":
					Printer.Log("frames N | seconds S | hold KEY | release KEY | click NAME | press NAME | release NAME | drag NAME DX DY | scroll NAME D | doubleclick NAME | pinch NAME D | tilt X Y Z | pad NAME | pad none | notify TITLE [opened] | quit | # comment");
					break;
				default: Printer.Log("unknown command: " + string.Join(" ", W)); break;
			}
		}
		catch (Exception E) when (E is FormatException || E is IndexOutOfRangeException || E is ArgumentException)
		{
			Printer.Log("bad command: " + string.Join(" ", W) + " (" + E.Message + ")");
		}
		return true;
	}

	/// <summary>
	/// Invariant culture, so a decimal point is always '.'.
	/// </summary>
	static float Num(string S) { return float.Parse(S, CultureInfo.InvariantCulture); }

	static KeyCode Key(string Name) { return (KeyCode)Enum.Parse(typeof(KeyCode), Name, true); }

	// NGUI only reaches what is on screen.
	static GameObject Target(string Name)
	{
		// Returns null, after logging why, for a name that is unknown or inactive in the
		// hierarchy; each command then does nothing.
		GameObject O = Game.Button(Name);
		if (O == null) Printer.Log("no UI object named " + Name);
		else if (!O.activeInHierarchy) { Printer.Log(Name + " is not on screen"); O = null; }
		return O;
	}

	static void Touch(string Name, GameObject O, bool Dragging)
	{
		UICamera.MouseOrTouch T;
		// A new finger sits 100 px to the right for each finger already down. Count is read before
		// the add, so with one finger held the new one starts at x = 100.
		if (!Touches.TryGetValue(Name, out T))
			Touches[Name] = T = new UICamera.MouseOrTouch { current = O, pos = new Vector2(Touches.Count * 100, 0) };
		// Once set, dragStarted stays true for as long as the finger exists.
		T.dragStarted |= Dragging;
		SyncTouches();
	}

	static void Release(string Name)
	{
		// Callers check that Name is in Touches before calling.
		GameObject O = Touches[Name].current;
		// OnDragEnd comes before OnPress false, and only for fingers that dragged.
		if (Touches[Name].dragStarted) O.SendMessage("OnDragEnd", SendMessageOptions.DontRequireReceiver);
		O.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		Touches.Remove(Name);
		SyncTouches();
	}
}

/// <summary>
/// Prints what the player would see: the screens shown, each label whose text changes while it is
/// shown (NGUI markup stripped), and the engine's log, each line stamped with the game clock.
/// </summary>
public class ScreenPrinter
{
	// Labels that change every frame while driving are printed at most once a second.
	static readonly HashSet<string> Busy = new HashSet<string> { "MissionTimeLeft", "MissionDistance", "TipChange" };
	/// <summary>
	/// Matches NGUI colour codes [RRGGBB] and [-], and the open and close tags b, c, i, u, s, sup
	/// and sub.
	/// </summary>
	static readonly Regex Markup = new Regex(@"\[(?:[0-9A-Fa-f]{6}|-|/?[bcius]|/?sup|/?sub)\]");

	Scene S;
	/// <summary>
	/// Game time, the sum of FrameTime over the frames printed so far. Log stamps it with two
	/// decimals padded to seven places, so 3.5 prints as "   3.50".
	/// </summary>
	float Clock;
	string LastScreens = "";
	/// <summary>
	/// Last text recorded for each label, so unchanged text is not printed again.
	/// </summary>
	readonly Dictionary<UILabel, string> Seen = new Dictionary<UILabel, string>();
	/// <summary>
	/// Clock value when each label's text was last recorded; used to throttle the Busy labels.
	/// </summary>
	readonly Dictionary<UILabel, float> SeenAt = new Dictionary<UILabel, float>();

	public void Watch(Scene Scene) { S = Scene; }

	public void Log(string Line)
	{
		Console.WriteLine(Clock.ToString("F2", CultureInfo.InvariantCulture).PadLeft(7) + "  " + Line);
	}

	public void Frame()
	{
		Clock += EngineHost.FrameTime;
		List<string> Shown = new List<string>();
		// Index i is cast to ScreenType, so Screens must hold one container per ScreenType in enum
		// order, as Scene.MakeUI adds them.
		for (int i = 0; i < S.Screens.Screens.Count; i++)
			if (S.Screens.Screens[i].activeSelf) Shown.Add(((ScreenManager.ScreenType)i).ToString());
		string Now = string.Join(" + ", Shown);
		// LastScreens starts empty, so the first frame that shows any screen prints it.
		if (Now != LastScreens) Log("[screen] " + (LastScreens = Now));

		foreach (UILabel L in S.Labels)
		{
			// Hidden labels keep their entry in Seen, so a label shown again with the same text is
			// not printed again.
			if (L == null || !L.gameObject.activeInHierarchy) continue;
			string Text = Markup.Replace(L.text ?? "", "").Replace("\n", " / ");
			string Old;
			float At;
			if (Seen.TryGetValue(L, out Old) && Old == Text) continue;
			// A Busy label that changes within 1 s of its last print is skipped without updating
			// Seen, so it is compared again on the next frame.
			if (Busy.Contains(L.name) && SeenAt.TryGetValue(L, out At) && Clock - At < 1f) continue;
			Seen[L] = Text;
			SeenAt[L] = Clock;
			// Empty text is recorded but not printed, so a label that clears and then gets its old
			// text back prints again.
			if (Text.Length > 0) Log("[label " + L.name + "] " + Text);
		}
	}
}

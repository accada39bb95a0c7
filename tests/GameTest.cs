using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts a clean game: saved data in a temporary folder, a fresh scene built as the start builds it.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected Scene Game;
	protected readonly List<string> Log = new List<string>();
	readonly string PrefsFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_DIR", PrefsFolder);
		Start();
	}

	protected void Start(RuntimePlatform Platform = RuntimePlatform.Android, bool LowQuality = false)
	{
		EngineHost.Reset();
		CashManager.cacheDirty = true;
		EngineHost.Log = Log.Add;
		Game = Scene.Build(Platform, LowQuality);
		EngineHost.Frame();
	}

	/// <summary>Closes the game as a player would and starts it again on the same saved data.</summary>
	protected void Restart(RuntimePlatform Platform = RuntimePlatform.Android)
	{
		EngineHost.Quit();
		Start(Platform);
	}

	protected static void Frames(int Count) { EngineHost.Frames(Count); }
	protected static void Seconds(float Time) { EngineHost.Seconds(Time); }

	/// <summary>Taps a named button as NGUI would.</summary>
	protected void Click(string Name)
	{
		Game.Button(Name).SendMessage("OnClick");
		EngineHost.Frame();
	}

	/// <summary>From the menu into the game, past the loading screen and the first control selection.</summary>
	protected void EnterGame()
	{
		Game.Game.EnterGame();
		Seconds(2f);
		if (Game.Screens.Screens[(int)ScreenManager.ScreenType.ControlSelect].activeSelf)
			Click("ControlButtons");
	}

	/// <summary>The engine logs an exception in game code and goes on, as Unity does: a test fails on one.</summary>
	public void Dispose()
	{
		string Crash = Log.Find(Line => System.Text.RegularExpressions.Regex.IsMatch(Line, @"^\w+Exception: "));
		EngineHost.Reset();
		try { Directory.Delete(PrefsFolder, true); } catch (IOException) { }
		Assert.Null(Crash);
	}
}

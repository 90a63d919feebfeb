using System;
using System.IO;
using System.Linq;
using System.Net;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh scene of the player's, with its own data folder, driven by the player's commands against the server stand-in.</summary>
public sealed class Play : IDisposable
{
	static Play()
	{
		try { GameServer.Start(80); }
		catch (HttpListenerException) { }	// a server stand-in already serves port 80
	}

	public readonly string dataPath;
	public readonly StringWriter output = new StringWriter();

	/// <summary>_dataPath: another Play's data folder, to start again as the same user.</summary>
	public Play(string _gunType = "AR15", string _gunRootCategory = "LowerReceiver", string _dataPath = null)
	{
		dataPath = _dataPath ?? Path.Combine(Path.GetTempPath(), "gunstruction-test-" + Guid.NewGuid().ToString("N"));
		Engine.Reset();
		Manufacturer.ResetManufacturers();	// a new session loads the makers afresh: kept from an earlier Play, the main menu would list each twice
		Application.persistentDataPath = dataPath;
		GamePlayer.BuildScene(_gunType, _gunRootCategory);
	}

	/// <summary>Runs player commands, one a line.</summary>
	public Play Run(string _commands)
	{
		foreach (string line in _commands.Split('\n'))
			GamePlayer.Execute(line.Trim(), output);
		return this;
	}

	/// <summary>Presses a control the last frame drew and lets the downloads it starts arrive.</summary>
	public Play Press(string _text, int _frames = 60)
	{
		Assert.True(GUI.Drawn.Any(c => c.Kind == "Button" && c.Text == _text), "no button '" + _text + "' among: " + string.Join(", ", GUI.Drawn.Select(c => c.Kind + " " + c.Text)));
		return Run("press " + _text + "\nframes " + _frames);
	}

	/// <summary>Runs player commands and returns what the game logged meanwhile.</summary>
	public string Log(string _commands)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try { Run(_commands); }
		finally { Console.SetOut(console); }
		return log.ToString();
	}

	public bool Shows(string _text)
	{
		return GUI.Drawn.Any(c => c.Text == _text);
	}

	public void Dispose()
	{
		Engine.Reset();
		try { Directory.Delete(dataPath, true); } catch (IOException) { }
	}
}

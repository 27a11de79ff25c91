// The start: Unity's part and no more. Sets the data path, builds the first scene and runs its frames; the
// game's log goes to the console.
using System;
using System.IO;
using Example;
using UnityEngine;

if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MELNELIN_DATA_PATH")))
	Environment.SetEnvironmentVariable("MELNELIN_DATA_PATH", Path.Combine(Path.GetTempPath(), "Melnelin"));
Console.WriteLine("Data path: " + Application.persistentDataPath);

GameScene.Start();
EngineLoop.Run(600, 1f / 30f);

Console.WriteLine($"Ran 600 frames: {Melnelin.Game.State.Playtime:0.0} s played, game clock {Melnelin.Game.Time.GetTimeFormatted()} on day {Melnelin.Game.Time.Day}.");

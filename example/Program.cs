// Starts the plug-in as its host does and runs a simulated minute and a half, then prints what a
// player would read: the log and the class panel (the class-list key held down), as drawn by the
// native overlay or, without it, by OnGUI.
using System;
using System.IO;
using UnityEngine;

var host = Host.Load(Path.Combine(Path.GetTempPath(), "RollOfTheScout-example"), "Host", "Bea", "Cai", "Dan");
string cfg = host.Plugin.Config.ConfigFilePath;
Console.WriteLine($"---- {cfg} ----");
foreach (string line in File.ReadAllLines(cfg)) if (line.StartsWith("[")) Console.Write(line + " ");
Console.WriteLine();
host.EnterLevel().Frames(900);
EngineLoop.HoldKey(KeyCode.Tab);
host.Frames(2);
Console.WriteLine("---- on screen ----");
foreach (var text in Resources.FindObjectsOfTypeAll<TMPro.TextMeshProUGUI>()) Console.WriteLine(text.text);
foreach (string text in GUI.DrawnText) Console.WriteLine(text);

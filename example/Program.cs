// Plays the host's part: BepInEx loads the plugin, the game loads its save, and frames run until no
// coroutine is left. The plugin reads its flags (--it-test, --it-save-icons, --it-showcase) from
// the command line.
using System;
using BepInEx;
using BepInEx.Bootstrap;
using IngredientTracker;
using UnityEngine;

Paths.GameRootPath = AppContext.BaseDirectory;
Chainloader.LoadPlugin<Plugin>();
GameSave.Load();
Engine.RunUntilIdle();

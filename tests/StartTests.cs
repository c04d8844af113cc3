/*
 * Checks startup against the shared host: the written config holds the defaults and the clamped
 * Badge Size, Harmony has patched the menu and item display methods, and a Showcase object writes
 * PNG art of the expected sizes.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using IngredientTracker;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void StartWritesTheSettingsAndPatchesTheGame()
        {
            // Reading Host.Player runs Host's static constructor, so the plugin has started before
            // the config is read.
            Assert.NotNull(Host.Player);
            string cfg = File.ReadAllText(Path.Combine(Paths.ConfigPath, Plugin.GUID + ".cfg"));
            Assert.Contains("Mark In Shops = true", cfg);
            Assert.Contains("Badge Corner = TopLeft", cfg);
            // 0.9 was set in the file before the start, and is clamped.
            Assert.Contains("Badge Size = 0.7", cfg);
            Assert.Equal(0.7f, Plugin.BadgeSize.Value);

            Patches refresh = Harmony.GetPatchInfo(AccessTools.Method(typeof(CraftingMenu), "RefreshAutoRecipe"));
            // Exactly one prefix, one transpiler and one finalizer, so the plugin's patches are on
            // this method once.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { refresh.Prefixes.Count, refresh.Transpilers.Count, refresh.Finalizers.Count });
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(ItemDisplay), "SetReferencedItem")).Postfixes);
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(ItemDisplay), "Clear")).Postfixes);
        }

        [Fact]
        public void ShowcaseWritesTheArtAsPngs()
        {
            Assert.NotNull(Host.Player);
            new GameObject("showcase").AddComponent<Showcase>();
            // One frame lets the new component run before its files are read.
            Engine.RunFrame();

            string dir = Path.Combine(Paths.BepInExRootPath, "IngredientTrackerShowcase");
            foreach (var (name, size) in new[] { ("box_empty", 32), ("box_ticked", 32), ("badge_frame", 8) })
            {
                byte[] png = File.ReadAllBytes(Path.Combine(dir, name + ".png"));
                Assert.Equal("\u0089PNG", new string(Array.ConvertAll(png[..4], b => (char)b)));
                // Bytes 16 to 24 hold the IHDR width and height as big-endian 32-bit integers, so
                // 32 means a 32 by 32 image.
                Assert.Equal(new byte[] { 0, 0, 0, (byte)size, 0, 0, 0, (byte)size }, png[16..24]);
            }
        }
    }
}

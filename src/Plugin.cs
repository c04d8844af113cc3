/*
 * Entry point for BepInEx: Awake publishes the logger and three config entries as static fields
 * for the other classes. It hooks every setting change to refresh all badges, applies the Harmony
 * patches of the two patch classes, and hands the plugin's game object to the test and showcase
 * helpers.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace IngredientTracker
{
    [BepInPlugin(GUID, NAME, VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "altalix.ingredienttracker";
        public const string NAME = "IngredientTracker";
        public const string VERSION = "1.0.0";

        internal static ManualLogSource Log;

        internal static ConfigEntry<bool> MarkInShops;
        internal static ConfigEntry<Corner> BadgeCorner;
        internal static ConfigEntry<float> BadgeSize;

        private void Awake()
        {
            // Set first, so the patches, which log through Plugin.Log, have it when they run.
            Log = Logger;

            MarkInShops = Config.Bind("Ingredients", "Mark In Shops", true,
                "Also mark the ingredients of tracked recipes in a merchant's wares.");
            BadgeCorner = Config.Bind("Ingredients", "Badge Corner", Corner.TopLeft,
                "Corner of the ingredient's icon where the recipe's icon is shown (top right is where stack counts are).");
            // BepInEx keeps the size between 0.2 and 0.7 of the icon's width.
            BadgeSize = Config.Bind("Ingredients", "Badge Size", 0.33f,
                new ConfigDescription("Size of the recipe's icon, relative to the ingredient's icon.",
                    new AcceptableValueRange<float>(0.2f, 0.7f)));

            // Each change redraws every badge at once instead of waiting for the slots to refresh
            // themselves.
            BadgeCorner.SettingChanged += (_, _) => IngredientBadges.RefreshAll();
            BadgeSize.SettingChanged += (_, _) => IngredientBadges.RefreshAll();
            MarkInShops.SettingChanged += (_, _) => IngredientBadges.RefreshAll();

            var harmony = new Harmony(GUID);
            harmony.PatchAll(typeof(CraftingPatches));
            harmony.PatchAll(typeof(IngredientBadges));

            TestHarness.StartIfRequested(gameObject);
            Showcase.StartIfRequested(gameObject);
        }
    }
}

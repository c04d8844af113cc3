/*
 * Boots the plugin once into a temporary game folder from a static constructor that the first use
 * of Host triggers, then gives tests helpers over that shared state: name lookups, reads of the
 * crafting menu's private lists, simulated clicks on a recipe's tick, and resetting which recipes
 * are tracked.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using IngredientTracker;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The tests share one plugin and one save, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the plugin once per test process, as the example does: Harmony does not merge a second
    /// PatchAll of the same classes. Before the start, the .cfg sets Badge Size out of range.
    /// </summary>
    internal static class Host
    {
        internal static readonly Character Player;
        internal static readonly CraftingMenu Menu;

        /// <summary>
        /// The menu's private lists are read through field references, and Tick relies on the two
        /// lists holding a recipe and its display at the same index.
        /// </summary>
        private static readonly AccessTools.FieldRef<CraftingMenu, List<KeyValuePair<int, Recipe>>> s_recipes =
            AccessTools.FieldRefAccess<CraftingMenu, List<KeyValuePair<int, Recipe>>>("m_complexeRecipes");
        private static readonly AccessTools.FieldRef<CraftingMenu, List<RecipeDisplay>> s_displays =
            AccessTools.FieldRefAccess<CraftingMenu, List<RecipeDisplay>>("m_recipeDisplays");

        static Host()
        {
            // Set before anything else reads Paths, giving each test process its own fresh folder.
            Paths.GameRootPath = Directory.CreateTempSubdirectory("ingredienttracker-tests").FullName;
            Directory.CreateDirectory(TrackedFolder);
            // Written before LoadPlugin so the plugin's settings read 0.9 when it starts.
            File.WriteAllText(Path.Combine(Paths.ConfigPath, Plugin.GUID + ".cfg"), "[Ingredients]\nBadge Size = 0.9\n");

            Chainloader.LoadPlugin<Plugin>();
            GameSave.Load();
            // Lets queued startup work finish, so the character and its UI exist before they are
            // looked up.
            Engine.RunUntilIdle();
            Player = CharacterManager.Instance.GetFirstLocalCharacter();
            // Passing true includes inactive children, so the menu is found even while it is
            // closed.
            Menu = Player.CharacterUI.GetComponentInChildren<CraftingMenu>(true);
        }

        internal static string TrackedFolder => Path.Combine(Paths.ConfigPath, "IngredientTracker");
        /// <summary>
        /// One file per save, named by the player's UID.
        /// </summary>
        internal static string TrackedFile => Path.Combine(TrackedFolder, GameSave.PlayerUID + ".txt");

        /// <summary>
        /// First throws if no survival recipe has that name.
        /// </summary>
        internal static Recipe Recipe(string name) =>
            RecipeManager.Instance.GetRecipes(global::Recipe.CraftingType.Survival, Player).First(r => r.Name == name);

        internal static Item Prefab(string name) => Resources.FindObjectsOfTypeAll<Item>().First(i => i.Name == name);

        internal static Item Make(string name) => ItemManager.Instance.GenerateItemNetwork(Prefab(name).ItemID);

        internal static List<string> Order() => s_recipes(Menu).Select(r => r.Value.Name).ToList();

        /// <summary>
        /// For an unknown name FindIndex gives -1, which makes the display list's indexer throw.
        /// </summary>
        internal static RecipeTick Tick(string recipe) =>
            s_displays(Menu)[s_recipes(Menu).FindIndex(r => r.Value.Name == recipe)].GetComponentInChildren<RecipeTick>(true);

        internal static void Click(RecipeTick tick, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            // Pointer down, then click, in the order a real press delivers them, with both sharing
            // one event object.
            var click = new PointerEventData(EventSystem.current) { button = button };
            ExecuteEvents.Execute(tick.gameObject, click, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(tick.gameObject, click, ExecuteEvents.pointerClickHandler);
        }

        // Leaves exactly these recipes tracked.
        internal static void TrackOnly(params string[] names)
        {
            foreach (Recipe recipe in RecipeManager.Instance.GetRecipes(global::Recipe.CraftingType.Survival, Player))
                TrackedRecipes.SetTracked(Player, recipe, names.Contains(recipe.Name));
            // Badges already shown are redrawn for the new set; an empty names list untracks every
            // recipe.
            IngredientBadges.RefreshAll();
        }
    }
}

/*
 * Tests the tick box that each crafting menu recipe gets: a left click tracks or untracks the
 * recipe, and tracked recipes are listed first within the craftable and the missing blocks. The
 * tracked set is written to Host.TrackedFile as one recipe UID per line and read back from it.
 * Blocks formats both blocks as names joined by comma, the craftable ones before " | " and the
 * rest after it, as in "Bandages, Torch | Camp Stew, Fishing Harpoon". Each test opens the craft
 * menu and hides it again at its end.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using IngredientTracker;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class CraftingTests
    {
        private static readonly CharacterUI.MenuScreens Craft = CharacterUI.MenuScreens.CraftMenu;

        private static string Names(List<Recipe> recipes) => string.Join(", ", recipes.Select(r => r.Name));

        private static string Blocks()
        {
            TestHarness.Blocks(Host.Menu, out var craftable, out var missing);
            return Names(craftable) + " | " + Names(missing);
        }

        [Fact]
        public void ClickTracksSortsSelectsAndSaves()
        {
            Host.TrackOnly();
            // Bandages and Torch can be crafted; Camp Stew and Fishing Harpoon miss ingredients.
            Host.Player.Inventory.GenerateItem(Host.Prefab("Linen Cloth"), 3, false);
            Host.Player.Inventory.GenerateItem(Host.Prefab("Wood"), 1, false);
            Host.Player.CharacterUI.ShowMenu(Craft);
            Assert.Equal("Bandages, Torch | Camp Stew, Fishing Harpoon", Blocks());

            // Torch is selected at its index in the current order; after tracking reorders the
            // list, m_lastRecipeIndex, read through Harmony's field reference, must still point at
            // Torch.
            Host.Menu.OnRecipeSelected(Host.Order().IndexOf("Torch"), false);
            Host.Click(Host.Tick("Torch"));
            Host.Click(Host.Tick("Fishing Harpoon"));
            // Tracked recipes now lead their block: Torch ahead of Bandages, Fishing Harpoon ahead
            // of Camp Stew.
            Assert.Equal("Torch, Bandages | Fishing Harpoon, Camp Stew", Blocks());
            Assert.Equal("Torch", Host.Order()[AccessTools.FieldRefAccess<CraftingMenu, int>("m_lastRecipeIndex")(Host.Menu)]);
            // recipe.203 is Torch's line, since once Torch is untracked only recipe.202 is left.
            Assert.Equal(new[] { "recipe.203", "recipe.202" }, File.ReadAllLines(Host.TrackedFile));
            Assert.Same(Sprites.BoxTicked, Host.Tick("Torch").GetComponent<Image>().sprite);
            // After a layout pass the box is a square, not nothing.
            Engine.RunFrame();
            Rect box = ((RectTransform)Host.Tick("Torch").transform).rect;
            Assert.True(box.width > 0f);
            Assert.Equal(box.width, box.height, 3);

            Host.Click(Host.Tick("Torch"));
            Assert.Equal("Bandages, Torch | Fishing Harpoon, Camp Stew", Blocks());
            Assert.Equal(new[] { "recipe.202" }, File.ReadAllLines(Host.TrackedFile));
            Host.Player.CharacterUI.HideMenu(Craft, true);
        }

        [Fact]
        public void TrackedRecipesAreReadBackInANewProcess()
        {
            // A blank line, surrounding spaces and a repeated UID; clearing the static
            // dictionaries s_tracked and s_byIngredient through reflection forces the file to be
            // read again.
            File.WriteAllLines(Host.TrackedFile, new[] { "recipe.203", "", "  recipe.200  ", "recipe.203" });
            // What a new process starts with: nothing read yet.
            foreach (string field in new[] { "s_tracked", "s_byIngredient" })
                ((System.Collections.IDictionary)AccessTools.Field(typeof(TrackedRecipes), field).GetValue(null)).Clear();

            Host.Player.CharacterUI.ShowMenu(Craft);
            // Bandages is tracked, so recipe.200 was read despite its padding, and both tracked
            // recipes come before the untracked ones.
            Assert.Equal(new[] { "Bandages", "Torch", "Camp Stew", "Fishing Harpoon" }, Host.Order());
            Assert.True(Host.Tick("Torch").Tracked && Host.Tick("Bandages").Tracked && !Host.Tick("Camp Stew").Tracked);
            // The repeated line was read once, so one click untracks it.
            Host.Click(Host.Tick("Torch"));
            // The file is rewritten with the remaining UID only, with no padding and no repeat.
            Assert.False(TrackedRecipes.IsTracked(Host.Player, Host.Recipe("Torch")));
            Assert.Equal(new[] { "recipe.200" }, File.ReadAllLines(Host.TrackedFile));
            Host.Player.CharacterUI.HideMenu(Craft, true);
        }

        [Fact]
        public void TrackedComeFirstThenByName()
        {
            Host.TrackOnly("Torch", "Camp Stew");
            Host.Player.CharacterUI.ShowMenu(Craft);
            // Tracked ones by name (Camp Stew before Torch), then untracked ones by name (Bandages
            // before Fishing Harpoon).
            Assert.Equal(new[] { "Camp Stew", "Torch", "Bandages", "Fishing Harpoon" }, Host.Order());
            Host.Player.CharacterUI.HideMenu(Craft, true);
        }

        [Fact]
        public void RightClickAndHoverChangeNothing()
        {
            Host.TrackOnly();
            // With no file present, any write made by the calls below would show up in the check
            // on File.Exists.
            File.Delete(Host.TrackedFile);
            Host.Player.CharacterUI.ShowMenu(Craft);
            RecipeTick tick = Host.Tick("Bandages");
            Image box = tick.GetComponent<Image>();

            // A right click leaves the recipe untracked.
            Host.Click(tick, PointerEventData.InputButton.Right);
            Assert.False(tick.Tracked);
            // Nor does setting a recipe to the state it has.
            TrackedRecipes.SetTracked(Host.Player, Host.Recipe("Bandages"), false);
            Assert.False(File.Exists(Host.TrackedFile));

            // Only the box's alpha is checked: 0.45 at rest, 1 while the pointer is over it and
            // 0.45 again after it leaves.
            Assert.Equal(0.45f, box.color.a);
            ExecuteEvents.Execute(tick.gameObject, new PointerEventData(null), ExecuteEvents.pointerEnterHandler);
            Assert.Equal(1f, box.color.a);
            ExecuteEvents.Execute(tick.gameObject, new PointerEventData(null), ExecuteEvents.pointerExitHandler);
            Assert.Equal(0.45f, box.color.a);
            Host.Player.CharacterUI.HideMenu(Craft, true);
        }
    }
}

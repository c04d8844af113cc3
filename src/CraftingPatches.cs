/*
 * Adds per-recipe tracking to the crafting menu's auto-recipe list by patching RefreshAutoRecipe
 * three ways. The prefix stores the menu's character in a static field. The transpiler swaps the
 * list's name sort for a comparison that reads that field to put tracked recipes first. The
 * finalizer clears the field and puts a checkbox on each recipe display. Toggle, reached from a
 * checkbox click, flips a recipe's state, reruns the refresh through a delegate and restores the
 * selection by recipe rather than by index.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine.UI;

namespace IngredientTracker
{
    /// <summary>
    /// Draws a checkbox for every recipe of the crafting menu and
    /// moves the tracked recipes first.
    /// </summary>
    [HarmonyPatch]
    internal static class CraftingPatches
    {
        /// <summary>
        /// These private menu fields are read by name; recipes and displays are paired by index, so
        /// entry i of one belongs to entry i of the other.
        /// </summary>
        private static readonly AccessTools.FieldRef<CraftingMenu, List<KeyValuePair<int, Recipe>>> s_recipes =
            AccessTools.FieldRefAccess<CraftingMenu, List<KeyValuePair<int, Recipe>>>("m_complexeRecipes");

        private static readonly AccessTools.FieldRef<CraftingMenu, List<RecipeDisplay>> s_displays =
            AccessTools.FieldRefAccess<CraftingMenu, List<RecipeDisplay>>("m_recipeDisplays");

        private static readonly AccessTools.FieldRef<CraftingMenu, int> s_selected =
            AccessTools.FieldRefAccess<CraftingMenu, int>("m_lastRecipeIndex");

        private static readonly AccessTools.FieldRef<CraftingMenu, int> s_lastCrafted =
            AccessTools.FieldRefAccess<CraftingMenu, int>("m_lastCraftedRecipeIndex");

        private static readonly AccessTools.FieldRef<RecipeDisplay, Image> s_preview =
            AccessTools.FieldRefAccess<RecipeDisplay, Image>("m_imgRecipeResultPreview");

        /// <summary>
        /// Calls the menu's private refresh directly, so the patches below apply to it as well.
        /// </summary>
        private static readonly Action<CraftingMenu> s_refreshAutoRecipe =
            AccessTools.MethodDelegate<Action<CraftingMenu>>(
                AccessTools.Method(typeof(CraftingMenu), "RefreshAutoRecipe"));

        // Character used to move the tracked recipes in front of the others.
        private static Character s_sorting;

        /// <summary>
        /// The comparison swapped in below is a static method with no access to the menu, so the
        /// character reaches it through s_sorting before the sort runs.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(CraftingMenu), "RefreshAutoRecipe")]
        private static void BeforeRefresh(CraftingMenu __instance)
        {
            s_sorting = __instance.LocalCharacter;
        }

        [HarmonyTranspiler]
        [HarmonyPatch(typeof(CraftingMenu), "RefreshAutoRecipe")]
        private static IEnumerable<CodeInstruction> SortTrackedFirst(IEnumerable<CodeInstruction> instructions)
        {
            // The sort passes Recipe.SortByName as a delegate, which IL loads with ldftn; pointing
            // that instruction at TrackedFirstThenName, which has the same signature, changes the
            // order without touching anything else.
            var byName = AccessTools.Method(typeof(Recipe), nameof(Recipe.SortByName),
                new[] { typeof(KeyValuePair<int, Recipe>), typeof(KeyValuePair<int, Recipe>) });
            var trackedFirst = AccessTools.Method(typeof(CraftingPatches), nameof(TrackedFirstThenName));
            int replaced = 0;

            foreach (var instruction in instructions)
            {
                if (instruction.opcode == OpCodes.Ldftn && Equals(instruction.operand, byName))
                {
                    instruction.operand = trackedFirst;
                    replaced++;
                }
                yield return instruction;
            }

            // Every match found is still replaced; the warning only reports that the method
            // differs from the single sort expected.
            if (replaced != 1)
            {
                Plugin.Log.LogWarning($"CraftingMenu.RefreshAutoRecipe: {replaced} recipe sorts found instead of 1, " +
                    "tracked recipes are not moved to the top");
            }
        }

        /// <summary>
        /// Puts tracked recipes before untracked ones and keeps name order within each group: a
        /// tracked a against an untracked b returns -1, so a comes first.
        /// </summary>
        private static int TrackedFirstThenName(KeyValuePair<int, Recipe> a, KeyValuePair<int, Recipe> b)
        {
            bool aTracked = TrackedRecipes.IsTracked(s_sorting, a.Value);
            bool bTracked = TrackedRecipes.IsTracked(s_sorting, b.Value);
            if (aTracked != bTracked)
            {
                return aTracked ? -1 : 1;
            }
            return Recipe.SortByName(a, b);
        }

        /// <summary>
        /// As a finalizer this runs whether or not the refresh threw, so s_sorting does not keep a
        /// character past the refresh.
        /// </summary>
        [HarmonyFinalizer]
        [HarmonyPatch(typeof(CraftingMenu), "RefreshAutoRecipe")]
        private static void AfterRefresh(CraftingMenu __instance)
        {
            s_sorting = null;
            try
            {
                var recipes = s_recipes(__instance);
                var displays = s_displays(__instance);
                var character = __instance.LocalCharacter;
                // Stops at the shorter list, so a display without a recipe, or a recipe without a
                // display, is skipped.
                for (int i = 0; i < recipes.Count && i < displays.Count; i++)
                {
                    // Attach reuses a display's existing tick, so repeated refreshes update one
                    // checkbox instead of stacking new ones.
                    var tick = RecipeTick.Attach(displays[i], s_preview(displays[i]), __instance);
                    tick.Show(recipes[i].Value, TrackedRecipes.IsTracked(character, recipes[i].Value));
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("recipe ticks: " + e);
            }
        }

        internal static void Toggle(CraftingMenu menu, Recipe recipe)
        {
            var character = menu.LocalCharacter;
            if (character == null || recipe == null)
            {
                return;
            }

            TrackedRecipes.SetTracked(character, recipe, !TrackedRecipes.IsTracked(character, recipe));

            var recipes = s_recipes(menu);
            var displays = s_displays(menu);

            // The refresh reorders the recipes, so the selection is remembered as a recipe, not an
            // index; an out-of-range index means nothing is selected.
            int selected = s_selected(menu);
            Recipe selectedRecipe = selected >= 0 && selected < recipes.Count ? recipes[selected].Value : null;

            // The refresh below reorders the displays. Dropping the highlight first
            // keeps it from travelling with the display it was on.
            if (selectedRecipe != null)
            {
                displays[selected].SetHighlight(false);
            }

            // ResetRealSiblingIndex only puts a display back where it was if it still knows where
            // that was; a crafted item does not.
            int lastCrafted = s_lastCrafted(menu);
            if (lastCrafted >= 0 && lastCrafted < displays.Count && displays[lastCrafted].RealSiblingIndex != -1)
            {
                displays[lastCrafted].ResetRealSiblingIndex();
            }
            s_lastCrafted(menu) = -1;

            s_refreshAutoRecipe(menu);

            if (selectedRecipe != null)
            {
                // Finds where the remembered recipe landed: tracking the selected recipe at index
                // 5 moves it to the top, index 0 if no other recipe is tracked, and the selection
                // follows it there.
                int moved = recipes.FindIndex(r => r.Value == selectedRecipe);
                s_selected(menu) = moved;
                menu.OnRecipeSelected(moved, true);
            }

            // Tracking changed which recipes count, so item badges everywhere are recomputed.
            IngredientBadges.RefreshAll();
        }
    }
}

/*
 * Keeps each character's tracked recipe UIDs in memory and in a text file under the config folder,
 * and answers which tracked recipes an item is an ingredient of. For loads a character's list on
 * first request and reuses it afterwards. SetTracked changes that list, discards the character's
 * ingredient cache and rewrites the file. UsingIngredient looks the UIDs up in RecipeManager's
 * private dictionary and caches the answer per item ID until the next change.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;

namespace IngredientTracker
{
    // The recipes the player chose to track, one file per character, kept in BepInEx/config.
    internal static class TrackedRecipes
    {
        // RecipeManager keeps its recipes in a private field.
        private static readonly AccessTools.FieldRef<RecipeManager, Dictionary<string, Recipe>> s_recipes =
            AccessTools.FieldRefAccess<RecipeManager, Dictionary<string, Recipe>>("m_recipes");

        /// <summary>
        /// Tracked recipe UIDs keyed by character UID, filled once per character by For.
        /// </summary>
        private static readonly Dictionary<string, List<string>> s_tracked = new Dictionary<string, List<string>>();

        // What each ingredient is used by, per character.
        private static readonly Dictionary<string, Dictionary<int, List<Recipe>>> s_byIngredient =
            new Dictionary<string, Dictionary<int, List<Recipe>>>();

        /// <summary>
        /// Shared empty result for characters that track nothing, so no list is allocated per call.
        /// </summary>
        private static readonly List<Recipe> s_none = new List<Recipe>();

        private static string Folder
        {
            get { return Path.Combine(Paths.ConfigPath, "IngredientTracker"); }
        }

        /// <summary>
        /// A missing or unreadable file still caches an empty list, so a read error is not retried
        /// for that character.
        /// </summary>
        private static List<string> For(Character character)
        {
            string uid = character.UID.Value;
            List<string> list;
            if (!s_tracked.TryGetValue(uid, out list))
            {
                list = new List<string>();
                string file = Path.Combine(Folder, uid + ".txt");
                try
                {
                    if (File.Exists(file))
                    {
                        foreach (string line in File.ReadAllLines(file))
                        {
                            // Lines are trimmed, blank ones are skipped and duplicates are
                            // dropped, so " abc" and "abc" make one entry.
                            if (line.Trim().Length > 0 && !list.Contains(line.Trim())) list.Add(line.Trim());
                        }
                    }
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning("could not read " + file + ": " + e.Message);
                }
                s_tracked[uid] = list;
            }
            return list;
        }

        public static bool IsTracked(Character character, Recipe recipe)
        {
            return character != null && recipe != null && For(character).Contains(recipe.UID.Value);
        }

        public static void SetTracked(Character character, Recipe recipe, bool tracked)
        {
            List<string> list = For(character);
            string uid = recipe.UID.Value;
            // Returns early when the state already matches, which also skips rewriting the file.
            if (list.Contains(uid) == tracked) return;

            if (tracked) list.Add(uid);
            else list.Remove(uid);

            // The ingredient answers depend on this list, so UsingIngredient rebuilds them for
            // this character on demand.
            s_byIngredient.Remove(character.UID.Value);
            try
            {
                Directory.CreateDirectory(Folder);
                // Rewrites the whole list one UID per line, the format For reads back; if saving
                // fails the in-memory change is still kept.
                File.WriteAllLines(Path.Combine(Folder, character.UID.Value + ".txt"), list.ToArray());
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("could not save the tracked recipes: " + e.Message);
            }
        }

        // The tracked recipes this exact item is an ingredient of.
        public static List<Recipe> UsingIngredient(Character character, Item item)
        {
            List<string> tracked = For(character);
            if (tracked.Count == 0) return s_none;

            string uid = character.UID.Value;
            Dictionary<int, List<Recipe>> cached;
            if (!s_byIngredient.TryGetValue(uid, out cached)) s_byIngredient[uid] = cached = new Dictionary<int, List<Recipe>>();

            List<Recipe> used;
            // The answer is keyed by ItemID, so all items sharing an ID get the same list.
            if (cached.TryGetValue(item.ItemID, out used)) return used;

            used = new List<Recipe>();
            // With no RecipeManager nothing matches, and that empty answer is still cached for the
            // item ID.
            Dictionary<string, Recipe> recipes = RecipeManager.Instance != null ? s_recipes(RecipeManager.Instance) : null;
            foreach (string id in tracked)
            {
                Recipe recipe;
                // UIDs with no matching recipe are skipped.
                if (recipes != null && recipes.TryGetValue(id, out recipe) && Uses(recipe, item)) used.Add(recipe);
            }
            // Water keeps what is left of it, so what it is used by changes while the player is pouring it.
            if (!(item is WaterContainer)) cached[item.ItemID] = used;
            return used;
        }

        /// <summary>
        /// A recipe uses the item if any non-null ingredient matches it; a recipe with no
        /// ingredients uses nothing.
        /// </summary>
        private static bool Uses(Recipe recipe, Item item)
        {
            if (recipe.Ingredients == null) return false;
            foreach (RecipeIngredient ingredient in recipe.Ingredients)
            {
                if (ingredient != null && ingredient.Match(item)) return true;
            }
            return false;
        }
    }
}

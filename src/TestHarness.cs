/*
 * A test harness that is added only when the process has the --it-test argument: it waits for a
 * save to load, then drives the crafting menu, loot screens and inventory through a scripted
 * sequence and reports results through the plugin log. Run waits for a local character, empties
 * its output folder of PNGs and saves any requested icons. It then advances the Steps coroutine by
 * hand, so an exception in Steps ends the run as a recorded failure. Steps learns recipes and
 * gives ingredients, then reads the menu's rendered order through Blocks and ticks two recipes. It
 * then spawns two bags to check badges on loot, on a bag marked as the player's and in the
 * inventory. Check keeps only the first failure in m_problem, which Run reports at the end.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IngredientTracker
{
    /// <summary>
    /// Loaded when Unity is launched with --it-test: verifies the two visible features against the real game.
    /// </summary>
    public class TestHarness : MonoBehaviour
    {
        /// <summary>
        /// Reflection handles to private members of the crafting menu. Blocks and Steps index the
        /// recipe list and the display list with the same index, so the harness relies on the two
        /// lists running in parallel.
        /// </summary>
        private static readonly AccessTools.FieldRef<CraftingMenu, List<KeyValuePair<int, Recipe>>> s_recipes =
            AccessTools.FieldRefAccess<CraftingMenu, List<KeyValuePair<int, Recipe>>>("m_complexeRecipes");
        private static readonly AccessTools.FieldRef<CraftingMenu, List<RecipeDisplay>> s_displays =
            AccessTools.FieldRefAccess<CraftingMenu, List<RecipeDisplay>>("m_recipeDisplays");
        /// <summary>
        /// Read as the menu's current selection and compared against the recipe ticked through the
        /// menu.
        /// </summary>
        private static readonly AccessTools.FieldRef<CraftingMenu, int> s_selected =
            AccessTools.FieldRefAccess<CraftingMenu, int>("m_lastRecipeIndex");

        /// <summary>
        /// Set in Run before SaveRequestedIcons, Capture or SaveIcon need it; it is null until the
        /// save has loaded.
        /// </summary>
        private string m_dir;
        /// <summary>
        /// Description of the first failed check or exception; null means nothing has failed yet,
        /// and later failures never overwrite it.
        /// </summary>
        private string m_problem;

        public static void StartIfRequested(GameObject host)
        {
            // The argument must match exactly; without it no component is added and none of the
            // harness runs.
            if (Environment.GetCommandLineArgs().Contains("--it-test"))
                host.AddComponent<TestHarness>();
        }

        private void Start()
        {
            StartCoroutine(Run());
        }

        private static void Log(string message)
        {
            Plugin.Log.LogMessage("it-test: " + message);
        }

        /// <summary>
        /// Every result is logged, but only the first failure is kept, so Steps can test m_problem
        /// to stop early.
        /// </summary>
        private void Check(bool ok, string what)
        {
            Log((ok ? "ok   " : "FAIL ") + what);
            if (!ok && m_problem == null)
                m_problem = what;
        }

        /// <summary>
        /// Uses unscaled real time rather than WaitForSeconds, so the wait still ends while
        /// Time.timeScale is zero, for example while a menu pauses the game.
        /// </summary>
        private static IEnumerator WaitRealtime(float seconds)
        {
            float end = Time.realtimeSinceStartup + seconds;
            while (Time.realtimeSinceStartup < end)
                yield return null;
        }

        private IEnumerator Capture(string name)
        {
            // The screenshot is taken after the frame is fully rendered, so the UI drawn this
            // frame appears in the image.
            yield return new WaitForEndOfFrame();
            Texture2D shot = ScreenCapture.CaptureScreenshotAsTexture();
            string path = Path.Combine(m_dir, name + ".png");
            File.WriteAllBytes(path, shot.EncodeToPNG());
            // The texture is only needed for encoding and is destroyed at once to free its memory.
            UnityEngine.Object.Destroy(shot);
            Log("captured " + path);
        }

        private IEnumerator Run()
        {
            // Wait until the save is loaded.
            Character character = null;
            // A 900 s budget in real time; on timeout the run logs a failure and ends without
            // running any step.
            float deadline = Time.realtimeSinceStartup + 900f;
            while (character == null)
            {
                if (Time.realtimeSinceStartup > deadline)
                {
                    Plugin.Log.LogError("it-test: FAILED no local character after 900 s");
                    yield break;
                }
                yield return null;
                // Polls every frame but only looks for the character once the level loader exists
                // and reports overall loading done.
                if (NetworkLevelLoader.Instance == null || !NetworkLevelLoader.Instance.IsOverallLoadingDone)
                    continue;
                try
                {
                    // The lookup can throw a NullReferenceException in some loading phases; it is
                    // swallowed and retried on the next frame.
                    character = CharacterManager.Instance?.GetFirstLocalCharacter();
                }
                catch (NullReferenceException)
                {
                    // No player instance yet in this loading phase.
                }
            }
            // An extra 3 s lets the freshly loaded scene settle before menus are opened.
            yield return WaitRealtime(3f);

            // The menus stay visible whatever Time.timeScale does to the menu animations.
            MenuManager.Instance.MasterCanvas.alpha = 1f;
            MenuManager.Instance.MasterCanvas.interactable = true;

            m_dir = Path.Combine(Paths.BepInExRootPath, "IngredientTrackerTest");
            Directory.CreateDirectory(m_dir);
            // Removing earlier PNGs leaves the folder with only this run's screenshots and icons.
            foreach (string old in Directory.GetFiles(m_dir, "*.png"))
                File.Delete(old);

            Log(string.Format("local character {0} ({1})", character.Name, character.UID));
            SaveRequestedIcons();

            // C# cannot yield inside a try that has a catch, so MoveNext is wrapped instead. This
            // catches exceptions thrown by Steps' own code between its yields, records them and
            // stops. Each yielded value, including nested enumerators, is passed on to Unity
            // unchanged.
            IEnumerator steps = Steps(character);
            while (true)
            {
                object next;
                try
                {
                    if (!steps.MoveNext())
                        break;
                    next = steps.Current;
                }
                catch (Exception ex)
                {
                    if (m_problem == null)
                        m_problem = "exception " + ex;
                    break;
                }
                yield return next;
            }

            // One final verdict line: an error carrying the first problem, or "done" when every
            // check passed.
            if (m_problem != null)
                Plugin.Log.LogError("it-test: FAILED " + m_problem);
            else
                Log("done");
        }

        /// <summary>The recipes listed in the menu, split by the separator into craftable and missing ingredients.</summary>
        internal static void Blocks(CraftingMenu menu, out List<Recipe> craftable, out List<Recipe> missing)
        {
            // Gives the recipes in the order the menu shows them rather than the order of the
            // private list.
            craftable = new List<Recipe>();
            missing = new List<Recipe>();
            var recipes = s_recipes.Invoke(menu);
            var displays = s_displays.Invoke(menu);
            var byRow = new Dictionary<Transform, Recipe>();
            // Maps each row's transform to its recipe by the shared index; this expects at least
            // as many displays as recipes.
            for (int i = 0; i < recipes.Count; i++)
                byRow[displays[i].transform] = recipes[i].Value;
            // All rows are assumed to share one parent, and displays[0] requires at least one
            // display.
            Transform list = displays[0].transform.parent;
            bool missingBlock = false;
            // Walks children in sibling order, which is the on-screen order. Inactive rows are
            // skipped, and the separator switches to the missing block. For children [A, B,
            // zSeparator, C], craftable is [A, B] and missing is [C].
            for (int c = 0; c < list.childCount; c++)
            {
                Transform child = list.GetChild(c);
                if (!child.gameObject.activeSelf)
                    continue;
                if (child.name == "zSeparator")
                {
                    missingBlock = true;
                    continue;
                }
                // Children that are not recipe rows are ignored.
                if (byRow.TryGetValue(child, out Recipe r))
                    (missingBlock ? missing : craftable).Add(r);
            }
        }

        private static string Names(IEnumerable<Recipe> recipes)
        {
            return string.Join(", ", recipes.Select(r => r.Name));
        }

        /// <summary>An item prefab matching the ingredient, or the exact added ingredient.</summary>
        private static Item Prefab(RecipeIngredient ingredient)
        {
            // A specific ingredient returns that exact item without searching.
            if (ingredient.ActionType == RecipeIngredient.ActionTypes.AddSpecificIngredient)
                return ingredient.AddedIngredient;
            // Otherwise the static prefab table is scanned. Null entries and water items are
            // skipped, and the lowest matching ItemID wins so the choice is repeatable. The result
            // is null when nothing matches, which Steps uses to filter out recipes.
            var prefabs = (Dictionary<string, Item>)
                AccessTools.Field(typeof(ResourcesPrefabManager), "ITEM_PREFABS").GetValue(null);
            return prefabs.Values
                .Where(p => p != null && !(p is WaterItem) && ingredient.Match(p))
                .OrderBy(p => p.ItemID)
                .FirstOrDefault();
        }

        private static bool Badged(ItemDisplay display)
        {
            // Inactive badges are found too, but a badge counts only when it is active in the
            // hierarchy and lists at least one recipe.
            IngredientBadge badge = display.GetComponentInChildren<IngredientBadge>(true);
            return badge != null && badge.gameObject.activeInHierarchy && badge.Recipes.Count > 0;
        }

        internal static ItemDisplay DisplayOf(Character character, Item item)
        {
            // Only active displays are searched, and the match is by item instance, not by ID. The
            // result is null when the item is not on screen.
            return character.CharacterUI.GetComponentsInChildren<ItemDisplay>(false)
                .FirstOrDefault(d => d.RefItem == item);
        }

        private IEnumerator Steps(Character character)
        {
            CharacterUI ui = character.CharacterUI;
            // Inactive children are included because the crafting menu is hidden until Steps opens
            // it.
            CraftingMenu menu = ui.GetComponentsInChildren<CraftingMenu>(true).FirstOrDefault();
            Check(menu != null, "crafting menu found");
            if (menu == null)
                yield break;

            // Survival recipes with several ingredients and a result, whose ingredients exist in game data.
            var recipes = RecipeManager.Instance.GetRecipes(Recipe.CraftingType.Survival, character)
                .Where(r => r.IngredientCount > 1 && r.Results.Length > 0 && r.Results[0].RefItem != null
                    && r.Ingredients.All(i => Prefab(i) != null))
                .OrderBy(r => r.Name).ToList();
            // Learns up to the first eight filtered recipes by name so there are enough known
            // recipes to split into two blocks.
            CharacterRecipeKnowledge knowledge = character.Inventory.RecipeKnowledge;
            foreach (Recipe recipe in recipes.Take(8))
            {
                if (!knowledge.IsRecipeLearned(recipe.UID))
                    knowledge.LearnRecipe(recipe);
            }
            // Includes every matching recipe the character already knew, not only the eight just
            // learned.
            var known = recipes.Where(r => knowledge.IsRecipeLearned(r.UID)).ToList();
            Log(string.Format("{0} known survival recipes: {1}", known.Count, Names(known)));
            // Unticks all of them so the run starts with nothing tracked.
            foreach (Recipe recipe in known)
                TrackedRecipes.SetTracked(character, recipe, false);

            // An empty known list makes Last throw, which Run records as the failure.
            Recipe craftableTarget = known.Last();
            // Give the ingredients of the first and the last known recipe, so both can be crafted.
            foreach (Recipe needed in new[] { known.First(), craftableTarget })
            {
                foreach (RecipeIngredient ingredient in needed.Ingredients)
                    character.Inventory.GenerateItem(Prefab(ingredient), 1, false);
            }
            yield return WaitRealtime(1f);

            ui.ShowMenu(CharacterUI.MenuScreens.CraftMenu);
            yield return WaitRealtime(1.5f);

            // Both targets must start last of at least two in their blocks, so that finding them
            // first after ticking proves the tracked recipes were moved up.
            Blocks(menu, out var craftable, out var missing);
            Log(string.Format("before: craftable [{0}] | missing [{1}]", Names(craftable), Names(missing)));
            Check(craftable.Count >= 2 && craftable.Last() == craftableTarget, craftableTarget.Name + " is craftable, last of 2+");
            Check(missing.Count >= 2, "at least two recipes miss ingredients");
            // Stops before missing.Last() could throw on an empty block.
            if (m_problem != null)
                yield break;
            Recipe missingTarget = missing.Last();

            yield return Capture("1_crafting_before");

            // Tick the last recipe missing ingredients by clicking its box, then the craftable one through the menu.
            var before = s_recipes.Invoke(menu);
            // The recipe's index in the private list picks its row from the parallel display list.
            RecipeTick box = s_displays.Invoke(menu)[before.FindIndex(r => r.Value == missingTarget)]
                .GetComponentInChildren<RecipeTick>(true);
            Check(box != null && !box.Tracked, "unticked box on " + missingTarget.Name);
            // A left pointer-down followed by a click is sent through the event system, so the box
            // handles it like a mouse click.
            var click = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            ExecuteEvents.Execute(box.gameObject, click, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(box.gameObject, click, ExecuteEvents.pointerClickHandler);
            // The craftable recipe is ticked the other way, by selecting it and toggling through
            // the menu patch, so both routes are exercised.
            int craftableIndex = s_recipes.Invoke(menu).FindIndex(r => r.Value == craftableTarget);
            menu.OnRecipeSelected(craftableIndex, false);
            CraftingPatches.Toggle(menu, craftableTarget);
            yield return WaitRealtime(0.5f);

            Blocks(menu, out craftable, out missing);
            Log(string.Format("after: craftable [{0}] | missing [{1}]", Names(craftable), Names(missing)));
            // After ticking, each target should head its own block.
            Check(craftable.FirstOrDefault() == craftableTarget,
                craftableTarget.Name + " first among craftable recipes");
            Check(missing.FirstOrDefault() == missingTarget,
                missingTarget.Name + " first among recipes missing ingredients");
            // The selection index must stay on the recipe just ticked through the menu, even
            // though the rows were reordered.
            int selected = s_selected.Invoke(menu);
            Check(selected >= 0 && s_recipes.Invoke(menu)[selected].Value == craftableTarget,
                "selection follows the ticked recipe");
            Check(TrackedRecipes.IsTracked(character, missingTarget) && TrackedRecipes.IsTracked(character, craftableTarget),
                "both recipes tracked");
            // The tracking file is named after the character's UID, and two lines are expected for
            // the two ticked recipes.
            string file = Path.Combine(Paths.ConfigPath, "IngredientTracker", character.UID.Value + ".txt");
            Check(File.Exists(file) && File.ReadAllLines(file).Length == 2, "tracked recipes saved to " + file);

            yield return Capture("2_crafting_ticked");
            ui.HideMenu(CharacterUI.MenuScreens.CraftMenu, true);
            yield return WaitRealtime(0.5f);

            var prefabs = (Dictionary<string, Item>)
                AccessTools.Field(typeof(ResourcesPrefabManager), "ITEM_PREFABS").GetValue(null);
            // The lowest-ID bag the player's DLC allows, used as a world container.
            Item bagPrefab = prefabs.Values.OfType<Bag>().Where(b => b.GetIsDLCOwned()).OrderBy(b => b.ItemID).FirstOrDefault();
            // A weapon that no tracked recipe uses as an ingredient.
            Item unrelated = prefabs.Values.OfType<Weapon>().OrderBy(w => w.ItemID)
                .FirstOrDefault(w => !TrackedRecipes.UsingIngredient(character, w).Any() && w.GetIsDLCOwned()
                    && !w.Name.StartsWith("Test"));
            // The first ingredient of each ticked recipe should be badged when found as loot.
            Item missingPrefab = Prefab(missingTarget.Ingredients[0]);
            Item craftablePrefab = Prefab(craftableTarget.Ingredients[0]);
            Log(string.Format("bag {0}, unrelated {1}, ingredients {2} / {3}", bagPrefab?.Name, unrelated?.Name,
                missingPrefab?.Name, craftablePrefab?.Name));

            // Two loot bags lying in the world, one on each side of the character so that only one of them is ever open.
            Bag lootBag = MakeBag(character, bagPrefab, 1.5f);
            // The bags are placed 1.5 m to each side along the character's right vector and 0.3 m
            // up, so only one is opened at a time.
            Bag otherBag = MakeBag(character, bagPrefab, -1.5f);
            yield return WaitRealtime(0.5f);

            // The loot bag holds two ingredients of tracked recipes and one weapon that no tracked
            // recipe uses.
            Item looseMissing = Put(lootBag, missingPrefab);
            Item looseCraftable = Put(lootBag, craftablePrefab);
            Item looseUnrelated = Put(lootBag, unrelated);
            yield return WaitRealtime(0.5f);

            // Opening the bag's content brings up the loot screen, and after the wait its item
            // displays can be found.
            lootBag.ShowContent(character);
            yield return WaitRealtime(1.5f);

            ItemDisplay missingDisplay = DisplayOf(character, looseMissing);
            ItemDisplay craftableDisplay = DisplayOf(character, looseCraftable);
            ItemDisplay unrelatedDisplay = DisplayOf(character, looseUnrelated);
            Check(missingDisplay != null && craftableDisplay != null && unrelatedDisplay != null, "loose bag's items displayed");
            // The badge checks and the frame log run only when all three displays exist, because
            // each one is dereferenced.
            if (missingDisplay != null && craftableDisplay != null && unrelatedDisplay != null)
            {
                Check(Badged(missingDisplay), "loot " + looseMissing.Name + " badged");
                Check(Badged(craftableDisplay), "loot " + looseCraftable.Name + " badged");
                Check(!Badged(unrelatedDisplay), "loot " + looseUnrelated.Name + " not badged");

                // Logs the badge frame's scale settings for inspection; nothing here is checked.
                IngredientBadge badge = missingDisplay.GetComponentInChildren<IngredientBadge>(true);
                Image frame = badge.transform.Find("Frame").GetComponent<Image>();
                Canvas canvas = frame.canvas.rootCanvas;
                Log(string.Format("badge frame: multiplier {0:0.###}, canvas scale {1:0.###}, ",
                    frame.pixelsPerUnitMultiplier, canvas.scaleFactor) +
                    string.Format("ref PPU {0}, frame lossy scale {1:0.###}, render mode {2}",
                    canvas.referencePixelsPerUnit, frame.transform.lossyScale.x, canvas.renderMode));
            }

            yield return Capture("3_loose_bag");

            // Keep the icons of the ingredient and of the recipe it is used for.
            SaveIcon(craftablePrefab.ItemIcon, m_dir, "ingredient_icon");
            // The result icon of the craftable recipe is saved next to its ingredient's icon.
            SaveIcon(craftableTarget.Results[0].RefItem.ItemIcon, m_dir, "recipe_icon");

            // The loot screen is closed so the second bag opens on a fresh screen.
            ui.HideMenu(CharacterUI.MenuScreens.LootNEquip, true);
            yield return WaitRealtime(0.5f);

            // The other bag counts as dropped by the player: its items get no badge.
            otherBag.PreviousOwnerUID = character.UID.Value;
            // The owner UID is set before the item is added, so the item is in a bag counted as
            // the player's from the start.
            Item droppedItem = Put(otherBag, missingPrefab);
            yield return WaitRealtime(0.5f);

            otherBag.ShowContent(character);
            yield return WaitRealtime(1.5f);

            ItemDisplay droppedDisplay = DisplayOf(character, droppedItem);
            // Passes only if the item is shown and carries no badge.
            Check(droppedDisplay != null && !Badged(droppedDisplay), droppedItem.Name + " in the player's dropped bag not badged");

            ui.HideMenu(CharacterUI.MenuScreens.LootNEquip, true);
            yield return WaitRealtime(0.5f);

            // The items in the player's inventory get no badge either.
            ui.ShowMenu(CharacterUI.MenuScreens.Inventory);
            yield return WaitRealtime(1.5f);

            // Collects visible displays of the craftable ingredient's ID held by the player,
            // including those given at the start. At least one is required, and none may be
            // badged.
            var onPlayer = ui.GetComponentsInChildren<ItemDisplay>(false)
                .Where(d => d.RefItem != null && d.RefItem.ItemID == craftablePrefab.ItemID && d.RefItem.IsChildToPlayer)
                .ToList();
            Check(onPlayer.Count > 0 && onPlayer.All(d => !Badged(d)), string.Format("{0} in the inventory not badged ({1} displays)",
                craftablePrefab.Name, onPlayer.Count));

            yield return Capture("4_inventory");
            ui.HideMenu(CharacterUI.MenuScreens.Inventory, true);

            // Leave the character unchanged.
            TrackedRecipes.SetTracked(character, missingTarget, false);
            // Badges are refreshed after unticking so the loot display reflects it. The check also
            // passes if the display was hidden or reused for another item.
            IngredientBadges.RefreshAll();
            Check(missingDisplay == null || !Badged(missingDisplay) || missingDisplay.RefItem != looseMissing,
                "badge removed after unticking");
            // Unticks the second recipe too, leaving nothing tracked.
            TrackedRecipes.SetTracked(character, craftableTarget, false);
        }

        /// <summary>
        /// Writes the icons of the items named after --it-save-icons as png and logs the recipes making them.
        /// </summary>
        private void SaveRequestedIcons()
        {
            // The value after --it-save-icons is split on ';'. The argument pair "--it-save-icons"
            // "A;B" handles two names, and a flag with no value does nothing.
            string[] args = Environment.GetCommandLineArgs();
            int at = Array.IndexOf(args, "--it-save-icons");
            if (at < 0 || at + 1 >= args.Length)
                return;
            var prefabs = (Dictionary<string, Item>)
                AccessTools.Field(typeof(ResourcesPrefabManager), "ITEM_PREFABS").GetValue(null);
            // The recipe manager's private table is read so every recipe is searched, not only
            // those a character knows.
            var recipes = AccessTools.FieldRefAccess<RecipeManager, Dictionary<string, Recipe>>("m_recipes")
                .Invoke(RecipeManager.Instance);
            foreach (string name in args[at + 1].Split(';'))
            {
                // Names must match exactly, and the lowest ItemID wins among items with the same
                // name.
                Item item = prefabs.Values.Where(p => p != null && p.Name == name).OrderBy(p => p.ItemID).FirstOrDefault();
                if (item == null)
                {
                    Log("no item named " + name);
                    continue;
                }
                // Spaces become underscores in the file name.
                SaveIcon(item.ItemIcon, m_dir, name.Replace(' ', '_'));
                foreach (Recipe recipe in recipes.Values.Where(r =>
                    r.Results.Any(x => x.RefItem != null && x.RefItem.ItemID == item.ItemID)))
                {
                    // Each ingredient is shown by its specific item name, or by its ingredient
                    // type when no item is set.
                    string needs = string.Join(" + ", recipe.Ingredients.Select(
                        g => g.AddedIngredient != null ? g.AddedIngredient.Name : g.AddedIngredientType.ToString()));
                    Log(string.Format("{0} ({1}) made by {2} [{3}]: ", name, item.ItemID, recipe.Name, recipe.CraftingStationType) + needs);
                }
            }
        }

        internal static void SaveIcon(Sprite sprite, string dir, string name)
        {
            // The sprite may be one rectangle of a larger atlas. The whole atlas is blitted into a
            // temporary render texture and only the sprite's rectangle is read back, which avoids
            // reading the atlas texture directly.
            Texture2D atlas = sprite.texture;
            RenderTexture rt = RenderTexture.GetTemporary(atlas.width, atlas.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            Graphics.Blit(atlas, rt);
            RenderTexture previous = RenderTexture.active;
            // ReadPixels reads from the active render texture; the previous one is restored right
            // after so other rendering is unaffected.
            RenderTexture.active = rt;
            Rect r = sprite.textureRect;
            // The icon takes the rectangle's size: a 64x64 rectangle inside a 1024x1024 atlas
            // gives a 64x64 PNG.
            Texture2D icon = new Texture2D((int)r.width, (int)r.height, TextureFormat.ARGB32, false);
            icon.ReadPixels(r, 0, 0);
            icon.Apply();
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(rt);
            File.WriteAllBytes(Path.Combine(dir, name + ".png"), icon.EncodeToPNG());
            UnityEngine.Object.Destroy(icon);
            Log(string.Format("icon {0} {1}x{2} saved as {3}.png", sprite.name, r.width, r.height, name));
        }

        private static Bag MakeBag(Character character, Item prefab, float side)
        {
            // Spawns a new bag from the prefab's ID and places it side metres along the
            // character's right and 0.3 m up. A negative side puts it on the left.
            Bag bag = (Bag)ItemManager.Instance.GenerateItemNetwork(prefab.ItemID);
            bag.transform.position = character.transform.position + character.transform.right * side + Vector3.up * 0.3f;
            return bag;
        }

        private static Item Put(Bag bag, Item prefab)
        {
            // Spawns a fresh item rather than using the prefab and returns that instance, so
            // DisplayOf can find its display by reference.
            Item item = ItemManager.Instance.GenerateItemNetwork(prefab.ItemID);
            bag.Container.AddItem(item);
            return item;
        }
    }
}

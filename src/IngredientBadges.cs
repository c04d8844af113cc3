/*
 * Puts a small icon of a tracked recipe's result on item slots that show one of its ingredients.
 * Postfixes on an item display's set and clear calls, and RefreshAll for config or tracking
 * changes, all go through Refresh. Refresh asks IsLoot whether the item counts as loot and then
 * shows, hides or creates the IngredientBadge under the slot's icon. The badge copies its recipe
 * list, sizes itself from the config each time it is shown and, with several recipes, cycles their
 * icons on a timer.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace IngredientTracker
{
    /// <summary>
    /// Marks the ingredients of tracked recipes anywhere they are shown.
    /// </summary>
    [HarmonyPatch]
    internal static class IngredientBadges
    {
        private static readonly AccessTools.FieldRef<ItemDisplay, Image> s_icon =
            AccessTools.FieldRefAccess<ItemDisplay, Image>("m_imgItemIcon");

        [HarmonyPostfix]
        [HarmonyPatch(typeof(ItemDisplay), "SetReferencedItem")]
        private static void AfterSetItem(ItemDisplay __instance)
        {
            Refresh(__instance);
        }

        /// <summary>
        /// Refresh runs here too, so a cleared slot does not keep its previous item's badge.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(ItemDisplay), "Clear")]
        private static void AfterClear(ItemDisplay __instance)
        {
            Refresh(__instance);
        }

        public static void RefreshAll()
        {
            // FindObjectsOfTypeAll also returns inactive objects and prefab assets; an asset has
            // no valid scene, so only displays in loaded scenes are refreshed.
            foreach (var display in Resources.FindObjectsOfTypeAll<ItemDisplay>())
            {
                if (display != null && display.gameObject.scene.IsValid())
                {
                    Refresh(display);
                }
            }
        }

        public static void Refresh(ItemDisplay display)
        {
            try
            {
                var icon = s_icon(display);
                if (icon == null)
                {
                    return;
                }

                List<Recipe> recipes = null;
                var item = display.RefItem;
                var character = display.LocalCharacter;
                // Skills are excluded, and an item that is not loot leaves recipes null, so any
                // badge is hidden.
                if (item != null && character != null && !(item is Skill) && IsLoot(display, item, character))
                {
                    recipes = TrackedRecipes.UsingIngredient(character, item);
                }

                // Inactive children are searched too, because Show(null) deactivates the badge;
                // otherwise a hidden badge would be missed and a second one created.
                var badge = icon.GetComponentInChildren<IngredientBadge>(true);
                if (recipes == null || recipes.Count == 0)
                {
                    if (badge != null)
                    {
                        badge.Show(null);
                    }
                    return;
                }
                if (badge == null)
                {
                    badge = IngredientBadge.Create(icon.transform);
                }
                badge.Show(recipes);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("ingredient badge: " + e);
            }
        }

        /// <summary>
        /// Loot is what sits in a container or on the ground. The player's inventory
        /// itself is left alone unless it is inside another container (a bag).
        /// </summary>
        internal static bool IsLoot(ItemDisplay display, Item item, Character character)
        {
            if (item.IsChildToPlayer)
            {
                return false;
            }

            // Starts from the container shown by the parent display when the slot sits in a
            // container view, otherwise from the item's own parent container.
            var container = display.ParentDisplay is ContainerDisplay cd ? cd.ReferencedContainer : item.ParentContainer;
            // Climbs at most eight levels of parent containers, so the walk ends after eight steps
            // however deep the chain is.
            for (int depth = 0; container != null && depth < 8; depth++, container = container.ParentContainer)
            {
                // Any level carried by the player, or the character's stash, equipment or
                // wardrobe, makes the item the player's own.
                if (container.IsChildToPlayer || container == character.Inventory.Stash
                    || container.SpecialType == ItemContainer.SpecialContainerTypes.Equipment
                    || container.SpecialType == ItemContainer.SpecialContainerTypes.Wardrobe)
                {
                    return false;
                }
                // A bag whose recorded previous owner is a player character also marks its
                // contents as the player's.
                if (container.RefBag != null && IsPlayersBag(container.RefBag))
                {
                    return false;
                }
            }

            // Slots inside the crafting menu are never marked, and slots inside a shop menu only
            // when the shop option is on.
            if (display.GetComponentInParent<CraftingMenu>() != null)
            {
                return false;
            }
            if (!Plugin.MarkInShops.Value && display.GetComponentInParent<ShopMenu>() != null)
            {
                return false;
            }
            return true;
        }

        private static bool IsPlayersBag(Bag bag)
        {
            // With no recorded owner or no character manager, the bag is treated as not the
            // player's, so its contents can be marked.
            string owner = bag.PreviousOwnerUID;
            if (string.IsNullOrEmpty(owner) || CharacterManager.Instance == null)
            {
                return false;
            }
            var ownerCharacter = CharacterManager.Instance.GetCharacter(owner);
            // A character counts as a player's only when its OwnerPlayerSys is set.
            return ownerCharacter != null && ownerCharacter.OwnerPlayerSys != null;
        }
    }

    /// <summary>
    /// Shows the icon of the recipe an item is an ingredient of. When one item is
    /// used by several tracked recipes, the icon alternates between them.
    /// </summary>
    internal class IngredientBadge : MonoBehaviour
    {
        /// <summary>
        /// Seconds each recipe icon stays up, measured in unscaled time, so the icons also cycle
        /// while the game's time scale is zero.
        /// </summary>
        private const float CycleSeconds = 1.5f;

        private readonly List<Recipe> m_recipes = new List<Recipe>();
        private Image m_recipeIcon;
        private Image m_frame;
        private AspectRatioFitter m_fitter;
        /// <summary>
        /// m_shown only grows and ShowIcon takes it modulo the list size; m_nextSwitch is the
        /// unscaled time of the next change.
        /// </summary>
        private int m_shown;
        private float m_nextSwitch;

        public static IngredientBadge Create(Transform icon)
        {
            // Builds a background image with two stretched children, the recipe icon and then the
            // frame; the frame is created last, so it draws over the icon.
            var go = new GameObject("IngredientTrackerBadge", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(icon, false);

            // Backs the frame so a recipe icon that does not fill its square stands out.
            var background = go.GetComponent<Image>();
            background.color = new Color(Sprites.Ink.r, Sprites.Ink.g, Sprites.Ink.b, 0.9f);
            background.raycastTarget = false;

            var badge = go.AddComponent<IngredientBadge>();
            // The fitter derives the height from the width, which comes from the anchors Place
            // sets.
            badge.m_fitter = go.AddComponent<AspectRatioFitter>();
            badge.m_fitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;

            badge.m_recipeIcon = Child(go.transform, "RecipeIcon");
            badge.m_recipeIcon.preserveAspect = true;

            badge.m_frame = Child(go.transform, "Frame");
            badge.m_frame.sprite = Sprites.BadgeFrame;
            badge.m_frame.type = Image.Type.Sliced;
            // Only the sliced border is drawn, leaving the recipe icon visible in the middle.
            badge.m_frame.fillCenter = false;
            return badge;
        }

        private static Image Child(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            var rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = rect.offsetMax = Vector2.zero;

            // Raycasts are off, so the image never catches clicks meant for the slot under it; the
            // anchors and zero offsets above make the child fill its parent exactly.
            var image = go.GetComponent<Image>();
            image.raycastTarget = false;
            return image;
        }

        public IReadOnlyList<Recipe> Recipes => m_recipes;

        public void Show(List<Recipe> recipes)
        {
            // The recipes are copied, so later changes to the caller's list do not reach the
            // badge.
            m_recipes.Clear();
            if (recipes != null)
            {
                m_recipes.AddRange(recipes);
            }

            // A null or empty list hides the badge; SetActive is called only when the state
            // actually changes.
            bool visible = m_recipes.Count > 0;
            if (gameObject.activeSelf != visible)
            {
                gameObject.SetActive(visible);
            }
            if (!visible)
            {
                return;
            }

            Place();
            // Each Show restarts the cycle at the first recipe, with a full interval before the
            // first switch.
            m_shown = 0;
            m_nextSwitch = Time.unscaledTime + CycleSeconds;
            ShowIcon();
        }

        private void Place()
        {
            float size = Plugin.BadgeSize.Value;
            var corner = Plugin.BadgeCorner.Value;
            bool right = corner == Corner.TopRight || corner == Corner.BottomRight;
            // The badge's width is set by its anchors and the fitter makes the height follow, so
            // both anchors share one y value; the pivot's y lines its edge up with that corner.
            // With size 0.33 on the right, x runs from 0.67 to 1.
            float top = corner == Corner.TopLeft || corner == Corner.TopRight ? 1f : 0f;
            var rect = (RectTransform)transform;
            rect.anchorMin = new Vector2(right ? 1f - size : 0f, top);
            rect.anchorMax = new Vector2(right ? 1f : size, top);
            rect.pivot = new Vector2(0.5f, top);
            rect.offsetMin = rect.offsetMax = Vector2.zero;
            // As last sibling the badge draws after, and so over, the slot icon's other children.
            transform.SetAsLastSibling();

            m_frame.pixelsPerUnitMultiplier = FrameMultiplier(m_frame);
        }

        /// <summary>
        /// Scales the frame's pixels-per-unit by how large it is really drawn, so the sliced border
        /// keeps the same thickness on screen at any canvas scale. For example, with reference and
        /// sprite pixels per unit both 100 and a scale factor of 2 with equal frame and canvas
        /// scales, drawn is 2 and so is the multiplier. A missing canvas or a zero canvas scale
        /// gives 1.
        /// </summary>
        internal static float FrameMultiplier(Image frame)
        {
            var canvas = frame.canvas != null ? frame.canvas.rootCanvas : null;
            if (canvas == null || canvas.transform.lossyScale.x <= 0f)
            {
                return 1f;
            }
            // Sliced keeps the source border's thickness expressed in the sprite's
            // pixels. Scaling the sprite up on disk only makes those pixels finer.
            float drawn = canvas.scaleFactor * frame.transform.lossyScale.x / canvas.transform.lossyScale.x;
            return canvas.referencePixelsPerUnit / frame.sprite.pixelsPerUnit * drawn;
        }

        private void ShowIcon()
        {
            // With three recipes, m_shown 4 picks index 1.
            var recipe = m_recipes[m_shown % m_recipes.Count];
            var sprite = recipe.Results != null && recipe.Results.Length > 0 && recipe.Results[0].RefItem != null
                ? recipe.Results[0].RefItem.ItemIcon
                : null;
            m_recipeIcon.sprite = sprite;
            // A 64 by 32 icon gives ratio 2, so the badge is half as tall as it is wide; no icon
            // or a zero height falls back to a square.
            m_fitter.aspectRatio = sprite != null && sprite.rect.height > 0f ? sprite.rect.width / sprite.rect.height : 1f;
        }

        private void Update()
        {
            // Rechecked every frame because the canvas scale can change while the badge is shown;
            // assigning only on change avoids setting the image again each frame.
            float multiplier = FrameMultiplier(m_frame);
            if (multiplier != m_frame.pixelsPerUnitMultiplier)
            {
                m_frame.pixelsPerUnitMultiplier = multiplier;
            }

            // A single recipe never cycles.
            if (m_recipes.Count < 2 || Time.unscaledTime < m_nextSwitch)
            {
                return;
            }
            m_shown++;
            m_nextSwitch = Time.unscaledTime + CycleSeconds;
            ShowIcon();
        }
    }
}

/*
 * Puts a checkbox on each auto recipe's preview that shows and flips the recipe's tracked state.
 * CraftingPatches calls Attach and Show after every refresh. A left click plays a sound and hands
 * the menu and recipe to CraftingPatches.Toggle, while hovering brings an unticked box to full
 * opacity.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IngredientTracker
{
    /// <summary>
    /// Draws the tracking checkbox over the preview of an auto recipe's result.
    /// </summary>
    internal class RecipeTick : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        private const float UntickedAlpha = 0.45f;

        private Image m_image;
        private CraftingMenu m_menu;
        private Recipe m_recipe;
        private bool m_tracked;
        private bool m_hovered;

        public static RecipeTick Attach(RecipeDisplay display, Image preview, CraftingMenu menu)
        {
            // Inactive children are searched too, so a display that already has a tick reuses it.
            var tick = display.GetComponentInChildren<RecipeTick>(true);
            if (tick == null)
            {
                var go = new GameObject("IngredientTrackerTick",
                    typeof(RectTransform), typeof(Image));
                var rect = (RectTransform)go.transform;
                rect.SetParent(preview != null ? preview.transform : display.transform, false);
                // Hangs the box from just above the preview's top edge, 58% of the preview's width
                // wide and centred left of the middle at x 0.23.
                rect.anchorMin = new Vector2(-0.06f, 1.04f);
                rect.anchorMax = new Vector2(0.52f, 1.04f);
                rect.pivot = new Vector2(0.5f, 1f);
                rect.offsetMin = rect.offsetMax = Vector2.zero;

                var fitter = go.AddComponent<AspectRatioFitter>();
                // Height follows width, so the box stays square at any preview size.
                fitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
                fitter.aspectRatio = 1f;

                tick = go.AddComponent<RecipeTick>();
                tick.m_image = go.GetComponent<Image>();
                tick.m_image.raycastTarget = true;
                tick.m_image.preserveAspect = true;
            }

            // Set on every Attach, not only on creation, so the tick points at the menu that last
            // refreshed it.
            tick.m_menu = menu;
            return tick;
        }

        public bool Tracked => m_tracked;

        public void Show(Recipe recipe, bool tracked)
        {
            m_recipe = recipe;
            m_tracked = tracked;
            Refresh();
        }

        private void Refresh()
        {
            m_image.sprite = m_tracked ? Sprites.BoxTicked : Sprites.BoxEmpty;
            // Ticked and hovered boxes are opaque; an unticked box rests at 45% alpha.
            m_image.color = new Color(1f, 1f, 1f, m_tracked || m_hovered ? 1f : UntickedAlpha);
        }

        /// <summary>
        /// Implementing pointer-down, even as an empty method, makes the event system send the
        /// press and the later click to this object rather than to a parent that handles presses.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the left button toggles, and nothing happens until Show has given the tick a
            // recipe.
            if (eventData.button != PointerEventData.InputButton.Left || m_menu == null || m_recipe == null)
            {
                return;
            }
            Global.AudioManager?.PlaySound(GlobalAudioManager.Sounds.SwitchPannel, 0f, 1f, 1f, 1f, 1f);
            CraftingPatches.Toggle(m_menu, m_recipe);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            m_hovered = true;
            Refresh();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            m_hovered = false;
            Refresh();
        }
    }
}

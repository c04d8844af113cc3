/*
 * Tests which item slots show an ingredient badge with a tracked recipe's icon, and how the badge
 * reacts to settings, to time and to the item's state. Slot parents a new ItemDisplay under a
 * given transform and then hands it an item, and Badge finds the slot's badge, counting a hidden
 * one as absent. Host.TrackOnly at the start of each test sets which recipes are tracked. The
 * player, its UI and the Plugin settings are shared across tests, so tests that open menus close
 * them and tests that change settings restore them in finally.
 */
using System.Linq;
using IngredientTracker;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class BadgeTests
    {
        /// <summary>
        /// Slots parented here sit in the player's ordinary UI rather than under the crafting menu,
        /// which matters because a slot under Host.Menu gets no badge.
        /// </summary>
        private static Transform UI => Host.Player.CharacterUI.transform;

        // The badge a slot shows, or null.
        private static IngredientBadge Badge(ItemDisplay slot)
        {
            // Inactive children are searched too, and a badge whose own object is inactive counts
            // as none, so a hidden badge and no badge both give null.
            IngredientBadge badge = slot.GetComponentInChildren<IngredientBadge>(true);
            return badge != null && badge.gameObject.activeSelf ? badge : null;
        }

        /// <summary>
        /// Reads the sprite on the badge's child image named RecipeIcon; a badge without that child
        /// makes Find return null and the test fail with an exception.
        /// </summary>
        private static Sprite Icon(IngredientBadge badge) => badge.transform.Find("RecipeIcon").GetComponent<Image>().sprite;

        // A slot of the game's UI under that parent, showing the item.
        private static ItemDisplay Slot(Item item, Transform parent)
        {
            // The slot is parented before SetReferencedItem, so it already sits under parent when
            // it is given the item.
            var slot = new GameObject("slot", typeof(RectTransform), typeof(ItemDisplay));
            slot.transform.SetParent(parent, false);
            slot.GetComponent<ItemDisplay>().SetReferencedItem(item);
            return slot.GetComponent<ItemDisplay>();
        }

        private static Item Cloth(ItemContainer into)
        {
            // With a null container the cloth belongs to nothing, and such loose cloth is what the
            // later tests expect to be badged.
            Item cloth = Host.Make("Linen Cloth");
            into?.AddItem(cloth);
            return cloth;
        }

        // Linen Cloth in a bag on the ground, seen through the loot screen.
        private static bool BadgedInBag(string previousOwner)
        {
            // Only PreviousOwnerUID differs between calls; ShowContent opens the loot screen, and
            // DisplayOf returns the slot that screen made for the cloth, so the loot screen is
            // left open for the caller to close.
            var bag = (Bag)Host.Make("Backpack");
            bag.PreviousOwnerUID = previousOwner;
            Item cloth = Cloth(bag.Container);
            bag.ShowContent(Host.Player);
            return Badge(TestHarness.DisplayOf(Host.Player, cloth)) != null;
        }

        [Fact]
        public void LootIsBadgedWithTheRecipeIconWhileTracked()
        {
            // Tracking nothing at first, so the loot slot has no badge until Torch is ticked
            // below.
            Host.TrackOnly();
            var bag = (Bag)Host.Make("Backpack");
            Item cloth = Cloth(bag.Container);
            Item sword = Host.Make("Iron Sword");
            bag.Container.AddItem(sword);
            bag.ShowContent(Host.Player);
            Assert.Null(Badge(TestHarness.DisplayOf(Host.Player, cloth)));

            // The tick is clicked while the loot screen is still open, and the cloth's slot is
            // looked up again, which must now carry the icon of Torch's first result.
            Host.Player.CharacterUI.ShowMenu(CharacterUI.MenuScreens.CraftMenu);
            Host.Click(Host.Tick("Torch"));
            Assert.Same(Host.Recipe("Torch").Results[0].RefItem.ItemIcon, Icon(Badge(TestHarness.DisplayOf(Host.Player, cloth))));
            Assert.Null(Badge(TestHarness.DisplayOf(Host.Player, sword)));
            // After a layout pass the badge is a square of its share of the icon, not nothing.
            Engine.RunFrame();
            Rect size = ((RectTransform)Badge(TestHarness.DisplayOf(Host.Player, cloth)).transform).rect;
            Assert.True(size.width > 0f);
            Assert.Equal(size.width, size.height, 3);

            // A second click untracks Torch and the badge goes; both menus are then closed so the
            // next test starts with none open.
            Host.Click(Host.Tick("Torch"));
            Assert.Null(Badge(TestHarness.DisplayOf(Host.Player, cloth)));
            Host.Player.CharacterUI.HideMenu(CharacterUI.MenuScreens.CraftMenu, true);
            Host.Player.CharacterUI.HideMenu(CharacterUI.MenuScreens.LootNEquip, true);
        }

        [Fact]
        public void WhatThePlayerHasOrDroppedIsNotLoot()
        {
            Host.TrackOnly("Torch");
            CharacterInventory inventory = Host.Player.Inventory;
            Assert.NotNull(Badge(Slot(Cloth(null), UI)));
            // Cloth the player holds gets no badge, whether in the pouch, in equipment, in the
            // stash, in a wardrobe container or in a bag carried in the pouch.
            Assert.Null(Badge(Slot(Cloth(inventory.Pouch), UI)));
            Assert.Null(Badge(Slot(Cloth(inventory.Equipment), UI)));
            Assert.Null(Badge(Slot(Cloth(inventory.Stash), UI)));
            var wardrobe = new GameObject("Wardrobe").AddComponent<ItemContainer>();
            wardrobe.SpecialType = ItemContainer.SpecialContainerTypes.Wardrobe;
            Assert.Null(Badge(Slot(Cloth(wardrobe), UI)));
            var carried = (Bag)Host.Make("Backpack");
            inventory.Pouch.AddItem(carried);
            Assert.Null(Badge(Slot(Cloth(carried.Container), UI)));

            // Only a bag last owned by the player is exempt: an unknown owner UID and the UID of a
            // character present in the scene both still count as loot.
            Assert.False(BadgedInBag(GameSave.PlayerUID));
            Assert.True(BadgedInBag("nobody known"));
            new GameObject("Trader").AddComponent<Character>().UID = new UID("trader");
            Assert.True(BadgedInBag("trader"));
            Host.Player.CharacterUI.HideMenu(CharacterUI.MenuScreens.LootNEquip, true);
        }

        [Fact]
        public void CraftingMenuSkillsAndShopsByTheSetting()
        {
            Host.TrackOnly("Torch");
            Assert.NotNull(Badge(Slot(Cloth(null), UI)));
            // The same loose cloth gets no badge once its slot is under the crafting menu.
            Assert.Null(Badge(Slot(Cloth(null), Host.Menu.transform)));
            // A skill carrying Linen Cloth's ItemID is not treated as the cloth.
            var skill = new GameObject("Skill").AddComponent<Skill>();
            skill.ItemID = Host.Prefab("Linen Cloth").ItemID;
            Assert.Null(Badge(Slot(skill, UI)));

            // The shop menu is found even while inactive; Show fills it with the wares, and the
            // active ItemDisplay is the cloth's slot.
            ShopMenu shop = UI.GetComponentInChildren<ShopMenu>(true);
            var wares = new GameObject("Wares").AddComponent<ItemContainer>();
            Cloth(wares);
            shop.Show(wares);
            ItemDisplay ware = shop.GetComponentInChildren<ItemDisplay>(false);
            Assert.NotNull(Badge(ware));
            try
            {
                // Turning MarkInShops off must remove the badge from the slot already shown,
                // without showing the shop again; finally turns it back on and hides the shop.
                Plugin.MarkInShops.Value = false;
                Assert.Null(Badge(ware));
            }
            finally
            {
                Plugin.MarkInShops.Value = true;
                shop.gameObject.SetActive(false);
            }
        }

        [Fact]
        public void TwoRecipesAlternateEveryOneAndAHalfSeconds()
        {
            // With two tracked recipes the badge alternates between their icons.
            Host.TrackOnly("Bandages", "Torch");
            IngredientBadge badge = Badge(Slot(Cloth(null), UI));
            Sprite first = Icon(badge);
            // After 80 frames the first icon is still shown, after 100 it must be the other one,
            // and after 200 the icon has switched twice and is back to the first.
            for (int i = 0; i < 80; i++) Engine.RunFrame();
            Assert.Same(first, Icon(badge));
            for (int i = 0; i < 20; i++) Engine.RunFrame();
            Sprite second = Icon(badge);
            for (int i = 0; i < 100; i++) Engine.RunFrame();
            Assert.Same(first, Icon(badge));
            // Both sides are sorted by sprite name, so which recipe shows first does not matter,
            // and the check fails if first and second are the same icon.
            Assert.Equal(new[] { "Bandages", "Torch" }.Select(n => Host.Recipe(n).Results[0].RefItem.ItemIcon).OrderBy(s => s.name),
                new[] { first, second }.OrderBy(s => s.name));
        }

        [Fact]
        public void SettingsMoveAndResizeExistingBadges()
        {
            Host.TrackOnly("Torch");
            var rect = (RectTransform)Badge(Slot(Cloth(null), UI)).transform;
            // By default the badge covers x from 0 to 0.7 and anchors at y 1: the top-left corner
            // at 0.7 of the slot.
            Assert.Equal((0f, 0.7f, 1f), (rect.anchorMin.x, rect.anchorMax.x, rect.anchorMin.y));
            try
            {
                // Bottom-right puts anchorMin.x at 1 - 0.7 = 0.3, anchorMax at (1, 0) and pivot.y
                // at 0, on the existing badge.
                Plugin.BadgeCorner.Value = Corner.BottomRight;
                Assert.Equal(0.3f, rect.anchorMin.x, 4);
                Assert.Equal((1f, 0f, 0f), (rect.anchorMax.x, rect.anchorMax.y, rect.pivot.y));
                // A size of 0.1 reads back as 0.2, so the setting has a lower bound, and the
                // badge's anchorMin.x moves to 1 - 0.2 = 0.8.
                Plugin.BadgeSize.Value = 0.1f;
                Assert.Equal(0.2f, Plugin.BadgeSize.Value);
                Assert.Equal(0.8f, rect.anchorMin.x, 4);
            }
            finally
            {
                Plugin.BadgeCorner.Value = Corner.TopLeft;
                Plugin.BadgeSize.Value = 0.7f;
            }
        }

        [Fact]
        public void WaterContainersFollowWhatIsLeftInThem()
        {
            // A waterskin holding water is badged for Camp Stew.
            Host.TrackOnly("Camp Stew");
            var waterskin = (WaterContainer)Host.Make("Waterskin");
            ItemDisplay slot = Slot(waterskin, UI);
            Assert.NotNull(Badge(slot));
            // Once it is empty, RefreshAll is called before asserting, and the same slot must then
            // lose its badge.
            waterskin.RemainingAmount = 0;
            IngredientBadges.RefreshAll();
            Assert.Null(Badge(slot));
        }
    }
}

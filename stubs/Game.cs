// Stand-in for the game's own classes: items and containers, characters and their inventories,
// recipes, the managers, and the menus and item slots that the plugin patches. Plain but working;
// there is no network, no audio and no crafting itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public struct UID
{
    public UID(string value)
    {
        Value = value;
    }

    public string Value { get; }

    public override string ToString() => Value;
}

public class Recipe
{
    public enum CraftingType { Survival, Cooking }

    public string Name;
    public UID UID;
    public CraftingType CraftingStationType;
    public RecipeIngredient[] Ingredients;
    public ItemReferenceQuantity[] Results;

    public int IngredientCount => Ingredients.Length;

    public static int SortByName(KeyValuePair<int, Recipe> a, KeyValuePair<int, Recipe> b) => string.CompareOrdinal(a.Value.Name, b.Value.Name);
}

public class RecipeIngredient
{
    public enum ActionTypes { AddSpecificIngredient, AddGenericIngredient }

    public ActionTypes ActionType;
    public Item AddedIngredient;
    // The kind of item a generic ingredient takes, such as "Water".
    public string AddedIngredientType;

    public bool Match(Item item)
    {
        if (ActionType == ActionTypes.AddSpecificIngredient) return item.ItemID == AddedIngredient.ItemID;
        // A water container counts only while water is left in it.
        return item.m_kind == AddedIngredientType && !(item is WaterContainer water && water.RemainingAmount <= 0);
    }
}

public class ItemReferenceQuantity
{
    public Item RefItem;
}

public class Item : MonoBehaviour
{
    public int ItemID;
    public string Name;
    public Sprite ItemIcon;
    internal string m_kind;
    internal ItemContainer m_parent;

    public virtual ItemContainer ParentContainer => m_parent;
    // Carried by a character, at any depth.
    public virtual bool IsChildToPlayer => ParentContainer != null && ParentContainer.IsChildToPlayer;

    // Every DLC is owned here.
    public bool GetIsDLCOwned() => true;
}

public class Skill : Item
{
}

public class Weapon : Item
{
}

public class WaterItem : Item
{
}

public class WaterContainer : Item
{
    public int RemainingAmount;
}

public class Bag : Item
{
    public ItemContainer Container { get; private set; }
    public string PreviousOwnerUID { get; set; }

    private void Awake()
    {
        Container = new GameObject("Content").AddComponent<ItemContainer>();
        Container.transform.SetParent(transform, false);
        Container.RefBag = this;
    }

    public void ShowContent(Character character) => character.CharacterUI.ShowLoot(Container);
}

public class ItemContainer : Item
{
    public enum SpecialContainerTypes { None, Equipment, Wardrobe }

    public SpecialContainerTypes SpecialType;
    internal readonly List<Item> m_items = new List<Item>();
    // A character's pouch and equipment.
    internal bool m_carried;

    public Bag RefBag { get; internal set; }
    // A bag's container sits where its bag sits.
    public override ItemContainer ParentContainer => RefBag != null ? RefBag.ParentContainer : base.ParentContainer;
    public override bool IsChildToPlayer => m_carried || base.IsChildToPlayer;

    public void AddItem(Item item)
    {
        item.m_parent?.m_items.Remove(item);
        item.m_parent = this;
        m_items.Add(item);
    }
}

public class PlayerSystem
{
}

public class Character : MonoBehaviour
{
    public UID UID;
    public string Name;
    public CharacterUI CharacterUI;
    public CharacterInventory Inventory;
    // Set for a player's character.
    public PlayerSystem OwnerPlayerSys;
}

public class CharacterInventory
{
    public ItemContainer Pouch = Container("Pouch", true);
    public ItemContainer Equipment = Container("Equipment", true);
    public ItemContainer Stash = Container("Stash", false);
    public CharacterRecipeKnowledge RecipeKnowledge = new CharacterRecipeKnowledge();

    private static ItemContainer Container(string name, bool carried)
    {
        var container = new GameObject(name).AddComponent<ItemContainer>();
        container.m_carried = carried;
        return container;
    }

    public void GenerateItem(Item prefab, int quantity, bool tryToEquip)
    {
        for (int i = 0; i < quantity; i++) Pouch.AddItem(ItemManager.Instance.GenerateItemNetwork(prefab.ItemID));
    }
}

public class CharacterRecipeKnowledge
{
    private readonly HashSet<string> m_learned = new HashSet<string>();

    public bool IsRecipeLearned(UID recipeUID) => m_learned.Contains(recipeUID.Value);

    public void LearnRecipe(Recipe recipe) => m_learned.Add(recipe.UID.Value);
}

public class RecipeManager
{
    internal readonly Dictionary<string, Recipe> m_recipes = new Dictionary<string, Recipe>();

    public static RecipeManager Instance { get; internal set; }

    public IEnumerable<Recipe> GetRecipes(Recipe.CraftingType type, Character character) => m_recipes.Values.Where(r => r.CraftingStationType == type);
}

public class ResourcesPrefabManager
{
    // Item prefabs by item ID.
    internal static readonly Dictionary<string, Item> ITEM_PREFABS = new Dictionary<string, Item>();
}

public class ItemManager
{
    public static ItemManager Instance { get; internal set; }

    // A new item made from that prefab.
    public Item GenerateItemNetwork(int itemID)
    {
        Item prefab = ResourcesPrefabManager.ITEM_PREFABS[itemID.ToString()];
        var item = (Item)new GameObject(prefab.Name).AddComponent(prefab.GetType());
        item.ItemID = prefab.ItemID;
        item.Name = prefab.Name;
        item.ItemIcon = prefab.ItemIcon;
        item.m_kind = prefab.m_kind;
        if (item is WaterContainer water) water.RemainingAmount = ((WaterContainer)prefab).RemainingAmount;
        return item;
    }
}

public class CharacterManager
{
    public static CharacterManager Instance { get; internal set; }

    public Character GetCharacter(string uid) => Resources.FindObjectsOfTypeAll<Character>().FirstOrDefault(c => c.UID.Value == uid);

    public Character GetFirstLocalCharacter() => Resources.FindObjectsOfTypeAll<Character>().FirstOrDefault(c => c.OwnerPlayerSys != null);
}

public class NetworkLevelLoader
{
    public static NetworkLevelLoader Instance { get; internal set; }

    public bool IsOverallLoadingDone { get; internal set; }
}

public class MenuManager
{
    public static MenuManager Instance { get; internal set; }

    public CanvasGroup MasterCanvas { get; internal set; }
}

public static class Global
{
    public static GlobalAudioManager AudioManager { get; internal set; }
}

// There is no audio device: nothing is played.
public class GlobalAudioManager
{
    public enum Sounds { SwitchPannel }

    public void PlaySound(Sounds sound, float delay, float volume, float pitch, float minPitch, float maxPitch)
    {
    }
}

public class CharacterUI : MonoBehaviour
{
    public enum MenuScreens { Inventory, CraftMenu, LootNEquip }

    internal Character m_character;
    private readonly Dictionary<MenuScreens, GameObject> m_screens = new Dictionary<MenuScreens, GameObject>();
    private CraftingMenu m_crafting;
    private ContainerDisplay m_inventory, m_loot;

    private void Awake()
    {
        foreach (MenuScreens screen in Enum.GetValues<MenuScreens>()) m_screens[screen] = Screen(screen.ToString());
        m_crafting = m_screens[MenuScreens.CraftMenu].AddComponent<CraftingMenu>();
        m_inventory = m_screens[MenuScreens.Inventory].AddComponent<ContainerDisplay>();
        m_loot = m_screens[MenuScreens.LootNEquip].AddComponent<ContainerDisplay>();
        Screen("Shop").AddComponent<ShopMenu>();
    }

    // Screens are hidden until shown.
    private GameObject Screen(string name)
    {
        var screen = new GameObject(name, typeof(RectTransform));
        screen.transform.SetParent(transform, false);
        screen.SetActive(false);
        return screen;
    }

    public void ShowMenu(MenuScreens screen)
    {
        m_screens[screen].SetActive(true);
        if (screen == MenuScreens.CraftMenu) m_crafting.Refresh();
        else if (screen == MenuScreens.Inventory) m_inventory.Show(m_character.Inventory.Pouch);
    }

    public void HideMenu(MenuScreens screen, bool instant) => m_screens[screen].SetActive(false);

    internal void ShowLoot(ItemContainer container)
    {
        m_screens[MenuScreens.LootNEquip].SetActive(true);
        m_loot.Show(container);
    }
}

public class CraftingMenu : MonoBehaviour
{
    private List<KeyValuePair<int, Recipe>> m_complexeRecipes = new List<KeyValuePair<int, Recipe>>();
    private List<RecipeDisplay> m_recipeDisplays = new List<RecipeDisplay>();
    private int m_lastRecipeIndex = -1;
    // Set by the game as it crafts, which this stand-in doesn't; the plugin reads and clears it by name.
#pragma warning disable CS0414
    private int m_lastCraftedRecipeIndex = -1;
#pragma warning restore CS0414
    private Transform m_list;
    private Transform m_separator;

    public Character LocalCharacter => GetComponentInParent<CharacterUI>()?.m_character;

    private void Awake()
    {
        m_list = new GameObject("Recipes", typeof(RectTransform)).transform;
        m_list.SetParent(transform, false);
        m_separator = new GameObject("zSeparator", typeof(RectTransform)).transform;
        m_separator.SetParent(m_list, false);
    }

    internal void Refresh() => RefreshAutoRecipe();

    public void OnRecipeSelected(int index, bool force)
    {
        m_lastRecipeIndex = index;
        for (int i = 0; i < m_recipeDisplays.Count; i++) m_recipeDisplays[i].SetHighlight(i == index);
    }

    // The sort's comparer is made with new, so that its ldftn stays in this method's body, and
    // the method is kept out of line, so that every call goes through the plugin's patches.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RefreshAutoRecipe()
    {
        Character character = LocalCharacter;
        m_complexeRecipes.Clear();
        foreach (Recipe recipe in RecipeManager.Instance.GetRecipes(Recipe.CraftingType.Survival, character))
        {
            if (character.Inventory.RecipeKnowledge.IsRecipeLearned(recipe.UID))
                m_complexeRecipes.Add(new KeyValuePair<int, Recipe>(m_complexeRecipes.Count, recipe));
        }
        m_complexeRecipes.Sort(new Comparison<KeyValuePair<int, Recipe>>(Recipe.SortByName));

        while (m_recipeDisplays.Count < m_complexeRecipes.Count) m_recipeDisplays.Add(RecipeDisplay.Create(m_list));
        // Rows in list order: the craftable recipes, the separator, then those missing ingredients.
        var missing = new List<Transform>();
        for (int i = 0; i < m_recipeDisplays.Count; i++)
        {
            m_recipeDisplays[i].gameObject.SetActive(i < m_complexeRecipes.Count);
            if (i >= m_complexeRecipes.Count) continue;
            Recipe recipe = m_complexeRecipes[i].Value;
            m_recipeDisplays[i].Show(recipe);
            if (CanCraft(character.Inventory.Pouch, recipe)) m_recipeDisplays[i].transform.SetAsLastSibling();
            else missing.Add(m_recipeDisplays[i].transform);
        }
        m_separator.SetAsLastSibling();
        foreach (Transform row in missing) row.SetAsLastSibling();
    }

    // Each ingredient takes an item of its own from the pouch.
    private static bool CanCraft(ItemContainer pouch, Recipe recipe)
    {
        var left = new List<Item>(pouch.m_items);
        foreach (RecipeIngredient ingredient in recipe.Ingredients)
        {
            Item match = left.FirstOrDefault(ingredient.Match);
            if (match == null) return false;
            left.Remove(match);
        }
        return true;
    }
}

public class RecipeDisplay : MonoBehaviour
{
    private Image m_imgRecipeResultPreview;

    // -1 while the row has no stored place.
    public int RealSiblingIndex { get; private set; } = -1;

    internal static RecipeDisplay Create(Transform list)
    {
        var row = new GameObject("RecipeDisplay", typeof(RectTransform), typeof(Image), typeof(RecipeDisplay));
        row.transform.SetParent(list, false);
        return row.GetComponent<RecipeDisplay>();
    }

    private void Awake()
    {
        var preview = new GameObject("ResultPreview", typeof(RectTransform), typeof(Image));
        preview.transform.SetParent(transform, false);
        m_imgRecipeResultPreview = preview.GetComponent<Image>();
    }

    internal void Show(Recipe recipe) => m_imgRecipeResultPreview.sprite = recipe.Results[0].RefItem.ItemIcon;

    public void SetHighlight(bool show) => GetComponent<Image>().color = show ? new Color(1f, 0.85f, 0.4f) : Color.white;

    public void ResetRealSiblingIndex()
    {
        if (RealSiblingIndex >= 0) transform.SetSiblingIndex(RealSiblingIndex);
        RealSiblingIndex = -1;
    }
}

// A list of item slots, filled in order; slots are reused, and those left over are cleared and hidden.
public class ItemListDisplay : MonoBehaviour
{
    internal void Show(List<Item> items)
    {
        ItemDisplay[] slots = GetComponentsInChildren<ItemDisplay>(true);
        for (int i = 0; i < Math.Max(slots.Length, items.Count); i++)
        {
            ItemDisplay slot = i < slots.Length ? slots[i] : ItemDisplay.Create(transform);
            slot.gameObject.SetActive(i < items.Count);
            if (i < items.Count) slot.SetReferencedItem(items[i]);
            else slot.Clear();
        }
    }
}

public class ContainerDisplay : ItemListDisplay
{
    public ItemContainer ReferencedContainer { get; private set; }

    internal void Show(ItemContainer container)
    {
        ReferencedContainer = container;
        Show(container.m_items);
    }
}

// A merchant's screen, in the customer's UI.
public class ShopMenu : MonoBehaviour
{
    public void Show(ItemContainer wares)
    {
        gameObject.SetActive(true);
        (GetComponent<ItemListDisplay>() ?? gameObject.AddComponent<ItemListDisplay>()).Show(wares.m_items);
    }
}

public class ItemDisplay : MonoBehaviour
{
    private Image m_imgItemIcon;

    public Item RefItem { get; private set; }
    public Character LocalCharacter => GetComponentInParent<CharacterUI>()?.m_character;
    public ItemListDisplay ParentDisplay => GetComponentInParent<ItemListDisplay>();

    internal static ItemDisplay Create(Transform list)
    {
        var slot = new GameObject("ItemDisplay", typeof(RectTransform), typeof(ItemDisplay));
        slot.transform.SetParent(list, false);
        return slot.GetComponent<ItemDisplay>();
    }

    private void Awake()
    {
        var icon = new GameObject("Icon", typeof(RectTransform), typeof(Image));
        icon.transform.SetParent(transform, false);
        m_imgItemIcon = icon.GetComponent<Image>();
    }

    // Both are patched by the plugin, so they are kept out of line.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetReferencedItem(Item item)
    {
        RefItem = item;
        m_imgItemIcon.sprite = item.ItemIcon;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Clear()
    {
        RefItem = null;
        m_imgItemIcon.sprite = null;
    }
}

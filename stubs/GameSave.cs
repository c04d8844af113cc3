// Stand-in for the game's save, which the host loads after the plugin: the managers, item prefabs
// with blank placeholder icons, survival recipes, and one local character with its UI and inventory.
using UnityEngine;

public static class GameSave
{
    public const string PlayerUID = "kR4nV8wQ2tLm";

    public static void Load()
    {
        Global.AudioManager = new GlobalAudioManager();
        ItemManager.Instance = new ItemManager();
        CharacterManager.Instance = new CharacterManager();

        Item linen = Prefab<Item>(100, "Linen Cloth");
        Item wood = Prefab<Item>(101, "Wood");
        Item scrap = Prefab<Item>(102, "Iron Scrap");
        Item meat = Prefab<Item>(103, "Raw Meat");
        Prefab<WaterItem>(110, "Clean Water").m_kind = "Water";
        var waterskin = Prefab<WaterContainer>(111, "Waterskin");
        waterskin.m_kind = "Water";
        waterskin.RemainingAmount = 3;
        Prefab<Weapon>(300, "Iron Sword");
        Prefab<Bag>(400, "Backpack");

        RecipeManager.Instance = new RecipeManager();
        AddRecipe(Prefab<Item>(200, "Bandages"), Specific(linen), Specific(linen));
        AddRecipe(Prefab<Item>(201, "Camp Stew"), Specific(meat), new RecipeIngredient { ActionType = RecipeIngredient.ActionTypes.AddGenericIngredient, AddedIngredientType = "Water" });
        AddRecipe(Prefab<Item>(202, "Fishing Harpoon"), Specific(scrap), Specific(wood));
        AddRecipe(Prefab<Item>(203, "Torch"), Specific(linen), Specific(wood));

        var canvas = new GameObject("MasterCanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
        MenuManager.Instance = new MenuManager { MasterCanvas = canvas.GetComponent<CanvasGroup>() };
        var player = new GameObject("Player").AddComponent<Character>();
        player.UID = new UID(PlayerUID);
        player.Name = "Wanderer";
        player.OwnerPlayerSys = new PlayerSystem();
        player.Inventory = new CharacterInventory();
        foreach (Recipe recipe in RecipeManager.Instance.m_recipes.Values) player.Inventory.RecipeKnowledge.LearnRecipe(recipe);
        var ui = new GameObject("CharacterUI", typeof(RectTransform), typeof(Canvas), typeof(CharacterUI));
        ui.transform.SetParent(canvas.transform, false);
        player.CharacterUI = ui.GetComponent<CharacterUI>();
        player.CharacterUI.m_character = player;

        NetworkLevelLoader.Instance = new NetworkLevelLoader { IsOverallLoadingDone = true };
    }

    private static T Prefab<T>(int id, string name) where T : Item
    {
        var prefab = new GameObject(name).AddComponent<T>();
        prefab.ItemID = id;
        prefab.Name = name;
        // A blank placeholder icon.
        Sprite icon = Sprite.Create(new Texture2D(64, 64, TextureFormat.RGBA32, false), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, default);
        icon.name = name;
        prefab.ItemIcon = icon;
        ResourcesPrefabManager.ITEM_PREFABS[id.ToString()] = prefab;
        return prefab;
    }

    private static RecipeIngredient Specific(Item item) => new RecipeIngredient { ActionType = RecipeIngredient.ActionTypes.AddSpecificIngredient, AddedIngredient = item };

    private static void AddRecipe(Item result, params RecipeIngredient[] ingredients)
    {
        var recipe = new Recipe
        {
            Name = result.Name,
            UID = new UID("recipe." + result.ItemID),
            CraftingStationType = Recipe.CraftingType.Survival,
            Ingredients = ingredients,
            Results = new[] { new ItemReferenceQuantity { RefItem = result } },
        };
        RecipeManager.Instance.m_recipes[recipe.UID.Value] = recipe;
    }
}

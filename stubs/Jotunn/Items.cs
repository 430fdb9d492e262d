// Stand-in for Jotunn: an item's config and recipe, a custom item that makes its own item prefab (an
// ItemDrop named after the config), the item manager that puts it into ObjectDB, and the prefab
// manager's event, raised by the host once the game's prefabs are there.
using System;
using UnityEngine;

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount) { }
    }

    public class ItemConfig
    {
        public string Name = "", Description = "";
        public RequirementConfig[] Requirements = Array.Empty<RequirementConfig>();
    }
}

namespace Jotunn.Entities
{
    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }

        public CustomItem(string name, bool addZNetView, Configs.ItemConfig itemConfig)
        {
            ItemPrefab = new GameObject(name);
            ItemDrop = ItemPrefab.AddComponent<ItemDrop>();
            ItemDrop.m_itemData.m_shared.m_name = itemConfig.Name;
            ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
        }
    }
}

namespace Jotunn.Managers
{
    public class ItemManager
    {
        public static ItemManager Instance { get; } = new();

        public bool AddItem(Entities.CustomItem customItem)
        {
            ObjectDB.instance.m_items.Add(customItem.ItemPrefab);
            return true;
        }
    }

    public static class PrefabManager
    {
        public static event Action OnVanillaPrefabsAvailable;

        /// <summary>Called by the host once the game's prefabs are loaded.</summary>
        public static void VanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();
    }
}

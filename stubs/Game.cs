// Stand-in for the game that loads the plug-in, which can't be had here: its classes as
// src/Plugin.cs names them, in the global namespace, with only the members that the plug-in calls
// and those the example needs to play the host. The world's shape and items come from the host.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    private readonly Dictionary<string, GameObject> m_itemByName = new Dictionary<string, GameObject>();

    private void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
        UpdateRegisters();
    }

    private void UpdateRegisters()
    {
        m_itemByName.Clear();
        foreach (GameObject item in m_items) m_itemByName[item.name] = item;
    }

    public GameObject GetItemPrefab(string name)
    {
        m_itemByName.TryGetValue(name, out GameObject item);
        return item;
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }
}

public class CraftingStation : MonoBehaviour
{
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_stack = 1;

        public enum ItemType { None, Material, Tool, Trophy, Fish }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            // The name of the ammo that the weapon uses up; empty when it needs none.
            public string m_ammoType = "";
        }
    }
}

// A fixed number of slots, one kind of item each, stacking.
public class Inventory
{
    private readonly int m_slots;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(int slots)
    {
        m_slots = slots;
    }

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_inventory;
    }

    public bool CanAddItem(GameObject prefab, int stack)
    {
        return Find(prefab.name) != null || m_inventory.Count < m_slots;
    }

    public bool AddItem(GameObject prefab, int amount)
    {
        if (!CanAddItem(prefab, amount)) return false;
        ItemDrop.ItemData item = Find(prefab.name);
        if (item == null)
        {
            item = new ItemDrop.ItemData { m_shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared, m_dropPrefab = prefab, m_stack = 0 };
            m_inventory.Add(item);
        }
        // This stub lets a stack grow without limit, so one slot holds any amount of an item. The
        // game's inventory instead caps each stack at the item's maximum stack size and puts the
        // rest in further slots.
        item.m_stack += amount;
        return true;
    }

    private ItemDrop.ItemData Find(string prefab)
    {
        return m_inventory.Find(item => item.m_dropPrefab.name == prefab);
    }
}

public class Skills
{
    public enum SkillType { None, Fishing }
}

public class Character : MonoBehaviour
{
    public float m_health = 100f;

    public bool IsDead()
    {
        return m_health <= 0f;
    }

    public Vector3 GetLookDir()
    {
        return transform.forward;
    }

    // In the water when its level is above the feet.
    public bool InWater()
    {
        WaterVolume volume = null;
        return Floating.GetWaterLevel(transform.position, ref volume) > transform.position.y;
    }
}

public class Humanoid : Character
{
    public ItemDrop.ItemData RightItem;
    public Inventory m_inventory = new Inventory(8);

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    public bool StartAttack(Character target, bool secondaryAttack)
    {
        if (RightItem == null) return false;
        Attack attack = new Attack { m_character = this, m_weapon = RightItem };
        return attack.Start();
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public float m_stamina = 100f;
    public float m_walkSpeed = 4f;
    private readonly Dictionary<Skills.SkillType, float> m_skills = new Dictionary<Skills.SkillType, float>();

    public bool HaveStamina(float amount)
    {
        return m_stamina >= amount;
    }

    public void UseStamina(float amount)
    {
        m_stamina = Math.Max(0f, m_stamina - amount);
    }

    public void RaiseSkill(Skills.SkillType skill, float value)
    {
        m_skills.TryGetValue(skill, out float level);
        m_skills[skill] = level + value;
    }

    // The level over 100.
    public float GetSkillFactor(Skills.SkillType skill)
    {
        m_skills.TryGetValue(skill, out float level);
        return level / 100f;
    }

    private bool TakeInput()
    {
        return !Console.IsVisible() && !InventoryGui.IsVisible();
    }

    private void Update()
    {
        if (!TakeInput()) return;
        if (ZInput.GetButton("Forward"))
        {
            Vector3 passo = transform.position + transform.forward * (m_walkSpeed * Time.deltaTime);
            passo.y = ZoneSystem.instance.GetGroundHeight(passo);
            transform.position = passo;
        }
        if (ZInput.GetButtonDown("Attack")) StartAttack(null, false);
    }

    public void GetAvailableRecipes(ref List<Recipe> available)
    {
        available.Clear();
        foreach (Recipe recipe in ObjectDB.instance.m_recipes)
            if (recipe.m_enabled && recipe.m_item != null) available.Add(recipe);
    }
}

public class Attack
{
    public Humanoid m_character;
    public ItemDrop.ItemData m_weapon;

    public bool Start()
    {
        if (!HaveAmmo()) return false;
        System.Console.WriteLine("[Attack] " + Localization.instance.Localize(m_weapon.m_shared.m_name));
        return true;
    }

    private bool HaveAmmo()
    {
        string ammo = m_weapon.m_shared.m_ammoType;
        if (string.IsNullOrEmpty(ammo)) return true;
        foreach (ItemDrop.ItemData item in m_character.GetInventory().GetAllItems())
            if (item.m_shared.m_name == ammo) return true;
        MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_outof " + ammo), 0, null, false, false);
        return false;
    }
}

// Buttons and keys held this frame and the last one, set by the host.
public static class ZInput
{
    private static HashSet<string> s_buttons = new HashSet<string>();
    private static HashSet<string> s_buttonsBefore = new HashSet<string>();
    private static HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
    private static HashSet<KeyCode> s_keysBefore = new HashSet<KeyCode>();
    private static Vector2 s_mouseDelta;

    // The host's step to the next frame, with what is held in it.
    public static void NextFrame(IEnumerable<string> buttons, IEnumerable<KeyCode> keys, Vector2 mouseDelta)
    {
        s_buttonsBefore = s_buttons;
        s_keysBefore = s_keys;
        s_buttons = new HashSet<string>(buttons);
        s_keys = new HashSet<KeyCode>(keys);
        s_mouseDelta = mouseDelta;
    }

    public static bool GetButton(string name) { return s_buttons.Contains(name); }
    public static bool GetButtonDown(string name) { return s_buttons.Contains(name) && !s_buttonsBefore.Contains(name); }
    public static bool GetButtonUp(string name) { return !s_buttons.Contains(name) && s_buttonsBefore.Contains(name); }

    // Mouse button 0 is the "Attack" button.
    public static bool GetMouseButton(int button) { return button == 0 && GetButton("Attack"); }
    public static bool GetMouseButtonDown(int button) { return button == 0 && GetButtonDown("Attack"); }
    public static bool GetMouseButtonUp(int button) { return button == 0 && GetButtonUp("Attack"); }

    public static bool GetKeyDown(KeyCode key, bool logWarning = true)
    {
        return s_keys.Contains(key) && !s_keysBefore.Contains(key);
    }

    public static Vector2 GetMouseDelta()
    {
        return s_mouseDelta;
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake()
    {
        instance = this;
    }

    // One degree of turn a unit of mouse movement, for the camera and the local player.
    private void Update()
    {
        Quaternion giro = Quaternion.Euler(0f, ZInput.GetMouseDelta().x, 0f);
        transform.rotation = giro * transform.rotation;
        if (Player.m_localPlayer != null) Player.m_localPlayer.transform.rotation = giro * Player.m_localPlayer.transform.rotation;
    }
}

public enum LiquidType { Water, Tar }

// A liquid over an area of the ground (x and z), up to its surface level.
public class WaterVolume : MonoBehaviour
{
    public Rect m_area;
    public float m_surface;
    public LiquidType m_liquidType = LiquidType.Water;

    public LiquidType GetLiquidType()
    {
        return m_liquidType;
    }
}

public class Floating : MonoBehaviour
{
    // The level of the volume over the point, or a very low level and no volume where there is none.
    public static float GetWaterLevel(Vector3 point, ref WaterVolume previous)
    {
        foreach (GameObject objeto in GameObject.live)
        {
            WaterVolume volume = objeto.GetComponent<WaterVolume>();
            if (volume == null) continue;
            Rect area = volume.m_area;
            if (point.x < area.x || point.x > area.x + area.width || point.z < area.y || point.z > area.y + area.height) continue;
            previous = volume;
            return volume.m_surface;
        }
        previous = null;
        return -10000f;
    }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    // The world's ground height at a point, set by the host that builds the world.
    public Func<Vector3, float> m_ground;

    private void Awake()
    {
        instance = this;
    }

    public float GetGroundHeight(Vector3 point)
    {
        return m_ground(point);
    }
}

public class Heightmap : MonoBehaviour
{
    public enum Biome { None, Meadows, Ocean }

    // Ocean where the ground lies 4 or more under the water.
    public static Biome FindBiome(Vector3 point)
    {
        WaterVolume volume = null;
        float nivel = Floating.GetWaterLevel(point, ref volume);
        return ZoneSystem.instance.GetGroundHeight(point) <= nivel - 4f ? Biome.Ocean : Biome.Meadows;
    }
}

public class Console : MonoBehaviour
{
    // Opened and closed by the host.
    public static bool m_visible;

    public static bool IsVisible()
    {
        return m_visible;
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    private bool m_visible;
    // The crafting tab's recipes, in the order shown.
    public List<Recipe> m_recipeList = new List<Recipe>();

    private void Awake()
    {
        instance = this;
    }

    public static bool IsVisible()
    {
        return instance != null && instance.m_visible;
    }

    public void Show()
    {
        m_visible = true;
        List<Recipe> recipes = new List<Recipe>();
        Player.m_localPlayer.GetAvailableRecipes(ref recipes);
        UpdateRecipeList(recipes);
    }

    public void Hide()
    {
        m_visible = false;
    }

    private void UpdateRecipeList(List<Recipe> recipes)
    {
        m_recipeList = new List<Recipe>(recipes);
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    public readonly List<string> m_messages = new List<string>();

    private void Awake()
    {
        instance = this;
    }

    // The amount, icon and both flags change nothing on this screen.
    public void ShowMessage(MessageType type, string text, int amount, Sprite icon, bool now, bool keep)
    {
        string linha = "[" + type + "] " + text;
        m_messages.Add(linha);
        System.Console.WriteLine(linha);
    }
}

public class Localization
{
    public static Localization instance;

    // Each $token's text, filled by the world.
    public readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(\w+)", achado => m_words.TryGetValue(achado.Groups[1].Value, out string palavra) ? palavra : achado.Value);
    }
}

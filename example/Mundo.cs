// The host's part: builds a small world on a coast, loads the plug-in as BepInEx does and steps
// frames at 60 per second from typed commands. The tests build their worlds here too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using HarmonyLib;
using MonstrosDoRio;
using UnityEngine;

/// <summary>
/// Every instance resets the shared statics (GameObject.live, GUI.drawn, Time, the Harmony patches,
/// the console flag), so only the newest world is valid and an older Mundo must not be driven after
/// a new one is built.
/// </summary>
public class Mundo
{
    /// <summary>
    /// One frame's length: Time.deltaTime is set to it and Time.time grows by it in each Quadro, so
    /// n seconds of commands is Math.Round(n * 60) frames.
    /// </summary>
    public const float Passo = 1f / 60f;
    /// <summary>
    /// Pescando compares drawn texts against this exact wording to tell that the wait phase is on
    /// screen, so it must match what the plug-in draws word for word.
    /// </summary>
    private const string TextoEspera = "A boia esta na agua. Espera morder.";
    // What "fill" puts into the free slots of the bag: nothing that can be caught.
    private static readonly string[] Enchimento = { "Wood", "Resin", "Hammer", "Torch", "FishCooked", "FishingBait" };

    /// <summary>
    /// menu holds the prefabs and recipes as built here, and db is filled from it by CopyOtherDB;
    /// tests that change menu copy it into db again.
    /// </summary>
    public readonly ObjectDB menu, db;
    public readonly CraftingStation bancada;
    public readonly Player jogador;
    private readonly GameObject gerente, camera, mao;
    /// <summary>
    /// The rod model under the hand, made by the first Equipar and dropped by Desequipar; null
    /// while no model is attached.
    /// </summary>
    private GameObject vara;

    public Mundo(int? semente = null)
    {
        // A new scene each time, as the tests build one world after another in one process. The
        // patches of the last plug-in go with it.
        GameObject.live.Clear();
        GUI.drawn.Clear();
        new Harmony("renrivo.MonstrosDoRio").UnpatchAll("renrivo.MonstrosDoRio");
        global::Console.m_visible = false;
        // With no seed the generator carries on from wherever the last seeded world left it, so
        // only seeded worlds repeat their draws.
        if (semente.HasValue) UnityEngine.Random.InitState(semente.Value);
        Time.time = 0f;
        Time.deltaTime = Passo;
        Localization.instance = new Localization();
        // The game's out-of-ammo text, which the disabled-plug-in test expects to see followed by
        // the bait's name.
        Localization.instance.m_words["msg_outof"] = "Acabou:";
        new GameObject("MessageHud").AddComponent<MessageHud>();
        new GameObject("InventoryGui").AddComponent<InventoryGui>();

        // The coast: land up to z = -2, then the sea bed falls half a unit a unit, so the sea is
        // shallow by the shore and ocean (4 under the water) from z = 8. Left of the player lies a
        // tar pit.
        ZoneSystem zona = new GameObject("ZoneSystem").AddComponent<ZoneSystem>();
        // Worked heights: at z = -5 the player's ground is 1; at z = 0 it is 1 - 2 * 0.5 = 0,
        // level with the sea; at z = 4 it is 1 - 6 * 0.5 = -2. Inside the tar box the ground is
        // held at 0.5, under the tar surface at 0.8.
        zona.m_ground = p => NoPiche(p) ? 0.5f : p.z <= -2f ? 1f : 1f - (p.z + 2f) * 0.5f;
        // Rect is (x, y, width, height) with y read as z: the sea spans x -100 to 100 and z 0 to
        // 100, and the tar spans x -14 to -4 and z -8 to -2, the same box that NoPiche tests.
        Liquido("Mar", new Rect(-100f, 0f, 200f, 100f), 0f, LiquidType.Water);
        Liquido("Piche", new Rect(-14f, -8f, 10f, 6f), 0.8f, LiquidType.Tar);

        menu = new GameObject("ObjectDB_menu").AddComponent<ObjectDB>();
        // The rod's ammo type is the bait's name token, which ties the rod to FishingBait as its
        // ammo.
        Item("FishingRod", "Vara de pescar", ItemDrop.ItemData.ItemType.Tool).m_itemData.m_shared.m_ammoType = "$item_fishingbait";
        Item("FishingBait", "Isca de pesca", ItemDrop.ItemData.ItemType.Fish);
        Item("Wood", "Madeira", ItemDrop.ItemData.ItemType.Material);
        Item("Resin", "Resina", ItemDrop.ItemData.ItemType.Material);
        Item("Hammer", "Martelo", ItemDrop.ItemData.ItemType.Tool);
        Item("Torch", "Tocha", ItemDrop.ItemData.ItemType.Tool);
        Item("FishRaw", "Peixe cru", ItemDrop.ItemData.ItemType.Fish);
        Item("Fish2", "Lucio", ItemDrop.ItemData.ItemType.Fish);
        Item("FishCooked", "Peixe assado", ItemDrop.ItemData.ItemType.Fish);
        Item("SerpentMeat", "Carne de serpente", ItemDrop.ItemData.ItemType.Material);
        Item("SerpentScale", "Escama de serpente", ItemDrop.ItemData.ItemType.Material);
        Item("TrophySerpent", "Trofeu de serpente", ItemDrop.ItemData.ItemType.Trophy);
        Item("Chitin", "Quitina", ItemDrop.ItemData.ItemType.Material);
        Item("NeckTail", "Rabo de neck", ItemDrop.ItemData.ItemType.Material);
        Item("Bloodbag", "Bolsa de sangue", ItemDrop.ItemData.ItemType.Material);
        Item("Leech", "Sanguessuga", ItemDrop.ItemData.ItemType.Material);

        bancada = new GameObject("piece_workbench").AddComponent<CraftingStation>();
        menu.m_recipes.Add(NovaReceita("Hammer", bancada, "Wood", 3));
        menu.m_recipes.Add(NovaReceita("Torch", bancada, "Resin", 1));
        db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
        // This copy runs before the plug-in is added at the end of the constructor, and the old
        // patches were just removed, so no patch touches it.
        db.CopyOtherDB(menu);

        // The player on the shore facing the sea, with the rod in a small bag.
        GameObject corpo = new GameObject("Player");
        corpo.transform.position = new Vector3(0f, 1f, -5f);
        jogador = corpo.AddComponent<Player>();
        Player.m_localPlayer = jogador;
        // Six slots: after "fill" the full-bag test expects exactly six items here, leaving no
        // room for a catch.
        jogador.m_inventory = new Inventory(6);
        jogador.m_inventory.AddItem(Prefab("FishingRod"), 1);
        mao = new GameObject("RightHand");
        mao.transform.parent = corpo.transform;
        mao.transform.localPosition = new Vector3(0.3f, 1.2f, 0.3f);
        camera = new GameObject("GameCamera");
        camera.AddComponent<GameCamera>();

        // The plug-in is added last, so when its Awake runs everything built above already exists.
        gerente = new GameObject("BepInEx_Manager");
        gerente.AddComponent<Plugin>();
    }

    private static bool NoPiche(Vector3 p)
    {
        // Edges are included, so a point exactly on x = -4 or z = -2 still counts as tar.
        return p.x >= -14f && p.x <= -4f && p.z >= -8f && p.z <= -2f;
    }

    private static void Liquido(string nome, Rect area, float nivel, LiquidType tipo)
    {
        WaterVolume volume = new GameObject(nome).AddComponent<WaterVolume>();
        volume.m_area = area;
        volume.m_surface = nivel;
        volume.m_liquidType = tipo;
    }

    /// <summary>
    /// Names each prefab by the token "$item_" plus its lower-cased prefab name and maps that token
    /// to the display name, so "FishRaw" localises to "Peixe cru". The drop prefab points back at
    /// the item's own object, which is how bag items are matched by prefab name.
    /// </summary>
    private ItemDrop Item(string prefab, string nome, ItemDrop.ItemData.ItemType tipo)
    {
        GameObject objeto = new GameObject(prefab);
        ItemDrop item = objeto.AddComponent<ItemDrop>();
        string token = "item_" + prefab.ToLowerInvariant();
        item.m_itemData.m_shared.m_name = "$" + token;
        item.m_itemData.m_shared.m_itemType = tipo;
        item.m_itemData.m_dropPrefab = objeto;
        Localization.instance.m_words[token] = nome;
        menu.m_items.Add(objeto);
        return item;
    }

    /// <summary>
    /// Searches menu only, by object name, and returns null when the prefab is absent, for example
    /// after a test removes it.
    /// </summary>
    public GameObject Prefab(string nome)
    {
        return menu.m_items.Find(objeto => objeto.name == nome);
    }

    /// <summary>
    /// Builds a recipe with a single ingredient. For example, ("Hammer", bancada, "Wood", 3) gives
    /// Recipe_Hammer, needing 3 Madeira at the workbench. Both prefab names must already be in
    /// menu.
    /// </summary>
    public Recipe NovaReceita(string prefab, CraftingStation estacao, string material, int qtd)
    {
        Recipe receita = ScriptableObject.CreateInstance<Recipe>();
        receita.name = "Recipe_" + prefab;
        receita.m_item = Prefab(prefab).GetComponent<ItemDrop>();
        receita.m_craftingStation = estacao;
        receita.m_resources = new[] { new Piece.Requirement { m_resItem = Prefab(material).GetComponent<ItemDrop>(), m_amount = qtd } };
        return receita;
    }

    /// <summary>
    /// One frame: the input held in it, the Update of player, camera and plug-in, then OnGUI into a
    /// cleared screen.
    /// </summary>
    public void Quadro(bool ataque, bool frente = false, bool esc = false, float giro = 0f)
    {
        List<string> botoes = new List<string>();
        if (ataque) botoes.Add("Attack");
        if (frente) botoes.Add("Forward");
        // The press lasts for this frame only, and giro goes in as the x of the mouse delta.
        ZInput.NextFrame(botoes, esc ? new[] { KeyCode.Escape } : new KeyCode[0], new Vector2(giro, 0f));
        // Time advances before any Update, so the first frame of a new world runs at time 1/60.
        Time.time += Passo;
        jogador.gameObject.SendMessage("Update");
        camera.SendMessage("Update");
        gerente.SendMessage("Update");
        // Clearing right before OnGUI leaves GUI.drawn holding only this frame's drawing, which is
        // what Tela, Pescando and Recolher read.
        GUI.drawn.Clear();
        gerente.SendMessage("OnGUI");
    }

    private void Quadros(float segundos, bool ataque, bool frente = false)
    {
        // Example: 2.1 s gives 126 frames. Zero or negative seconds gives no frames.
        for (int i = 0; i < Math.Round(segundos * 60f); i++) Quadro(ataque, frente);
    }

    public List<string> Tela()
    {
        // Only the texts, in drawing order; colour boxes have null text and are left out.
        return GUI.drawn.Where(d => d.text != null).Select(d => d.text).ToList();
    }

    // A line is out while the wait, the bite or the bar is drawn.
    private bool Pescando()
    {
        // Any colour box counts, so the bar phase is recognised by its boxes, while the wait and
        // bite phases are recognised by their texts.
        return GUI.drawn.Any(d => d.text == null || d.text == TextoEspera || d.text == "!");
    }

    /// <summary>
    /// Plays from the screen alone: holds until the bar is drawn, so the bite is hooked at once,
    /// then while the fish box is above the middle of the bar box.
    /// </summary>
    private void Recolher(float segundos)
    {
        // The loop stops early once no line is out, so a catch or an escape ends it before the
        // time runs out. A released frame follows either way, so the button is not left held.
        for (int i = 0; i < Math.Round(segundos * 60f) && Pescando(); i++)
        {
            List<Rect> caixas = GUI.drawn.Where(d => d.text == null).Select(d => d.rect).ToList();
            bool segura = true;
            if (caixas.Count > 0)
            {
                // The fish is the last box drawn, the bar the third from last.
                Rect peixe = caixas[caixas.Count - 1], barra = caixas[caixas.Count - 3];
                // Screen y grows downward, so a smaller centre means higher. Example: fish at y
                // 100, height 20 (centre 110) and bar at y 90, height 60 (centre 120) gives a
                // hold. This assumes at least three boxes whenever any is drawn; the bar phase
                // draws seven.
                segura = peixe.y + peixe.height * 0.5f < barra.y + barra.height * 0.5f;
            }
            Quadro(segura);
        }
        Quadro(false);
    }

    private string Nome(ItemDrop item)
    {
        return Localization.instance.Localize(item.m_itemData.m_shared.m_name);
    }

    private void Equipar()
    {
        // The rod is found by its drop prefab's name. With no rod in the bag, RightItem is left as
        // it was.
        ItemDrop.ItemData item = jogador.GetInventory().GetAllItems().Find(i => i.m_dropPrefab.name == "FishingRod");
        if (item == null)
        {
            System.Console.WriteLine("Sem vara na bolsa.");
            return;
        }
        jogador.RightItem = item;
        // Equipping again keeps the existing model instead of adding a second tip.
        if (vara != null) return;
        // The rod model under the hand, its tip at the end.
        vara = new GameObject("FishingRod_attach");
        vara.transform.parent = mao.transform;
        GameObject ponta = new GameObject("_RodTop");
        ponta.transform.parent = vara.transform;
        // The tip sits 1.2 up and 1.2 ahead of the rod's origin. The tests find it by the name
        // _RodTop.
        ponta.transform.localPosition = new Vector3(0f, 1.2f, 1.2f);
    }

    private void Desequipar()
    {
        jogador.RightItem = null;
        if (vara != null) UnityEngine.Object.Destroy(vara);
        vara = null;
    }

    private void Olhar()
    {
        // These are the names of the plug-in's float, line and jump objects; each one missing from
        // the scene prints as "nenhuma" or "nenhum".
        GameObject boia = GameObject.Find("BoiaMonstros");
        GameObject linha = GameObject.Find("LinhaMonstros");
        GameObject pulo = GameObject.Find("PuloMonstros");
        System.Console.WriteLine("Jogador: " + jogador.transform.position + " olhando " + camera.transform.forward);
        System.Console.WriteLine("Boia: " + (boia == null ? "nenhuma" : boia.transform.position.ToString()));
        LineRenderer pontos = linha == null ? null : linha.GetComponent<LineRenderer>();
        System.Console.WriteLine("Linha: " + (pontos == null ? "nenhuma" : pontos.GetPosition(0) + " ate " + pontos.GetPosition(pontos.positionCount - 1)));
        System.Console.WriteLine("Peixe pulando: " + (pulo == null ? "nenhum" : pulo.transform.position.ToString()));
        // The tilt is the rod's local angle from rest, printed with one decimal in invariant
        // culture.
        if (vara != null) System.Console.WriteLine("Vara inclinada " + Quaternion.Angle(Quaternion.identity, vara.transform.localRotation).ToString("F1", CultureInfo.InvariantCulture) + " graus");
    }

    private void Inventario()
    {
        // This toggles: a second call only hides. Opening prints each recipe in the list the GUI
        // filled, with its station and each ingredient's amount.
        if (InventoryGui.IsVisible())
        {
            InventoryGui.instance.Hide();
            return;
        }
        InventoryGui.instance.Show();
        foreach (Recipe receita in InventoryGui.instance.m_recipeList)
        {
            string estacao = receita.m_craftingStation == null ? "sem estacao" : receita.m_craftingStation.name;
            string custo = string.Join(", ", receita.m_resources.Select(r => Nome(r.m_resItem) + " " + r.m_amount));
            System.Console.WriteLine("Producao: " + Nome(receita.m_item) + " em " + estacao + ": " + custo);
        }
    }

    public void Executar(string linha)
    {
        // Empty entries are dropped, so "wait   1" still splits into two parts.
        string[] partes = linha.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (partes.Length == 0) return;
        float n = 0f;
        // A command is either a verb alone or a verb with one invariant-culture number: "wait 1.5"
        // parses, while "wait 1,5" and "wait 1 2" are rejected. A verb alone leaves n at 0, so a
        // bare "wait" runs no frames.
        if (partes.Length > 2 || partes.Length == 2 && !float.TryParse(partes[1], NumberStyles.Float, CultureInfo.InvariantCulture, out n))
        {
            System.Console.WriteLine("Comando desconhecido: " + linha);
            return;
        }

        Inventory bolsa = jogador.GetInventory();
        switch (partes[0])
        {
            case "wait": Quadros(n, false); break;
            // hold, click and esc end with a released frame, so the press does not carry into the
            // next command.
            case "hold": Quadros(n, true); Quadro(false); break;
            case "click": Quadro(true); Quadro(false); break;
            case "reel": Recolher(n); break;
            case "esc": Quadro(false, esc: true); Quadro(false); break;
            case "walk": Quadros(n, false, true); break;
            // This is one frame with a mouse delta of n on x; the camera reads it in its Update.
            case "turn": Quadro(false, giro: n); break;
            case "equip": Equipar(); Quadro(false); break;
            case "unequip": Desequipar(); Quadro(false); break;
            case "inventory": Inventario(); Quadro(false); break;
            case "console": global::Console.m_visible = !global::Console.m_visible; Quadro(false); break;
            // Stamina is set without running a frame, so the next command's frames are the first
            // to see it.
            case "stamina": jogador.m_stamina = n; break;
            case "die": jogador.m_health = 0f; Quadro(false); break;
            case "look": Olhar(); break;
            case "bag":
                foreach (ItemDrop.ItemData item in bolsa.GetAllItems())
                    System.Console.WriteLine("Bolsa: " + Localization.instance.Localize(item.m_shared.m_name) + " x" + item.m_stack);
                break;
            case "fill":
                // Each missing prefab is added once; whether it fits is left to AddItem.
                foreach (string prefab in Enchimento)
                    if (!bolsa.GetAllItems().Exists(i => i.m_dropPrefab.name == prefab)) bolsa.AddItem(Prefab(prefab), 1);
                break;
            default:
                // An unknown verb returns before the screen is echoed.
                System.Console.WriteLine("Comando desconhecido: " + linha);
                return;
        }
        // Echoes the texts of the last frame drawn; the tests count these lines through the
        // captured console.
        foreach (string texto in Tela()) System.Console.WriteLine("[Tela] " + texto);
    }
}

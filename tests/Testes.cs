// The jobs of the plug-in, played through the example's world as its host.
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using MonstrosDoRio;
using UnityEngine;
using Xunit;

// The hosts are static, so one world at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds its own Mundo and checks both the game state and what reached the console;
/// xUnit makes a new instance for every test, so each capture starts empty.
/// </summary>
public class Testes : IDisposable
{
    /// <summary>
    /// Console output goes into saida for the length of the test and is restored in Dispose, so
    /// Vezes sees only this test's lines.
    /// </summary>
    private readonly StringWriter saida = new StringWriter();
    private readonly TextWriter antes = System.Console.Out;

    public Testes()
    {
        System.Console.SetOut(saida);
    }

    public void Dispose()
    {
        System.Console.SetOut(antes);
    }

    private int Vezes(string texto)
    {
        // This counts lines, not occurrences: a line holding the text twice counts once.
        return saida.ToString().Split('\n').Count(l => l.Contains(texto));
    }

    /// <summary>
    /// Returns a world with the rod equipped and one cast made, seeded with 1 by default so the
    /// draw repeats.
    /// </summary>
    private static Mundo Pescando(int semente = 1)
    {
        Mundo mundo = new Mundo(semente);
        mundo.Executar("equip");
        mundo.Executar("click");
        return mundo;
    }

    private static void Arremessar(Mundo mundo, int vezes)
    {
        // Each round casts and then reels in with Escape, so every cast makes a fresh draw;
        // stamina must cover all the casts.
        for (int i = 0; i < vezes; i++)
        {
            mundo.Executar("click");
            mundo.Executar("esc");
        }
    }

    private static void AteMorder(Mundo mundo)
    {
        // Waits at most 300 frames (five seconds) for the bite mark, and the assert fails the test
        // if none came.
        for (int i = 0; i < 300 && !mundo.Tela().Contains("!"); i++) mundo.Quadro(false);
        Assert.Contains("!", mundo.Tela());
    }

    private static int ReceitasDaVara(ObjectDB db)
    {
        return db.m_recipes.Count(r => r.m_item.name == "FishingRod");
    }

    private static bool CenaVazia()
    {
        // True only when none of the float, line and jump objects is still alive.
        return GameObject.Find("BoiaMonstros") == null && GameObject.Find("LinhaMonstros") == null && GameObject.Find("PuloMonstros") == null;
    }

    [Fact]
    public void Carrega_PatchesEVersaoNoLog()
    {
        new Mundo();

        string[] patches = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n).ToArray();
        // The list is sorted by type and method, so the plug-in must patch exactly these nine
        // methods, no more and no fewer.
        Assert.Equal(new[] { "Attack.HaveAmmo", "Attack.Start", "Humanoid.StartAttack", "InventoryGui.UpdateRecipeList", "ObjectDB.Awake", "ObjectDB.CopyOtherDB", "Player.GetAvailableRecipes", "Player.TakeInput", "ZInput.GetMouseDelta" }, patches);
        Assert.Equal(1, Vezes("[Info   :Monstros do Rio] Monstros do Rio 1.0.5"));
    }

    [Fact]
    public void Receita_NaBancadaUmaVezPorMaisQueSeCopie()
    {
        Mundo mundo = new Mundo();
        // Two more copies into db, and one from db into a third database, must still leave a
        // single rod recipe in db.
        mundo.db.CopyOtherDB(mundo.menu);
        mundo.db.CopyOtherDB(mundo.menu);
        new GameObject("ObjectDB_outro").AddComponent<ObjectDB>().CopyOtherDB(mundo.db);

        Recipe receita = ObjectDB.instance.m_recipes.Single(r => r.m_item.name == "FishingRod");
        Assert.Same(mundo.bancada, receita.m_craftingStation);
        Assert.Equal("Wood 8, Resin 4", string.Join(", ", receita.m_resources.Select(c => c.m_resItem.name + " " + c.m_amount)));
        Assert.Equal(1, ReceitasDaVara(mundo.db));
    }

    [Fact]
    public void Receita_DoJogoReaproveitada()
    {
        Mundo mundo = new Mundo();
        // A disabled rod recipe already in the game's data must be reused: after the copy it is
        // the plug-in's recipe, switched on, and no second one is added.
        Recipe doJogo = mundo.NovaReceita("FishingRod", mundo.bancada, "Wood", 5);
        doJogo.m_enabled = false;
        mundo.menu.m_recipes.Add(doJogo);
        mundo.db.CopyOtherDB(mundo.menu);

        Assert.Equal(1, ReceitasDaVara(mundo.db));
        Assert.Same(doJogo, Plugin.Receita);
        Assert.True(doJogo.m_enabled);
    }

    [Fact]
    public void Lista_VaraNoTopoDaAba()
    {
        Mundo mundo = new Mundo();
        mundo.Executar("inventory");

        Assert.Equal(new[] { "FishingRod", "Hammer", "Torch" }, InventoryGui.instance.m_recipeList.Select(r => r.m_item.name));
        Assert.Equal(1, Vezes("Vara de pescar entrou no topo da producao"));
    }

    [Fact]
    public void Lista_InseridaComABancadaConhecidaOuDeixadaComoEstava()
    {
        Mundo mundo = new Mundo();
        CraftingStation forja = new GameObject("forge").AddComponent<CraftingStation>();

        var lista = new System.Collections.Generic.List<Recipe> { mundo.NovaReceita("Wood", forja, "Resin", 1), mundo.NovaReceita("Torch", forja, "Resin", 1) };
        Plugin.ColocarNaLista(lista);
        // The rod goes first, on the station of the other recipes, which is the forge here.
        Assert.Equal(new[] { "FishingRod", "Wood", "Torch" }, lista.Select(r => r.m_item.name));
        Assert.Same(forja, lista[0].m_craftingStation);

        var semBancada = new System.Collections.Generic.List<Recipe> { mundo.NovaReceita("Wood", forja, "Resin", 1) };
        Plugin.ColocarNaLista(semBancada);
        // With a single forge recipe, the list must stay as it was.
        Assert.Equal(new[] { "Wood" }, semBancada.Select(r => r.m_item.name));
    }

    [Fact]
    public void Dica_MostradaUmaVez()
    {
        Mundo mundo = new Mundo();
        mundo.Executar("wait 1");
        // The second copy runs between the two waits, yet the hint must still show only once.
        mundo.db.CopyOtherDB(mundo.menu);
        mundo.Executar("wait 1");

        Assert.Equal(1, Vezes("[Center] Vara de pescar no topo da Producao."));
    }

    [Fact]
    public void Arremesso_NoMarGastaFolegoEPoeABoia()
    {
        Mundo mundo = Pescando();

        Assert.Equal(new[] { "A boia esta na agua. Espera morder." }, mundo.Tela());
        // A cast takes 5 from the starting 100 stamina.
        Assert.Equal(95f, mundo.jogador.m_stamina);
        Vector3 boia = GameObject.Find("BoiaMonstros").transform.position;
        // The farthest reach, 14.6 ahead, on the water.
        Assert.Equal(9.6f, boia.z, 2);
        Assert.InRange(boia.y, -0.2f, 0.1f);
    }

    [Fact]
    public void Arremesso_ErrosSemAguaNoPicheSemFolego()
    {
        Mundo mundo = new Mundo();
        mundo.Executar("equip");
        // Turning 180 faces inland, and a further 90 faces the tar pit on the left; both count as
        // no water, so the message shows twice.
        mundo.Executar("turn 180");
        mundo.Executar("click");
        mundo.Executar("turn 90");
        mundo.Executar("click");
        Assert.Equal(2, Vezes("[Center] Nao tem agua ai. Olha pra agua e solta o ataque."));

        mundo.Executar("turn 90");
        // Back facing the sea with 4 stamina, below the 5 a cast costs: the cast is refused,
        // stamina is unchanged and nothing is drawn.
        mundo.Executar("stamina 4");
        mundo.Executar("click");
        Assert.Equal(1, Vezes("[Center] Sem folego pra arremessar."));
        Assert.Equal(4f, mundo.jogador.m_stamina);
        Assert.Empty(mundo.Tela());
    }

    [Fact]
    public void Sorteio_OceanoTemMaisSerpenteQueAguaRasa()
    {
        Mundo mundo = new Mundo(5);
        // This is enough stamina for all 600 casts at 5 each.
        mundo.Executar("stamina 100000");
        mundo.Executar("equip");
        Arremessar(mundo, 300);
        int oceano = Vezes("Arremessou Serpente marinha");

        // Four units back from the shore, the cast reaches only shallow water.
        mundo.Executar("turn 180");
        mundo.Executar("walk 1");
        mundo.Executar("turn 180");
        // From z = -9 the float lands at z = 5.6 instead of 9.6.
        Arremessar(mundo, 300);
        int raso = Vezes("Arremessou Serpente marinha") - oceano;

        // Expected: 21.6% in the ocean, 10.6% inland.
        Assert.Equal(600, Vezes("Arremessou "));
        // The expected counts are 300 × 21.6% ≈ 65 and 300 × 10.6% ≈ 32, each inside its range.
        Assert.InRange(oceano, 45, 85);
        Assert.InRange(raso, 15, 45);
    }

    [Fact]
    public void Sorteio_FaixaSemItemCaiNaProxima()
    {
        Mundo mundo = new Mundo(5);
        // Removing the meat from menu and copying again leaves the serpent's band without an item.
        mundo.menu.m_items.Remove(mundo.Prefab("SerpentMeat"));
        mundo.db.CopyOtherDB(mundo.menu);
        mundo.Executar("stamina 100000");
        mundo.Executar("equip");
        Arremessar(mundo, 300);

        // The serpent's band goes to chitin: 30.4% instead of 8.8%.
        Assert.Equal(0, Vezes("Arremessou Serpente marinha"));
        // 300 × 30.4% ≈ 91 casts are expected.
        Assert.InRange(Vezes("Arremessou Quitina"), 70, 115);
    }

    [Fact]
    public void Sorteio_SemPeixeNemSerpenteNadaMorde()
    {
        Mundo mundo = new Mundo();
        string[] fica = { "FishingRod", "FishingBait", "Wood", "Resin", "Hammer", "Torch", "FishCooked" };
        // Only items that cannot be caught remain, so the draw finds nothing and the 100 stamina
        // is not spent.
        mundo.menu.m_items.RemoveAll(item => !fica.Contains(item.name));
        mundo.db.CopyOtherDB(mundo.menu);
        mundo.Executar("equip");
        mundo.Executar("click");

        Assert.Equal(1, Vezes("[Center] Nada mordeu."));
        Assert.Equal(100f, mundo.jogador.m_stamina);
    }

    [Fact]
    public void Mordida_SemSegurarOBichoSolta()
    {
        Mundo mundo = Pescando();
        AteMorder(mundo);
        Assert.Equal(1, Vezes("[Center] Mordeu! Segura o botao esquerdo."));
        // 126 frames with the button up let the bite pass unhooked.
        mundo.Executar("wait 2.1");

        Assert.Equal(1, Vezes("[Center] Demorou. O bicho soltou."));
        Assert.True(CenaVazia());
    }

    [Fact]
    public void Mordida_BotaoPresoDoArremessoNaoFisga()
    {
        Mundo mundo = new Mundo(1);
        mundo.Executar("equip");
        // Holding for 5 s through both the cast and the bite: the press left over from the cast
        // must not hook, so the fish lets go after the one cast.
        mundo.Executar("hold 5");

        Assert.Equal(1, Vezes("Arremessou "));
        Assert.Equal(1, Vezes("[Center] Demorou. O bicho soltou."));
    }

    [Fact]
    public void Barra_BemJogadaPoeOPeixeNaBolsa()
    {
        Mundo mundo = Pescando(2);
        // Seed 2 draws Peixe cru, and Recolher plays the bar from the screen until the catch.
        mundo.Executar("reel 30");

        Assert.Equal(1, Vezes("[Center] Voce pescou: Peixe cru."));
        Assert.Contains(mundo.jogador.GetInventory().GetAllItems(), i => i.m_dropPrefab.name == "FishRaw" && i.m_stack == 1);
        // One catch gives a skill factor of 0.0115, against 0.0015 after the escape in the next
        // test.
        Assert.Equal(1.15f, mundo.jogador.GetSkillFactor(Skills.SkillType.Fishing) * 100f, 3);
    }

    [Fact]
    public void Barra_NuncaSeguradaOBichoEscapa()
    {
        Mundo mundo = Pescando(3);
        AteMorder(mundo);
        // The click hooks the fish (seed 3 draws Quitina); ten seconds without holding then lets
        // it escape.
        mundo.Executar("click");
        mundo.Executar("wait 10");

        Assert.Equal(1, Vezes("[Center] Quitina escapou."));
        // Only the rod is left in the bag.
        Assert.Single(mundo.jogador.GetInventory().GetAllItems());
        Assert.Equal(0.15f, mundo.jogador.GetSkillFactor(Skills.SkillType.Fishing) * 100f, 3);
    }

    [Fact]
    public void Barra_BolsaCheia()
    {
        Mundo mundo = Pescando(2);
        mundo.Executar("fill");
        mundo.Executar("reel 30");

        Assert.Equal(1, Vezes("[Center] Bolsa cheia. O bicho escapou com o premio."));
        // The bag holds the rod plus the five fill items, and the catch is lost rather than added.
        Assert.Equal(6, mundo.jogador.GetInventory().GetAllItems().Count);
        Assert.DoesNotContain(mundo.jogador.GetInventory().GetAllItems(), i => i.m_dropPrefab.name == "FishRaw");
    }

    [Theory]
    [InlineData("esc", "Voce recolheu a linha.")]
    [InlineData("unequip", "Guardou a vara.")]
    [InlineData("inventory", "A linha folgou.")]
    [InlineData("console", "A linha folgou.")]
    [InlineData("die", null)]
    public void Cancelar_NaoDeixaNadaNaAgua(string comando, string aviso)
    {
        Mundo mundo = Pescando();
        AteMorder(mundo);
        mundo.Executar(comando);

        if (aviso != null) Assert.Equal(1, Vezes("[Center] " + aviso));
        else Assert.Equal(0, MessageHud.instance.m_messages.Count(m => !m.Contains("Mordeu") && !m.Contains("topo da Producao")));
        Assert.True(CenaVazia());
        Assert.Empty(mundo.Tela());
    }

    [Fact]
    public void Tela_CadaFaseDesenhaOSeu()
    {
        Mundo mundo = new Mundo(2);
        mundo.Executar("equip");
        // Equipping alone draws nothing.
        Assert.Empty(GUI.drawn);

        mundo.Executar("click");
        Assert.Equal(new[] { "A boia esta na agua. Espera morder." }, mundo.Tela());
        AteMorder(mundo);
        Assert.Equal(new[] { "!", "Segura o esquerdo" }, mundo.Tela());

        mundo.Quadro(true);
        // The bar phase draws seven colour boxes, the ones Recolher reads.
        Assert.Equal(7, GUI.drawn.Count(d => d.text == null));
        Assert.Equal(new[] { "Peixe cru", "Segura o esquerdo para subir. Solta para descer." }, mundo.Tela());

        mundo.Executar("reel 30");
        Assert.Equal(new[] { "Voce pescou: Peixe cru." }, mundo.Tela());
        // The result text is gone within 2.5 s.
        mundo.Executar("wait 2.5");
        Assert.Empty(GUI.drawn);
    }

    [Fact]
    public void Cena_BoiaLinhaPuloEVaraQueVerga()
    {
        Mundo mundo = Pescando(2);
        // The line starts where the tip stood before this frame's tilt, so one frame at rest.
        mundo.Quadro(false);
        Transform ponta = GameObject.Find("_RodTop").transform;
        Transform vara = ponta.parent;
        LineRenderer linha = GameObject.Find("LinhaMonstros").GetComponent<LineRenderer>();
        Assert.Equal(ponta.position.ToString(), linha.GetPosition(0).ToString());
        // Point 7 of the line must sit at the float.
        Assert.Equal(GameObject.Find("BoiaMonstros").transform.position.ToString(), linha.GetPosition(7).ToString());
        Assert.Null(GameObject.Find("PuloMonstros"));

        AteMorder(mundo);
        Assert.NotNull(GameObject.Find("PuloMonstros"));
        mundo.Quadro(true);
        // Holding bends the rod by 10 to 45 degrees; after the catch it is back at rest.
        Assert.InRange(Quaternion.Angle(Quaternion.identity, vara.localRotation), 10f, 45f);

        mundo.Executar("reel 30");
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, vara.localRotation), 3);
        Assert.True(CenaVazia());
    }

    [Fact]
    public void Ataque_DaVaraBloqueadoOutroItemAtaca()
    {
        Mundo mundo = Pescando();
        // While fishing, the rod's click neither runs a game attack nor asks for bait.
        Assert.Equal(0, Vezes("[Attack]"));
        Assert.Equal(0, Vezes("Acabou:"));

        mundo.Executar("esc");
        mundo.jogador.GetInventory().AddItem(mundo.Prefab("Torch"), 1);
        // With the torch in the right hand, the same click is an ordinary attack.
        mundo.jogador.RightItem = mundo.jogador.GetInventory().GetAllItems().Last();
        mundo.Executar("click");
        Assert.Equal(1, Vezes("[Attack] Tocha"));
    }

    [Fact]
    public void Travado_DaEsperaAteOFimDoAviso()
    {
        Mundo mundo = Pescando(2);
        Transform corpo = mundo.jogador.transform;
        mundo.Executar("walk 1");
        mundo.Executar("turn 45");
        // While the line is out, walking and turning change neither the position nor the view.
        Assert.Equal("(0.00, 1.00, -5.00)", corpo.position.ToString());
        Assert.Equal("(0.00, 0.00, 1.00)", GameCamera.instance.transform.forward.ToString());

        mundo.Executar("reel 30");
        mundo.Executar("turn 45");
        // The player is still locked while the catch message shows.
        Assert.Equal("(0.00, 0.00, 1.00)", GameCamera.instance.transform.forward.ToString());
        mundo.Executar("wait 2.5");
        mundo.Executar("turn 180");
        mundo.Executar("walk 1");
        // Once free, a 180 turn and a 1 s walk move the player 4 units to z = -9.
        Assert.Equal("(0.00, 1.00, -9.00)", corpo.position.ToString());
    }

    [Fact]
    public void Desligado_NaoPescaNaoDesenhaEOJogoAtaca()
    {
        string pasta = Path.Combine("BepInEx", "config");
        Directory.CreateDirectory(pasta);
        // ConfigFile.Bind reads Ligado = false under [Geral]; the line starting with # is skipped.
        File.WriteAllText(Path.Combine(pasta, "renrivo.MonstrosDoRio.cfg"), "[Geral]\n# Liga a vara\nLigado = false\n");
        try
        {
            Mundo mundo = Pescando();
            Assert.Equal(0, Vezes("Arremessou"));
            Assert.Empty(GUI.drawn);
            // With the plug-in off, the click is the game's own attack, which runs out of bait.
            Assert.Equal(1, Vezes("[Center] Acabou: Isca de pesca"));

            mundo.Executar("inventory");
            // The GUI's recipe list is the database's own, with nothing moved to the top.
            Assert.Equal(mundo.db.m_recipes, InventoryGui.instance.m_recipeList);
        }
        finally
        {
            // Deleting the folder in finally keeps the switch from reaching later tests, which
            // read the same path.
            Directory.Delete("BepInEx", true);
        }
    }
}

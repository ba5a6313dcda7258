/*
 * Adds a fishing minigame for the local player: with a rod in the right hand, an attack click
 * aimed at water casts a bobber, waits for a bite, and then runs a catch bar that must keep a
 * moving fish marker covered until progress fills. Update drives a state machine over Fase. Soltar
 * and Sortear set up the cast and pick the prize, ComecarBarra, AtualizarBarra and MoverPeixe
 * simulate the bar in track units from 0 to Pista, and OnGUI draws whatever the current phase
 * holds. CriarCena and AtualizarCena own the bobber, line, jumping fish and bent rod bone, and
 * LimparCena removes them. Nested Harmony patches register a rod recipe, lift it to the top of the
 * crafting list, stop the rod's own attack, and freeze movement and mouse look while Travado
 * reports an active cast.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace MonstrosDoRio
{
    /// <summary>
    /// BepInEx loads this MonoBehaviour as the plugin. Awake publishes it in Inst so the static
    /// helpers and Harmony patches below can read its config and cast state.
    /// </summary>
    [BepInPlugin("renrivo.MonstrosDoRio", "Monstros do Rio", "1.0.5")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// ComVara compares this with the equipped item's drop prefab name, alongside the game's
        /// own "FishingRod".
        /// </summary>
        private const string NomeVara = "VaraMonstrosDoRio";
        /// <summary>
        /// Height of the minigame track in abstract units. Bar and fish positions run from 0 at the
        /// bottom to Pista at the top, and OnGUI maps them onto a 520 * escala pixel column.
        /// </summary>
        private const float Pista = 568f;

        /// <summary>
        /// Set in Awake. Update does nothing on any instance that is not this one, and every static
        /// patch returns early while it is null.
        /// </summary>
        public static Plugin Inst;
        /// <summary>
        /// The recipe chosen or built by Registrar. ReceitaDaBancada reuses it when it has to
        /// insert the rod into a crafting list.
        /// </summary>
        public static Recipe Receita;

        /// <summary>
        /// While this is false, Update ends any cast silently, OnGUI draws nothing, and every patch
        /// falls through to the game's behaviour.
        /// </summary>
        private ConfigEntry<bool> Ligado;

        /// <summary>
        /// Nada is idle, Espera waits for a bite, Fisgou is the short hook window, Barra is the
        /// catch minigame and Aviso shows the result. Forca has a power-meter branch in OnGUI and
        /// is dropped back to Nada when a menu opens.
        /// </summary>
        private enum Fase { Nada, Forca, Espera, Fisgou, Barra, Aviso }
        /// <summary>
        /// Travado treats Espera, Fisgou, Barra and Aviso as a locked cast.
        /// </summary>
        private Fase fase = Fase.Nada;
        /// <summary>
        /// Set after any step where the attack button may still be down, so that same press cannot
        /// immediately cast again or hook a fish. It is cleared once Segurando reports the button
        /// up.
        /// </summary>
        private bool esperandoSoltar;

        // Arremesso
        private float forca;
        /// <summary>
        /// Seconds left until the bite, counted down in Espera.
        /// </summary>
        private float espera;
        /// <summary>
        /// Seconds left in Fisgou to press the button: 1.35 + 0.7 * habilidade, so from 1.35 s
        /// unskilled to 2.05 s at full skill.
        /// </summary>
        private float janela;
        /// <summary>
        /// Seconds the result stays in Aviso; Entregar sets it to 2.4.
        /// </summary>
        private float aviso;
        /// <summary>
        /// Shown above the bar. OnGUI also compares it with "Serpente marinha" to colour the fish
        /// marker green.
        /// </summary>
        private string nomePremio = "";
        /// <summary>
        /// Filled by Entregar and drawn by OnGUI during Aviso.
        /// </summary>
        private string textoAviso = "";

        // O jogo da barra
        private float habilidade;    // 0 amador a 1 craque
        /// <summary>
        /// Sortear sets this in 0..1 and ComecarBarra rescales it by skill. It then sets bar
        /// height, fish speed and how fast progress drains.
        /// </summary>
        private float dificuldade;   // 0 docil a 1 bravo
        /// <summary>
        /// Read by MoverPeixe; values 0 to 4 choose how the fish target moves.
        /// </summary>
        private int jeito;           // como o bicho se mexe na barra
        /// <summary>
        /// Bottom edge of the player's bar in track units, kept within 0..Pista - barraH.
        /// </summary>
        private float barraY;
        /// <summary>
        /// Bar height in track units, clamped to 56..240 by ComecarBarra.
        /// </summary>
        private float barraH;
        /// <summary>
        /// Bar speed in track units per 60 fps frame, clamped to ±8.
        /// </summary>
        private float velBarra;
        /// <summary>
        /// Fish marker position, clamped to 0..Pista.
        /// </summary>
        private float peixeY;
        /// <summary>
        /// Point the marker moves toward; MoverPeixe chooses a new one whenever peixeTempo runs
        /// out.
        /// </summary>
        private float peixeAlvo;
        /// <summary>
        /// Countdown in seconds until MoverPeixe picks the next target.
        /// </summary>
        private float peixeTempo;
        /// <summary>
        /// Catch meter in 0..1, starting at 0.32. Reaching 1 lands the prize; reaching 0 lets it
        /// escape.
        /// </summary>
        private float progresso;

        // O que o bicho pode dar
        private string itemA, itemB, itemC;
        /// <summary>
        /// Stack size of itemA handed out by Entregar.
        /// </summary>
        private int qtdA;
        /// <summary>
        /// Chances of the extra items, rolled separately and only when itemA fits in the inventory.
        /// </summary>
        private float chanceB, chanceC;
        /// <summary>
        /// Raw-fish prefab names, filled once by MontarLista.
        /// </summary>
        private List<string> peixes = new List<string>();
        /// <summary>
        /// Monster prefab names from MontarLista's fixed list that exist in ObjectDB.
        /// </summary>
        private List<string> monstros = new List<string>();

        /// <summary>
        /// Water-surface point found by TemAgua. The bobber floats around it, and Sortear reads its
        /// biome.
        /// </summary>
        private Vector3 boia;

        // Tela
        private Texture2D pixel;
        /// <summary>
        /// Created lazily inside OnGUI, because GUI.skin can only be read during GUI calls.
        /// </summary>
        private GUIStyle estilo, estiloGrande;

        /// <summary>
        /// MontarLista fills the lists once and skips on every later cast.
        /// </summary>
        private bool listaPronta;
        /// <summary>
        /// Until this is set, Update calls Registrar every frame.
        /// </summary>
        private bool receitaPronta;
        /// <summary>
        /// Makes the hint about where the rod is shown only once per session.
        /// </summary>
        private bool falouOnde;
        /// <summary>
        /// Logs "Vara equipada" once per time the rod is equipped; Update resets it when the rod is
        /// put away.
        /// </summary>
        private bool viuVara;
        /// <summary>
        /// AvisarLista logs only the first time the rod is placed in a crafting list.
        /// </summary>
        private bool entrouNaLista;

        // Cena
        private GameObject boiaVisivel;
        /// <summary>
        /// Orange capsule that leaps above the bobber from the bite onwards.
        /// </summary>
        private GameObject peixePulo;
        /// <summary>
        /// Eight-point line from the rod tip to the bobber, sagged by AtualizarCena.
        /// </summary>
        private LineRenderer linha;
        /// <summary>
        /// The "_RodTop" transform under the player, used as the line's start.
        /// </summary>
        private Transform pontaVara;
        /// <summary>
        /// Bone that AtualizarCena rotates to bend the rod.
        /// </summary>
        private Transform ossoVara;
        /// <summary>
        /// Local rotation of ossoVara before bending. LimparCena puts it back.
        /// </summary>
        private Quaternion ossoOriginal;
        /// <summary>
        /// True only when ossoOriginal is valid and ossoVara is not the player's root transform.
        /// </summary>
        private bool ossoGuardado;

        /// <summary>
        /// Binds the toggle, applies every Harmony patch in the assembly, and registers the recipe
        /// at once if ObjectDB already exists. Otherwise AoAcordar or Update registers it later.
        /// </summary>
        private void Awake()
        {
            Inst = this;
            Ligado = Config.Bind("Geral", "Ligado", true, "Liga a vara Monstros do Rio neste jogo. O servidor nao precisa do mod.");

            Harmony harmony = new Harmony("renrivo.MonstrosDoRio");
            // PatchAll finds each nested [HarmonyPatch] class below, so adding a patch class is
            // enough to enable it.
            harmony.PatchAll(typeof(Plugin).Assembly);

            if (ObjectDB.instance != null) Registrar(ObjectDB.instance);
            Logger.LogInfo("Monstros do Rio 1.0.5");
        }

        /// <summary>
        /// Per-frame driver. The order matters: the toggle, recipe, player, rod and open-menu
        /// checks all run before any input is read, so each of them can abort the cast before a
        /// click is acted on.
        /// </summary>
        private void Update()
        {
            if (Inst != this) return;

            if (!Ligado.Value)
            {
                // Encerrar with an empty text clears the scene without showing a message.
                if (fase != Fase.Nada) Encerrar("", false);
                return;
            }

            // Covers an ObjectDB that appears after Awake; Registrar sets receitaPronta once it
            // finds or builds the recipe.
            if (!receitaPronta && ObjectDB.instance != null) Registrar(ObjectDB.instance);

            if (!falouOnde && receitaPronta && Player.m_localPlayer != null)
            {
                falouOnde = true;
                Avisar("Vara de pescar no topo da Producao. Clique esquerdo joga. Segura sobe a barra, solta desce.", true);
            }

            Player jogador = Player.m_localPlayer;
            if (jogador == null || jogador.IsDead())
            {
                if (fase != Fase.Nada) Encerrar("", false);
                return;
            }

            // Putting the rod away ends any phase and resets viuVara, so the next equip is logged
            // again.
            if (!ComVara(jogador))
            {
                viuVara = false;
                if (fase != Fase.Nada) Encerrar("Guardou a vara.", true);
                return;
            }

            if (!viuVara)
            {
                viuVara = true;
                Logger.LogInfo("Vara equipada");
            }

            // With the console or inventory open, an active line is dropped with a message. Aviso
            // is left as it is, and its timer does not run while the menu stays open.
            if (Console.IsVisible() || InventoryGui.IsVisible())
            {
                if (fase == Fase.Forca) fase = Fase.Nada;
                if (fase == Fase.Espera || fase == Fase.Fisgou || fase == Fase.Barra) Encerrar("A linha folgou.", true);
                return;
            }

            bool segura = Segurando();
            bool apertou = Apertou();
            bool soltou = Soltou();
            float dt = Time.deltaTime;

            if (fase == Fase.Nada)
            {
                // A press carried over from an earlier action must be released before a new click
                // can cast.
                if (esperandoSoltar)
                {
                    if (!segura) esperandoSoltar = false;
                    return;
                }

                // A click casts straight away with fixed power 0.7. That power sets how far
                // TemAgua searches (2 + 0.7 * 18 = 14.6 m) and raises the serpent and monster odds
                // in Sortear.
                if (apertou)
                {
                    forca = 0.7f;
                    Soltar(jogador);
                }
                return;
            }

            // Escape cancels any non-idle phase, including Aviso, and waits for the button to be
            // released.
            if (ZInput.GetKeyDown(KeyCode.Escape, true))
            {
                Encerrar("Voce recolheu a linha.", true);
                esperandoSoltar = true;
                return;
            }

            if (fase == Fase.Espera)
            {
                // Releasing the casting press here lets a fresh press count as the hook in Fisgou.
                if (esperandoSoltar && !segura) esperandoSoltar = false;

                espera -= dt;
                // When the wait ends, the bite window opens and the jumping fish appears. For
                // example, habilidade 0.5 gives a window of 1.7 s.
                if (espera <= 0f)
                {
                    fase = Fase.Fisgou;
                    janela = 1.35f + habilidade * 0.7f;
                    Avisar("Mordeu! Segura o botao esquerdo.", false);
                    PularPeixe();
                }
                // Low tension, so the bobber only bobs while waiting.
                AtualizarCena(jogador, 0.16f);
                return;
            }

            if (fase == Fase.Fisgou)
            {
                // A press left over from the cast must be released first; after that, a hold or
                // click starts the bar in this same frame.
                if (esperandoSoltar)
                {
                    if (!segura) esperandoSoltar = false;
                }
                else if (segura || apertou) ComecarBarra();

                janela -= dt;
                // Once the bar has started, the remaining window is ignored. The first bar step is
                // run as if held, so the hooking press already lifts the bar.
                if (fase == Fase.Barra)
                {
                    AtualizarBarra(jogador, dt, true);
                    // AtualizarBarra can end the cast through Entregar or Encerrar. Updating the
                    // scene after that would rebuild it, because AtualizarCena calls CriarCena
                    // when boiaVisivel is null.
                    if (fase == Fase.Barra) AtualizarCena(jogador, 0.86f);
                    return;
                }

                if (janela <= 0f)
                {
                    Encerrar("Demorou. O bicho soltou.", true);
                    esperandoSoltar = true;
                }
                else AtualizarCena(jogador, 0.7f + Mathf.Abs(Mathf.Sin(Time.time * 16f)) * 0.3f);
                return;
            }

            if (fase == Fase.Barra)
            {
                AtualizarBarra(jogador, dt, segura);
                if (fase == Fase.Barra)
                {
                    // Lower tension while the fish is inside the bar (0.32) and near-full tension
                    // while it is outside (0.92), so the rod and line strain when the player is
                    // losing.
                    bool pegou = peixeY >= barraY && peixeY <= barraY + barraH;
                    AtualizarCena(jogador, pegou ? 0.32f : 0.92f);
                }
                return;
            }

            if (fase == Fase.Aviso)
            {
                aviso -= dt;
                // The result clears after 2.4 s or on a click. esperandoSoltar takes the current
                // button state so that a dismissing click does not start a new cast.
                if (aviso <= 0f || apertou)
                {
                    fase = Fase.Nada;
                    esperandoSoltar = segura;
                }
            }
        }

        /// <summary>
        /// Checks water, 5 stamina and a prize before spending anything. Each failure leaves the
        /// phase at Nada with a message and waits for the button to be released.
        /// </summary>
        private void Soltar(Player jogador)
        {
            fase = Fase.Nada;

            if (!TemAgua(jogador, forca, out boia))
            {
                Avisar("Nao tem agua ai. Olha pra agua e solta o ataque.", true);
                esperandoSoltar = true;
                return;
            }

            // Only checks stamina here; it is spent after Sortear succeeds, so a cast where
            // nothing bites costs nothing.
            if (!jogador.HaveStamina(5f))
            {
                Avisar("Sem folego pra arremessar.", true);
                esperandoSoltar = true;
                return;
            }

            MontarLista();
            if (!Sortear(jogador))
            {
                Avisar("Nada mordeu.", true);
                esperandoSoltar = true;
                return;
            }

            jogador.UseStamina(5f);

            // The skill factor is clamped to 0..1 because the timing, bar and reward formulas all
            // assume that range.
            habilidade = jogador.GetSkillFactor(Skills.SkillType.Fishing);
            if (habilidade < 0f) habilidade = 0f;
            if (habilidade > 1f) habilidade = 1f;

            // Bite wait range. At skill 0 it is 0.7 to 2.6 s; at skill 1 it is 0.45 to 1.9 s. The
            // clamps keep the minimum at least 0.35 s and the range at least 0.3 s wide.
            float minimo = 0.7f - habilidade * 0.25f;
            float maximo = 2.6f - habilidade * 0.7f;
            if (minimo < 0.35f) minimo = 0.35f;
            if (maximo < minimo + 0.3f) maximo = minimo + 0.3f;

            espera = UnityEngine.Random.Range(minimo, maximo);
            fase = Fase.Espera;
            // The casting click is usually still held, so it must be released before it can count
            // as the hook.
            esperandoSoltar = true;

            CriarCena(jogador);
            Logger.LogInfo("Arremessou " + nomePremio);
        }

        /// <summary>
        /// Uses one uniform roll against cumulative bands: serpent, then chitin, then monster, then
        /// ordinary fish. If a band's item is missing, the same roll can fall into the next band.
        /// For example, away from the ocean with forca 0.7: cobra = 0.106, raro = 0.01, monstro =
        /// 0.262, so a roll of 0.3 lands under 0.378 and picks a monster.
        /// </summary>
        private bool Sortear(Player jogador)
        {
            // Resets the extras so a serpent's scale or trophy does not carry over to the next
            // catch.
            itemA = null; itemB = null; itemC = null;
            qtdA = 1; chanceB = 0f; chanceC = 0f;

            Heightmap.Biome bioma = Heightmap.FindBiome(boia);
            bool oceano = bioma == Heightmap.Biome.Ocean;

            // The ocean raises the serpent and rare bands. Cast power adds to every band except
            // the rare band off the ocean.
            float cobra = (oceano ? 0.16f : 0.05f) + forca * 0.08f;
            float raro = oceano ? 0.06f + forca * 0.04f : 0.01f;
            float monstro = 0.22f + forca * 0.06f;

            float dado = UnityEngine.Random.value;

            // A serpent is the hardest catch (0.94) and darts about (jeito 1). It can also give a
            // scale (55%) and a trophy (10%).
            if (dado < cobra && Existe("SerpentMeat"))
            {
                nomePremio = "Serpente marinha";
                itemA = "SerpentMeat";
                qtdA = 1;
                if (Existe("SerpentScale")) { itemB = "SerpentScale"; chanceB = 0.55f; }
                if (Existe("TrophySerpent")) { itemC = "TrophySerpent"; chanceC = 0.1f; }
                dificuldade = 0.94f;
                jeito = 1;
                return true;
            }
            if (dado < cobra + raro && Existe("Chitin"))
            {
                itemA = "Chitin";
                nomePremio = NomeDe(itemA);
                dificuldade = 0.8f;
                jeito = 0;
                return true;
            }
            // Bloodbag and Leech dart like the serpent at 0.68; any other monster hugs the bottom
            // of the track (jeito 3) at 0.52.
            if (dado < cobra + raro + monstro && monstros.Count > 0)
            {
                itemA = monstros[UnityEngine.Random.Range(0, monstros.Count)];
                nomePremio = NomeDe(itemA);
                if (itemA == "Bloodbag" || itemA == "Leech") { dificuldade = 0.68f; jeito = 1; }
                else { dificuldade = 0.52f; jeito = 3; }
                return true;
            }

            // With no fish known, serpent meat is the fallback. Sortear returns false only when
            // that is missing too, which Soltar reports as nothing biting.
            if (peixes.Count == 0)
            {
                if (!Existe("SerpentMeat")) return false;
                nomePremio = "Serpente marinha";
                itemA = "SerpentMeat";
                dificuldade = 0.94f;
                jeito = 1;
                return true;
            }

            itemA = peixes[UnityEngine.Random.Range(0, peixes.Count)];
            nomePremio = NomeDe(itemA);
            // Ordinary fish get a random difficulty of 0.22 to 0.74 and a pattern from 0 to 4,
            // since the integer Range excludes its upper bound.
            dificuldade = UnityEngine.Random.Range(0.22f, 0.74f);
            jeito = UnityEngine.Random.Range(0, 5);
            return true;
        }

        /// <summary>
        /// Sets up the bar from the prize's difficulty. Skill cuts difficulty by up to 40%, with a
        /// floor of 0.15, and the result replaces dificuldade for the rest of the fight. For
        /// example, a serpent at skill 0.5 becomes 0.752, giving a bar of 184 - 122 * 0.752 + 26 ≈
        /// 118 units.
        /// </summary>
        private void ComecarBarra()
        {
            float d = dificuldade * (1f - habilidade * 0.4f);
            if (d < 0.15f) d = 0.15f;
            dificuldade = d;

            barraH = Mathf.Lerp(184f, 62f, dificuldade) + habilidade * 52f;
            if (barraH > 240f) barraH = 240f;
            if (barraH < 56f) barraH = 56f;

            // The bar starts centred on the track: (568 - 118) / 2 ≈ 225 in the serpent example.
            barraY = (Pista - barraH) * 0.5f;
            velBarra = 0f;

            // The fish starts at least 40 units from either end.
            peixeY = UnityEngine.Random.Range(40f, Pista - 40f);
            peixeAlvo = peixeY;
            peixeTempo = 0.2f;

            progresso = 0.32f;
            fase = Fase.Barra;
        }

        /// <summary>
        /// Steps the bar physics, moves the fish, and updates progress, ending the cast when
        /// progress hits 1 or 0.
        /// </summary>
        private void AtualizarBarra(Player jogador, float dt, bool segura)
        {
            // Contas medidas a 60 quadros por segundo
            float quadros = dt * 60f;
            // Tuned per 60 fps frame. Capping the step at three frames stops a hitch from throwing
            // the bar across the track.
            if (quadros > 3f) quadros = 3f;

            // A barra sobe com botao e cai sem
            float aceleracao = segura ? 0.36f : 0f;
            // Holding gives a net +0.24 per frame and letting go a constant −0.12 pull, so the bar
            // rises only while held.
            velBarra += (aceleracao - 0.12f) * quadros;

            if (velBarra > 8f) velBarra = 8f;
            if (velBarra < -8f) velBarra = -8f;

            barraY += velBarra * quadros;
            if (barraY < 0f)
            {
                barraY = 0f;
                // Hitting either end reverses the speed and keeps 66% of it, so the bar bounces
                // instead of sticking.
                velBarra = -velBarra * 0.66f;
            }
            float barraMaxY = Pista - barraH;
            if (barraY > barraMaxY)
            {
                barraY = barraMaxY;
                velBarra = -velBarra * 0.66f;
            }

            MoverPeixe(dt);

            bool pegou = peixeY >= barraY && peixeY <= barraY + barraH;
            // Progress gains 0.2 + 0.05 * habilidade per second while the fish is inside the bar
            // and loses 0.11 + 0.2 * dificuldade per second otherwise. At skill 0.5 and difficulty
            // 0.5, filling from 0.32 takes about 3 s, and draining to 0 takes about 1.5 s.
            if (pegou) progresso += dt * (0.2f + habilidade * 0.05f);
            else progresso -= dt * (0.11f + dificuldade * 0.2f);

            if (progresso > 1f) progresso = 1f;
            if (progresso >= 1f)
            {
                // Entregar can itself end the cast when the inventory is full, so nothing else
                // runs after it.
                Entregar(jogador);
                return;
            }
            if (progresso <= 0f)
            {
                // An escape still gives a small skill gain, compared with 1.15 for a catch.
                jogador.RaiseSkill(Skills.SkillType.Fishing, 0.15f);
                Encerrar(nomePremio + " escapou.", true);
                esperandoSoltar = true;
            }
        }

        /// <summary>
        /// Moves the fish marker toward peixeAlvo at a speed and retarget pattern set by jeito. The
        /// base speed is 80 + 200 * dificuldade units per second.
        /// </summary>
        private void MoverPeixe(float dt)
        {
            peixeTempo -= dt;
            float velPeixe = 80f + dificuldade * 200f;

            // With jeito 1, the fast speed of 460 + 80 * dificuldade applies only on the frame a
            // new timer starts. Between those frames the marker creeps at 36 units per second, and
            // 62% of timer expiries pick a new target anywhere.
            if (jeito == 1)
            {
                if (peixeTempo <= 0f)
                {
                    peixeTempo = UnityEngine.Random.Range(0.28f, 0.85f);
                    if (UnityEngine.Random.value < 0.62f) peixeAlvo = UnityEngine.Random.Range(8f, Pista - 8f);
                    velPeixe = 460f + dificuldade * 80f;
                }
                else velPeixe = 36f;
            }
            else
            {
                if (peixeTempo <= 0f)
                {
                    peixeTempo = UnityEngine.Random.Range(0.4f, 1.25f);
                    // jeito 2 nudges the target by up to 90 units, jeito 3 keeps it in the bottom
                    // 150 units, jeito 4 keeps it in the top band, from 400 to 560, and jeito 0
                    // can pick any point.
                    if (jeito == 2) peixeAlvo = Mathf.Clamp(peixeAlvo + UnityEngine.Random.Range(-90f, 90f), 16f, Pista - 16f);
                    else if (jeito == 3) peixeAlvo = UnityEngine.Random.Range(0f, 150f);
                    else if (jeito == 4) peixeAlvo = UnityEngine.Random.Range(Pista - 168f, Pista - 8f);
                    else peixeAlvo = UnityEngine.Random.Range(0f, Pista - 8f);

                    if (jeito == 2) velPeixe = 70f + dificuldade * 40f;
                }
            }

            // MoveTowards never overshoots, and the clamps keep the marker on the track.
            peixeY = Mathf.MoveTowards(peixeY, peixeAlvo, velPeixe * dt);
            if (peixeY < 0f) peixeY = 0f;
            if (peixeY > Pista) peixeY = Pista;
        }

        /// <summary>
        /// Hands out the prize. itemA must fit or the whole catch is lost. Extras are rolled only
        /// after itemA went in, and an extra that does not fit is simply left out of the message.
        /// </summary>
        private void Entregar(Player jogador)
        {
            string ganhos = "";

            bool cabeu = Colocar(jogador, itemA, qtdA, ref ganhos);
            if (cabeu && itemB != null && UnityEngine.Random.value < chanceB) Colocar(jogador, itemB, 1, ref ganhos);
            if (cabeu && itemC != null && UnityEngine.Random.value < chanceC) Colocar(jogador, itemC, 1, ref ganhos);

            if (!cabeu)
            {
                Encerrar("Bolsa cheia. O bicho escapou com o premio.", true);
                esperandoSoltar = true;
                return;
            }

            jogador.RaiseSkill(Skills.SkillType.Fishing, 1.15f);
            // The line is in, so the bobber, line and jumping fish go and the rod straightens.
            LimparCena();
            textoAviso = "Voce pescou: " + ganhos + ".";
            Avisar(textoAviso, true);
            fase = Fase.Aviso;
            // The result stays for 2.4 s, and the button must be released before the next cast.
            aviso = 2.4f;
            esperandoSoltar = true;
        }

        /// <summary>
        /// Checks CanAddItem before AddItem, so a full inventory returns false without changing it.
        /// Returns false for an empty name, a non-positive amount or a missing prefab, and appends
        /// "Name xN" to ganhos, joining entries with " e ".
        /// </summary>
        private bool Colocar(Player jogador, string prefab, int qtd, ref string ganhos)
        {
            if (string.IsNullOrEmpty(prefab) || qtd <= 0) return false;

            GameObject objeto = ObjectDB.instance.GetItemPrefab(prefab);
            if (objeto == null) return false;

            Inventory bolsa = jogador.GetInventory();
            if (bolsa == null || !bolsa.CanAddItem(objeto, qtd)) return false;
            if (!bolsa.AddItem(objeto, qtd)) return false;

            string nome = NomeDe(prefab);
            if (qtd > 1) nome += " x" + qtd;
            if (ganhos.Length == 0) ganhos = nome; else ganhos += " e " + nome;
            return true;
        }

        /// <summary>
        /// Shared end of a cast: back to Nada with the scene cleared. Callers set esperandoSoltar
        /// themselves when the button may still be held.
        /// </summary>
        private void Encerrar(string texto, bool mostrar)
        {
            fase = Fase.Nada;
            LimparCena();
            if (mostrar && !string.IsNullOrEmpty(texto)) Avisar(texto, true);
        }

        /// <summary>
        /// Every message is logged. Without a MessageHud, for example before the HUD exists, the
        /// message is only logged.
        /// </summary>
        private void Avisar(string texto, bool guardar)
        {
            if (string.IsNullOrEmpty(texto)) return;
            Logger.LogInfo(texto);
            if (MessageHud.instance == null) return;
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, texto, 0, null, true, guardar);
            // Stored messages are also repeated in the top-left message list.
            if (guardar) MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, texto, 0, null, true, true);
        }

        /// <summary>
        /// Clears any earlier scene first, so only one bobber and line ever exist. The colliders
        /// are removed so the props do not physically push the player or other objects.
        /// </summary>
        private void CriarCena(Player jogador)
        {
            LimparCena();

            boiaVisivel = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            boiaVisivel.name = "BoiaMonstros";
            boiaVisivel.transform.position = boia;
            boiaVisivel.transform.localScale = new Vector3(0.22f, 0.16f, 0.22f);
            Collider col = boiaVisivel.GetComponent<Collider>();
            if (col != null) UnityEngine.Object.Destroy(col);
            Renderer render = boiaVisivel.GetComponent<Renderer>();
            // Reading render.material gives the renderer its own material instance, which Apagar
            // later destroys.
            if (render != null) render.material.color = new Color(0.82f, 0.12f, 0.1f);

            GameObject objeto = new GameObject("LinhaMonstros");
            linha = objeto.AddComponent<LineRenderer>();
            // Eight points, matching the loop in AtualizarCena.
            linha.positionCount = 8;
            linha.startWidth = 0.012f;
            linha.endWidth = 0.008f;
            Shader sombreador = Shader.Find("Sprites/Default");
            // Falls back through two built-in shaders; if neither is found, the line keeps its
            // default material.
            if (sombreador == null) sombreador = Shader.Find("Legacy Shaders/Particles/Alpha Blended");
            if (sombreador != null) linha.material = new Material(sombreador);
            linha.startColor = new Color(0.9f, 0.9f, 0.82f);
            linha.endColor = linha.startColor;

            // Finds and saves the rod tip and bone now, so the bend starts from the rod's unbent
            // rotation.
            AcharVara(jogador);
        }

        /// <summary>
        /// Replaces any earlier jumping fish. AtualizarCena positions it each frame, so it starts
        /// at the origin until then.
        /// </summary>
        private void PularPeixe()
        {
            if (peixePulo != null) Apagar(peixePulo);
            peixePulo = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            peixePulo.name = "PuloMonstros";
            peixePulo.transform.localScale = new Vector3(0.16f, 0.34f, 0.16f);
            peixePulo.transform.rotation = Quaternion.Euler(70f, 0f, 0f);
            Collider col = peixePulo.GetComponent<Collider>();
            if (col != null) UnityEngine.Object.Destroy(col);
            Renderer render = peixePulo.GetComponent<Renderer>();
            if (render != null) render.material.color = new Color(0.95f, 0.45f, 0.12f);
        }

        /// <summary>
        /// Searches every child transform, including inactive ones, for "_RodTop". It then walks up
        /// the parents, stopping at the player root, for the first name containing rod, fishing or
        /// vara, and falls back to the tip's direct parent.
        /// </summary>
        private void AcharVara(Player jogador)
        {
            pontaVara = null; ossoVara = null; ossoGuardado = false;
            if (jogador == null) return;

            Transform[] todos = jogador.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < todos.Length; i++)
            {
                if (todos[i].name == "_RodTop") { pontaVara = todos[i]; break; }
            }
            if (pontaVara == null) return;

            Transform osso = pontaVara.parent;
            while (osso != null && osso != jogador.transform)
            {
                string nome = osso.name.ToLowerInvariant();
                if (nome.Contains("rod") || nome.Contains("fishing") || nome.Contains("vara"))
                {
                    ossoVara = osso;
                    break;
                }
                osso = osso.parent;
            }
            if (ossoVara == null) ossoVara = pontaVara.parent;
            // The player's own root is never stored as the bone, so bending cannot rotate the
            // whole character.
            if (ossoVara != null && ossoVara != jogador.transform)
            {
                ossoOriginal = ossoVara.localRotation;
                ossoGuardado = true;
            }
        }

        /// <summary>
        /// Turns a tension from 0 to 1 into visuals. The bobber bobs ±0.05 m and sinks by up to
        /// 0.62 m, the jump height grows, the line sags less, and the rod bends by up to 38°. For
        /// example, tension 0.92 sinks the bobber about 0.57 m, leaves a sag of 0.07 m, and bends
        /// the rod about 35°.
        /// </summary>
        private void AtualizarCena(Player jogador, float tensao)
        {
            if (tensao < 0f) tensao = 0f;
            if (tensao > 1f) tensao = 1f;

            // Rebuilds a missing scene and keeps retrying the rod search while the tip has not
            // been found.
            if (boiaVisivel == null) CriarCena(jogador);
            if (pontaVara == null) AcharVara(jogador);

            // A boia sobe e desce na agua e afunda com a tensao.
            float subida = Mathf.Sin(Time.time * 3f) * 0.05f;
            Vector3 boiaPos = boia;
            boiaPos.y += subida - tensao * 0.62f;

            if (boiaVisivel != null) boiaVisivel.transform.position = boiaPos;

            if (peixePulo != null)
            {
                float arco = Mathf.Sin(Time.time * 9f);
                // Only the positive half of the sine is used, so the fish rests at 0.25 m and then
                // leaps.
                if (arco < 0f) arco = 0f;
                Vector3 cima = boia;
                cima.y += 0.25f + arco * (0.35f + tensao * 1.1f);
                peixePulo.transform.position = cima;
                peixePulo.transform.rotation = Quaternion.Euler(70f - tensao * 40f, Time.time * 40f, 0f);
            }

            // Without a rod tip, the line starts 1.4 m above the player's position.
            Vector3 ponta = jogador.transform.position + Vector3.up * 1.4f;
            if (pontaVara != null) ponta = pontaVara.position;

            if (linha != null)
            {
                // Sag follows sin(πt) along the line and peaks mid-span. At tension 0 the middle
                // droops 0.85 m; at tension 1 the line is straight.
                float arrasto = (1f - tensao) * 0.85f;
                for (int i = 0; i < 8; i++)
                {
                    float t = i / 7f;
                    Vector3 ponto = Vector3.Lerp(ponta, boiaPos, t);
                    ponto.y -= Mathf.Sin(t * Mathf.PI) * arrasto;
                    linha.SetPosition(i, ponto);
                }
            }

            // A vara inclina com a tensao e treme quando bem puxada.
            if (ossoGuardado && ossoVara != null)
            {
                float inclinacao = tensao * 38f;
                float balanco = 0f;
                // Above half tension the rod also shakes by up to ±6 * tension degrees at 22
                // rad/s.
                if (tensao > 0.5f) balanco = Mathf.Sin(Time.time * 22f) * 6f * tensao;

                ossoVara.localRotation = ossoOriginal * Quaternion.Euler(inclinacao + balanco, 0f, 0f);
            }
        }

        /// <summary>
        /// Restores the rod bone before dropping the reference, otherwise the rod would stay bent
        /// after the cast.
        /// </summary>
        private void LimparCena()
        {
            if (ossoGuardado && ossoVara != null) ossoVara.localRotation = ossoOriginal;
            ossoGuardado = false;
            ossoVara = null;
            pontaVara = null;

            if (boiaVisivel != null) Apagar(boiaVisivel);
            boiaVisivel = null;
            if (peixePulo != null) Apagar(peixePulo);
            peixePulo = null;
            if (linha != null) Apagar(linha.gameObject);
            linha = null;
        }

        private static void Apagar(GameObject objeto)
        {
            // The material that the renderer instanced outlives its object, so it goes first or
            // one piles up every cast.
            Renderer render = objeto.GetComponent<Renderer>();
            if (render != null) UnityEngine.Object.Destroy(render.material);
            UnityEngine.Object.Destroy(objeto);
        }

        // Pra onde a mira olha ATE achar um corpo d'agua.
        private bool TemAgua(Player jogador, float potencia, out Vector3 ponto)
        {
            // If no water is found, the point stays at the player's position, and the method
            // returns false.
            ponto = jogador.transform.position;

            Vector3 olhar = jogador.GetLookDir();
            // Uses the camera's forward direction when there is a camera, flattened to the
            // horizontal plane.
            if (GameCamera.instance != null) olhar = GameCamera.instance.transform.forward;
            olhar.y = 0f;
            // Looking almost straight up or down leaves a near-zero horizontal vector, so the
            // body's facing is used instead.
            if (olhar.sqrMagnitude < 0.01f) olhar = jogador.transform.forward;
            olhar.Normalize();

            // Se ja esta na agua, conta daqui mesmo
            if (jogador.InWater())
            {
                Vector3 superficieAqui;
                if (Superficie(jogador.transform.position, out superficieAqui))
                {
                    ponto = superficieAqui;
                    return true;
                }
            }

            // Samples every 1.2 m from the farthest reach back toward the player. At forca 0.7
            // that is 14.6, 13.4, … down to about 1.4 m, twelve samples.
            float distanciaMaior = 2f + potencia * 18f;
            float melhor = -1f;
            Vector3 melhorPonto = ponto;

            for (float d = distanciaMaior; d >= 1.2f; d -= 1.2f)
            {
                Vector3 teste = jogador.transform.position + olhar * d;
                Vector3 superficie;
                if (!Superficie(teste, out superficie)) continue;

                float acima = jogador.transform.position.y - superficie.y;
                // Water more than 18 m below the player, or 6 m or more above, is skipped.
                if (acima >= 18f || acima <= -6f) continue;

                // Samples run from far to near, so the first valid one is the farthest and the
                // later ones cannot replace it.
                if (d > melhor)
                {
                    melhor = d;
                    melhorPonto = superficie;
                }
            }

            if (melhor < 0f) return false;
            ponto = melhorPonto;
            return true;
        }

        /// <summary>
        /// Returns the water-surface point above or below teste. It rejects liquids other than
        /// water and spots where the water level is more than 5 cm under the ground, meaning dry
        /// land.
        /// </summary>
        private bool Superficie(Vector3 teste, out Vector3 superficie)
        {
            superficie = teste;
            WaterVolume volume = null;
            float nivel = Floating.GetWaterLevel(teste, ref volume);

            // So conta agua de verdade
            if (volume != null && volume.GetLiquidType() != LiquidType.Water) return false;

            float chao = teste.y;
            if (ZoneSystem.instance != null) chao = ZoneSystem.instance.GetGroundHeight(teste);
            if (nivel < chao - 0.05f) return false;

            superficie = new Vector3(teste.x, nivel, teste.z);
            return true;
        }

        /// <summary>
        /// Fills peixes with ObjectDB items of the Fish type, skipping names with bait, rod, cooked
        /// or grilled. It falls back to a fixed name list when none match, and fills monstros from
        /// three names. It runs at most once, when ObjectDB exists.
        /// </summary>
        private void MontarLista()
        {
            if (listaPronta || ObjectDB.instance == null) return;

            peixes.Clear();
            monstros.Clear();

            foreach (GameObject objeto in ObjectDB.instance.m_items)
            {
                if (objeto == null) continue;
                ItemDrop item = objeto.GetComponent<ItemDrop>();
                if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null) continue;
                if (item.m_itemData.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Fish) continue;

                string nome = objeto.name.ToLowerInvariant();
                if (nome.Contains("bait") || nome.Contains("rod") || nome.Contains("cooked") || nome.Contains("grilled")) continue;
                peixes.Add(objeto.name);
            }

            if (peixes.Count == 0)
            {
                string[] reserva = { "FishRaw", "Fish1", "Fish2", "Fish3", "Fish4_cave", "Fish5", "Fish6", "Fish7", "Fish8", "Fish9", "Fish10", "Fish11", "Fish12" };
                for (int i = 0; i < reserva.Length; i++)
                    if (Existe(reserva[i])) peixes.Add(reserva[i]);
            }

            string[] nomesMonstros = { "NeckTail", "Bloodbag", "Leech" };
            for (int i = 0; i < nomesMonstros.Length; i++)
                if (Existe(nomesMonstros[i])) monstros.Add(nomesMonstros[i]);

            listaPronta = true;
            Logger.LogInfo("Peixes " + peixes.Count + ", monstros " + monstros.Count);
        }

        /// <summary>
        /// An item counts as present when ObjectDB returns a prefab for the name.
        /// </summary>
        private bool Existe(string nome)
        {
            return ObjectDB.instance != null && ObjectDB.instance.GetItemPrefab(nome) != null;
        }

        /// <summary>
        /// Returns the localised display name, or the prefab name itself when the prefab or its
        /// item data cannot be found.
        /// </summary>
        private string NomeDe(string prefab)
        {
            if (ObjectDB.instance == null) return prefab;
            GameObject objeto = ObjectDB.instance.GetItemPrefab(prefab);
            if (objeto == null) return prefab;
            ItemDrop item = objeto.GetComponent<ItemDrop>();
            if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null) return prefab;

            string nome = item.m_itemData.m_shared.m_name;
            if (Localization.instance != null) nome = Localization.instance.Localize(nome);
            return nome;
        }

        /// <summary>
        /// Accepts the right-hand item by its shared name (the custom name or the game's rod token)
        /// or by its drop prefab name. Update and the attack patches both rely on it.
        /// </summary>
        public static bool ComVara(Player jogador)
        {
            if (jogador == null) return false;

            ItemDrop.ItemData item = jogador.RightItem;
            if (item == null || item.m_shared == null) return false;

            if (item.m_shared.m_name == "Vara Monstros do Rio") return true;
            if (item.m_shared.m_name == "$item_fishingrod") return true;

            if (item.m_dropPrefab == null) return false;
            string nome = item.m_dropPrefab.name;
            return nome == NomeVara || nome == "FishingRod";
        }

        /// <summary>
        /// Counts both the "Attack" binding and the raw left mouse button.
        /// </summary>
        private static bool Segurando()
        {
            return ZInput.GetButton("Attack") || ZInput.GetMouseButton(0);
        }

        private static bool Apertou()
        {
            return ZInput.GetButtonDown("Attack") || ZInput.GetMouseButtonDown(0);
        }

        private static bool Soltou()
        {
            return ZInput.GetButtonUp("Attack") || ZInput.GetMouseButtonUp(0);
        }

        /// <summary>
        /// True during Espera, Fisgou, Barra and Aviso while enabled. SemAndar and SemOlhar read it
        /// to lock movement and mouse look.
        /// </summary>
        private static bool Travado()
        {
            if (Inst == null || !Inst.Ligado.Value) return false;
            return Inst.fase == Fase.Espera || Inst.fase == Fase.Fisgou || Inst.fase == Fase.Barra || Inst.fase == Fase.Aviso;
        }

        /// <summary>
        /// Reuses the database's existing FishingRod recipe if there is one. Otherwise it builds
        /// one for 8 Wood and 4 Resin at a level-1 workbench, leaving out any cost item that is
        /// missing, and invokes ObjectDB's non-public UpdateRegisters through reflection. A built
        /// recipe also points at FishingRod, so later calls find it in the search loop and do not
        /// add it twice.
        /// </summary>
        public static void Registrar(ObjectDB db)
        {
            if (Inst == null || db == null || db.m_recipes == null) return;

            Recipe modelo = null;
            for (int i = 0; i < db.m_recipes.Count; i++)
            {
                Recipe candidato = db.m_recipes[i];
                if (candidato == null || candidato.m_item == null || candidato.m_item.gameObject == null) continue;
                if (candidato.m_item.gameObject.name != "FishingRod") continue;
                modelo = candidato;
                break;
            }

            if (modelo == null)
            {
                GameObject prefabBase = db.GetItemPrefab("FishingRod");
                if (prefabBase == null) return;
                ItemDrop itemBase = prefabBase.GetComponent<ItemDrop>();
                if (itemBase == null) return;

                modelo = ScriptableObject.CreateInstance<Recipe>();
                modelo.name = "Recipe_VaraMonstrosDoRio";
                modelo.m_item = itemBase;
                modelo.m_amount = 1;
                // AcharBancada may find no workbench; the recipe then has no station, and the log
                // says "sem bancada".
                modelo.m_craftingStation = AcharBancada(db);
                modelo.m_minStationLevel = 1;

				List<Piece.Requirement> resources = new List<Piece.Requirement>();
                Piece.Requirement wood = Custo(db, "Wood", 8);
                if (wood != null) resources.Add(wood);
                Piece.Requirement resin = Custo(db, "Resin", 4);
                if (resin != null) resources.Add(resin);
                modelo.m_resources = resources.ToArray();
                db.m_recipes.Add(modelo);

                MethodInfo metodo = typeof(ObjectDB).GetMethod("UpdateRegisters", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (metodo != null) metodo.Invoke(db, null);
            }

            // Enables the recipe whichever branch provided it, and marks registration done so
            // Update stops retrying.
            modelo.m_enabled = true;
            Receita = modelo;
            Inst.receitaPronta = true;

            string bancada = "sem bancada";
            if (modelo.m_craftingStation != null && modelo.m_craftingStation.gameObject != null) bancada = modelo.m_craftingStation.gameObject.name;
            Inst.Logger.LogInfo("Vara pronta na estacao " + bancada);
        }

        /// <summary>
        /// Returns the station of the first recipe whose station name contains "workbench",
        /// ignoring case, or null.
        /// </summary>
        private static CraftingStation AcharBancada(ObjectDB db)
        {
            for (int i = 0; i < db.m_recipes.Count; i++)
            {
                Recipe receita = db.m_recipes[i];
                if (receita == null || receita.m_craftingStation == null) continue;
                string nome = receita.m_craftingStation.gameObject.name.ToLowerInvariant();
                if (nome.Contains("workbench")) return receita.m_craftingStation;
            }
            return null;
        }

        /// <summary>
        /// Builds one cost entry, or returns null when the item is missing so that Registrar leaves
        /// it out.
        /// </summary>
        private static Piece.Requirement Custo(ObjectDB db, string prefab, int qtd)
        {
            GameObject objeto = db.GetItemPrefab(prefab);
            if (objeto == null) return null;
            ItemDrop item = objeto.GetComponent<ItemDrop>();
            if (item == null) return null;

            Piece.Requirement custo = new Piece.Requirement();
            custo.m_resItem = item;
            custo.m_amount = qtd;
            return custo;
        }

        /// <summary>
        /// Immediate-mode drawing, called by Unity for each GUI event, and drawing only the current
        /// phase. escala is measured against a 1080-pixel-high screen and never goes below 0.7.
        /// </summary>
        private void OnGUI()
        {
            if (fase == Fase.Nada || !Ligado.Value) return;

            if (pixel == null)
            {
                pixel = new Texture2D(1, 1);
                pixel.SetPixel(0, 0, Color.white);
                // Single white pixel. Caixa tints it through GUI.color to draw any solid
                // rectangle.
                pixel.Apply();
            }

            if (estilo == null)
            {
                estilo = new GUIStyle(GUI.skin.label);
                estilo.alignment = TextAnchor.MiddleCenter;
                estilo.fontSize = 18;
                estilo.normal.textColor = Color.white;
                estilo.wordWrap = true;

                estiloGrande = new GUIStyle(estilo);
                estiloGrande.fontSize = 64;
                estiloGrande.fontStyle = FontStyle.Bold;
                estiloGrande.normal.textColor = new Color(1f, 0.86f, 0.2f);
            }

            float escala = Screen.height / 1080f;
            if (escala < 0.7f) escala = 0.7f;

            if (fase == Fase.Forca)
            {
                float largura = 280f * escala;
                float altura = 28f * escala;
                float x = (Screen.width - largura) * 0.5f;
                float y = Screen.height - 160f * escala;
                Caixa(new Rect(x, y, largura, altura), new Color(0.05f, 0.08f, 0.1f, 0.85f));
                Caixa(new Rect(x + 3f, y + 3f, (largura - 6f) * forca, altura - 6f), new Color(0.35f, 0.75f, 0.28f, 0.95f));
                GUI.Label(new Rect(x, y - 28f * escala, largura, 24f * escala), "Forca do arremesso", estilo);
                return;
            }

            if (fase == Fase.Espera)
            {
                GUI.Label(new Rect(0f, Screen.height * 0.72f, Screen.width, 40f), "A boia esta na agua. Espera morder.", estilo);
                return;
            }

            if (fase == Fase.Fisgou)
            {
                GUI.Label(new Rect(0f, Screen.height * 0.38f, Screen.width, 80f), "!", estiloGrande);
                GUI.Label(new Rect(0f, Screen.height * 0.38f + 70f, Screen.width, 36f), "Segura o esquerdo", estilo);
                return;
            }

            if (fase == Fase.Aviso)
            {
                GUI.Label(new Rect(Screen.width * 0.2f, Screen.height * 0.4f, Screen.width * 0.6f, 80f), textoAviso, estilo);
                return;
            }

            if (fase != Fase.Barra) return;

            // The track is 520 * escala pixels tall near the right edge, with the progress column
            // just to its left, filled from the bottom and shading from red to green.
            float altoBarra = 520f * escala;
            float larguraBarra = 46f * escala;
            float xPista = Screen.width - larguraBarra - 110f * escala;
            float topo = (Screen.height - altoBarra) * 0.5f;

            float larguraProgresso = 18f * escala;
            Caixa(new Rect(xPista - 16f * escala, topo - 36f * escala, larguraBarra + larguraProgresso + 40f * escala, altoBarra + 78f * escala), new Color(0.08f, 0.12f, 0.1f, 0.55f));
            Caixa(new Rect(xPista - larguraProgresso - 8f * escala, topo, larguraProgresso, altoBarra), new Color(0.04f, 0.05f, 0.06f, 0.9f));

            Color cor = Color.Lerp(new Color(0.75f, 0.22f, 0.16f), new Color(0.32f, 0.78f, 0.28f), progresso);
            float alturaProgresso = altoBarra * progresso;
            Caixa(new Rect(xPista - larguraProgresso - 8f * escala, topo + altoBarra - alturaProgresso, larguraProgresso, alturaProgresso), cor);

            Caixa(new Rect(xPista, topo, larguraBarra, altoBarra), new Color(0.05f, 0.16f, 0.22f, 0.94f));

            // Track units map to pixels with y flipped, since GUI y grows downward. For example,
            // barraH 118 and barraY 225 give a bar about 108 px tall whose bottom sits about 206
            // px above the track's bottom.
            float alturaBarra = barraH / Pista * altoBarra;
            float yBarra = topo + altoBarra - barraY / Pista * altoBarra - alturaBarra;
            Caixa(new Rect(xPista + 3f, yBarra, larguraBarra - 6f, alturaBarra), new Color(0.45f, 0.78f, 0.28f, 0.92f));
            // Thin light strip marking the top edge of the bar.
            Caixa(new Rect(xPista + 3f, yBarra, larguraBarra - 6f, 4f * escala), new Color(0.75f, 0.95f, 0.55f, 0.95f));

            float yPeixe = topo + altoBarra - peixeY / Pista * altoBarra;
            float tamanho = 16f * escala;
            Color corPeixe = nomePremio == "Serpente marinha" ? new Color(0.15f, 0.72f, 0.32f) : new Color(0.95f, 0.55f, 0.16f);
            Caixa(new Rect(xPista + (larguraBarra - tamanho) * 0.5f, yPeixe - tamanho * 0.5f, tamanho, tamanho), corPeixe);

            GUI.Label(new Rect(xPista - 80f * escala, topo - 32f * escala, larguraBarra + 120f * escala, 28f * escala), nomePremio, estilo);
            GUI.Label(new Rect(xPista - 180f * escala, topo + altoBarra + 8f * escala, larguraBarra + 280f * escala, 48f * escala), "Segura o esquerdo para subir. Solta para descer.", estilo);
        }

        /// <summary>
        /// Restores GUI.color afterwards so the labels drawn next are not tinted.
        /// </summary>
        private void Caixa(Rect r, Color c)
        {
            Color antigo = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, pixel);
            GUI.color = antigo;
        }

        /// <summary>
        /// Items whose recipes reveal the crafting station that ColocarNaLista puts the rod on.
        /// </summary>
        private static bool EhBancada(string nome)
        {
            return nome == "Hammer" || nome == "Torch" || nome == "Bow" || nome == "Club" || nome == "ArrowWood" || nome == "ArrowFire" || nome == "ArrowFlint";
        }

        /// <summary>
        /// Puts the rod recipe at index 0 of a recipe list, but only when the list holds a recipe
        /// for an EhBancada item with a station. It moves an existing rod recipe up, leaves it if
        /// it is already first, or inserts the registered one. Both list patches call this, and the
        /// second call finds the rod at index 0, so it is not inserted twice.
        /// </summary>
        public static void ColocarNaLista(List<Recipe> lista)
        {
            if (Inst == null || !Inst.Ligado.Value || lista == null) return;

            CraftingStation bancada = null;
            int vara = -1;

            for (int i = 0; i < lista.Count; i++)
            {
                Recipe receita = lista[i];
                if (receita == null || receita.m_item == null || receita.m_item.gameObject == null) continue;

                string nome = receita.m_item.gameObject.name;
                if (nome == "FishingRod") vara = i;
                if (bancada == null && EhBancada(nome) && receita.m_craftingStation != null) bancada = receita.m_craftingStation;
            }

            if (bancada == null) return;

            if (vara > 0)
            {
                Recipe receita = lista[vara];
                lista.RemoveAt(vara);
                lista.Insert(0, receita);
                AvisarLista();
                return;
            }

            if (vara == 0)
            {
                AvisarLista();
                return;
            }

            Recipe nova = ReceitaDaBancada(bancada);
            if (nova == null) return;
            lista.Insert(0, nova);
            AvisarLista();
        }

        /// <summary>
        /// Logs only the first time the rod is placed in a list.
        /// </summary>
        private static void AvisarLista()
        {
            if (Inst == null || Inst.entrouNaLista) return;
            Inst.entrouNaLista = true;
            Inst.Logger.LogInfo("Vara de pescar entrou no topo da producao");
        }

        /// <summary>
        /// Points the shared recipe at the station the list came from, and enables it at level 1,
        /// registering it first if needed. The same Recipe object is changed each time.
        /// </summary>
        private static Recipe ReceitaDaBancada(CraftingStation bancada)
        {
            if (Receita != null)
            {
                Receita.m_craftingStation = bancada;
                Receita.m_enabled = true;
                Receita.m_minStationLevel = 1;
                return Receita;
            }

            if (ObjectDB.instance == null) return null;
            Registrar(ObjectDB.instance);
            if (Receita == null) return null;

            Receita.m_craftingStation = bancada;
            Receita.m_enabled = true;
            Receita.m_minStationLevel = 1;
            return Receita;
        }

        /// <summary>
        /// Runs after the game has built the local player's available recipes, so the rod is added
        /// or moved last.
        /// </summary>
        [HarmonyPatch(typeof(Player), "GetAvailableRecipes")]
        private static class NoTopo
        {
            private static void Postfix(Player __instance, ref List<Recipe> available)
            {
                if (Inst == null || !Inst.Ligado.Value || available == null) return;
                if (__instance != Player.m_localPlayer) return;
                ColocarNaLista(available);
            }
        }

        /// <summary>
        /// Runs before the crafting panel builds its rows. Harmony injects recipes by the patched
        /// method's parameter name.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGui), "UpdateRecipeList")]
        private static class NaAba
        {
            private static void Prefix(List<Recipe> recipes)
            {
                ColocarNaLista(recipes);
            }
        }

        /// <summary>
        /// Registers again whenever an ObjectDB wakes, so the live database holds the recipe.
        /// </summary>
        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        private static class AoAcordar
        {
            private static void Postfix(ObjectDB __instance)
            {
                Registrar(__instance);
            }
        }

        /// <summary>
        /// Registers again after a database copy, so the copied database ends up with the recipe.
        /// </summary>
        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        private static class AoCopiar
        {
            private static void Postfix(ObjectDB __instance)
            {
                Registrar(__instance);
            }
        }

        /// <summary>
        /// Returning false skips Attack.Start, so the local player's rod never starts the game's
        /// own attack and clicks stay free for the minigame. ___m_character is Attack's private
        /// field, injected by Harmony.
        /// </summary>
        [HarmonyPatch(typeof(Attack), "Start")]
        private static class SemAtaqueDaVara
        {
            private static bool Prefix(Humanoid ___m_character)
            {
                if (Inst == null || !Inst.Ligado.Value) return true;
                if (___m_character != Player.m_localPlayer) return true;
                if (!ComVara(Player.m_localPlayer)) return true;
                return false;
            }
        }

        /// <summary>
        /// Skips the game's own HaveAmmo for the local player holding the rod and reports false.
        /// </summary>
        [HarmonyPatch(typeof(Attack), "HaveAmmo")]
        private static class SemAvisoDeIsca
        {
            private static bool Prefix(Humanoid ___m_character, ref bool __result)
            {
                if (Inst == null || !Inst.Ligado.Value) return true;
                if (___m_character != Player.m_localPlayer) return true;
                if (!ComVara(Player.m_localPlayer)) return true;
                __result = false;
                return false;
            }
        }

        /// <summary>
        /// Skips StartAttack for the local player holding the rod and reports that no attack
        /// started.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), "StartAttack")]
        private static class SemAtaqueVanilla
        {
            private static bool Prefix(Humanoid __instance, ref bool __result)
            {
                if (Inst == null || !Inst.Ligado.Value) return true;
                Player jogador = __instance as Player;
                if (jogador == null || Player.m_localPlayer != jogador) return true;
                if (!ComVara(jogador)) return true;
                __result = false;
                return false;
            }
        }

        /// <summary>
        /// Forces TakeInput to report false during a locked cast, so the player's movement input is
        /// not taken.
        /// </summary>
        [HarmonyPatch(typeof(Player), "TakeInput")]
        private static class SemAndar
        {
            private static void Postfix(ref bool __result)
            {
                if (Travado()) __result = false;
            }
        }

        /// <summary>
        /// Zeroes the mouse delta for every caller during a locked cast, so the camera does not
        /// turn while the player holds the button.
        /// </summary>
        [HarmonyPatch(typeof(ZInput), "GetMouseDelta")]
        private static class SemOlhar
        {
            private static bool Prefix(ref Vector2 __result)
            {
                if (!Travado()) return true;
                __result = Vector2.zero;
                return false;
            }
        }
    }
}

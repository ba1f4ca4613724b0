/*
 * Answers the assistant panel with fixed Portuguese text chosen by keyword matching, with no
 * network access. Reply refreshes the PcSpecs snapshot and normalises the question to lower case
 * without accents. It then rejects clearly off-topic input and tries to recognise a game, first
 * from an alias table and then by cutting a title out of phrases such as "deixar o …". Any
 * recognised game gets a plan assembled by LivePlan and GameTips, with the hardware figures mixed
 * in. Otherwise an ordered chain of substring checks picks one fixed answer, and the first
 * matching branch wins.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

// UltraLeve assistant — offline, in-app only, tuned for live FPS. No OpenAI / internet.
internal static class Assist
{
    public static string Welcome()
    {
        // Refreshed first so the greeting shows current RAM, CPU, GPU and vendor values.
        PcSpecs.Refresh();
        var sb = new StringBuilder();
        sb.AppendLine("IA MIST  ·  assistente do UltraLeve");
        sb.AppendLine(PcSpecs.RamGb + " GB RAM  ·  " + PcSpecs.Cpu);
        sb.AppendLine(PcSpecs.Gpu + " [" + PcSpecs.Vendor + "]");
        sb.AppendLine();
        sb.AppendLine("Eu respondo em tempo real so sobre este app e como deixar um jogo mais fluido.");
        sb.AppendLine("Ex.: como usar o UltraLeve  |  deixar o GTA mais live  |  Ctrl+F2  |  restaurar padroes");
        return sb.ToString();
    }

    public static string Reply(string q)
    {
        // Refreshed on every question because LivePlan reads these figures.
        PcSpecs.Refresh();
        // Handles null, empty and whitespace-only input here, before Trim and Norm would see it.
        if (string.IsNullOrWhiteSpace(q))
            return "Pergunte sobre o UltraLeve ou escreva o nome do jogo. Ex.: deixar o Roblox mais live.";

        string raw = q.Trim();
        // Matching uses the normalised n, while raw keeps the original casing so a guessed title
        // is echoed as the user typed it.
        string n = Norm(raw);

        // Runs before game detection, but IsOffTopic returns false whenever an app keyword or a
        // known game alias is present, so it rejects only clearly unrelated questions.
        if (IsOffTopic(n))
            return "Eu so falo do UltraLeve e de como deixar um jogo mais fluido. Pergunte o nome do jogo ou como usar o app.";

        string game = DetectGame(n);
        // The alias table is tried first, and free-text title extraction is used only when no
        // alias matched.
        if (game == null)
            game = GuessTitle(raw, n);

        // Any detected or guessed game gets the full plan, so the keyword branches below run only
        // when no title was found.
        if (game != null)
            return LivePlan(game, n);

        // Branch order decides the answer because the substring tests overlap. For example,
        // "atalho" is caught here before the icon branch further down. The next branch's "como"
        // and "app" catch most how-to phrasing before any mode-specific answer.
        if (Has(n, "ctrl", "f2", "atalho", "zoom", "tela cheia", "estica"))
            return "Ctrl+F2 e o unico jeito de ligar o zoom. Clique na janela do jogo (qualquer jogo, em JANELA) e aperte Ctrl+F2. A imagem estica no monitor, o Windows nao muda de resolucao e o FPS do jogo fica o da resolucao baixa. Aperte de novo para sair. Nao tem botao no menu.";

        if (Has(n, "usar", "como", "comeco", "comeca", "tutorial", "ajuda", "o que e", "oque e", "ultraleve", "aplicativo", "app"))
            return AppHowTo();

        // This is a substring test, so any word containing "leve" reaches this branch if no
        // earlier branch matched.
        if (Has(n, "leve"))
            return "Modo LEVE e para Chrome, Discord e YouTube. Na aba OTIMIZAR escolha LEVE e clique OTIMIZAR. Para jogo use JOGOS ou MIST, nao LEVE.";
        // Mouse questions are excluded here so they reach the cursor branch.
        if (Has(n, "mist") && !Has(n, "mouse"))
            return "Modo MIST e o perfil mais agressivo de FPS, sem limpar RAM no meio da partida. Escolha MIST, OTIMIZAR e reinicie o PC. Depois TEMPO REAL ON. No jogo: VSync off e graficos baixos. Ctrl+F2 so se o jogo estiver em janela.";
        if (Has(n, "jogos", "modo jogo"))
            return "Modo JOGOS vale para qualquer titulo. Escolha JOGOS, OTIMIZAR, reinicie. Feche o navegador. VSync off. TEMPO REAL ON. Se quiser a imagem grande sem subir a resolucao do Windows: jogo em janela e Ctrl+F2.";
        if (Has(n, "tempo real", "live do app", "120"))
            return "TEMPO REAL no painel so mantem o timer 1 ms e sobe a prioridade do jogo. Nao limpa memoria. Deixe ON enquanto joga. Intervalo fica em CONFIG. Isso ajuda qualquer jogo a responder mais rapido.";
        if (Has(n, "hud"))
            return "HUD mostra CPU e RAM a cada 1,5 s, de proposito leve para nao comer FPS. JOGO ON quando detecta jogo. FPS verdadeiro e o do proprio jogo (F9, Steam, GeForce).";
        if (Has(n, "chave", "serial", "ativar", "licen", "pirat"))
            return "Na primeira abertura cole a chave ULVE do e-mail da compra. O app grava um arquivo oculto neste PC e nao pede de novo. HUD, boot e tempo real nao pedem chave.";
        if (Has(n, "restaur", "padrao", "voltar", "desfazer", "ponto"))
            return "Antes do OTIMIZAR o app tenta criar um ponto de restauracao do Windows. Na aba AVANCADO tem Restaurar Padroes, que devolve as chaves de registro que o UltraLeve mudou. Reinicie depois.";
        if (Has(n, "game bar", "gamebar", "gravar tela", "xbox"))
            return "Se voce grava a tela com a Game Bar, abra AVANCADO e marque Manter a Game Bar ativada antes de OTIMIZAR. Sem isso o perfil JOGOS/MIST desliga captura.";
        if (Has(n, "amd", "radeon", "gpu", "placa", "nvidia", "geforce"))
            return "Aba AMD / GPU pede o estado maximo de energia da placa. Nao e overclock. 100% de uso so aparece com jogo pesado. Aplique, reinicie, e no Adrenalin/NVIDIA use desempenho, nao economia.";
        if (Has(n, "mouse", "cursor", "sumiu", "some"))
            return "O zoom nao esconde mais o mouse. Se sumir: Ctrl+F3. O menu continua clicavel no Ctrl+F2 porque o overlay fura um buraco em cima do painel.";
        if (Has(n, "otimiz", "aplicar", "reinic"))
            return "OTIMIZAR grava o perfil no Windows. Reinicie depois. Sem reinicio a GPU pode ficar no perfil antigo. Depois abra o jogo, VSync off, TEMPO REAL ON.";
        if (Has(n, "ram", "memoria", "limp"))
            return "Nao limpe RAM enquanto joga. Isso causava stutter em qualquer jogo. O UltraLeve nao faz mais isso. Feche o Chrome antes da partida se a RAM estiver cheia.";
        if (Has(n, "hags", "stutter", "trav", "lag", "delay", "input"))
            return "Lag/stutter: OTIMIZAR (HAGS off), nao limpar RAM, fechar overlay do Discord/NVIDIA, VSync off, TEMPO REAL ON. Me diga o nome do jogo que eu monto o plano dele.";
        if (Has(n, "icone", "atalho", "abrir"))
            return "Abra pelo atalho UltraLeve - MIST PROJECT na area de trabalho. Deve aparecer o icone da mascara. Se abrir um MIST antigo, feche e use o atalho novo.";
        // Performance wording without a recognised title leads to a request for the game's name.
        if (WantsLive(n))
            return "Qual jogo? Escreva o nome (GTA, Roblox, Valorant, Mon Bazou, CS2...). Eu monto o passo a passo no UltraLeve e no proprio jogo.";

        // Fallback reply when nothing else matched.
        return "Posso ajudar com o app (modos, OTIMIZAR, Tempo real, Ctrl+F2, GPU) ou com um jogo especifico. Escreva: deixar o NOME DO JOGO mais live.";
    }

    private static string AppHowTo()
    {
        return "Como usar o UltraLeve:\r\n"
             + "1) Escolha LEVE (apps), JOGOS (qualquer jogo) ou MIST (maximo).\r\n"
             + "2) Clique OTIMIZAR e reinicie o PC.\r\n"
             + "3) Feche Chrome e overlay.\r\n"
             + "4) No jogo: VSync off, graficos baixos, janela se quiser zoom.\r\n"
             + "5) TEMPO REAL ON.\r\n"
             + "6) Clique no jogo e Ctrl+F2 para esticar a imagem sem mudar a resolucao do Windows.\r\n"
             + "Diga o nome do jogo se quiser o plano dele.";
    }

    /// <summary>
    /// Builds the plan in three blocks: steps inside the app, then tips for the title, then
    /// hardware advice. WeakGpu chooses which mode label is suggested. The low-resolution warning
    /// is added when the GPU is weak or RAM is 8 GB or less; 8 GB adds it, while 16 GB with a
    /// strong GPU does not.
    /// </summary>
    private static string LivePlan(string game, string n)
    {
        var sb = new StringBuilder();
        // The GPU name is cut to at most 28 characters by Short.
        sb.AppendLine("Plano para deixar " + game + " mais live no seu PC (" + PcSpecs.Vendor + " " + Short(PcSpecs.Gpu, 28) + ", " + PcSpecs.RamGb + " GB RAM):");
        sb.AppendLine();
        sb.AppendLine("No UltraLeve");
        sb.AppendLine("1. Modo " + (PcSpecs.WeakGpu ? "JOGOS" : "JOGOS ou MIST") + " > OTIMIZAR > reinicie.");
        sb.AppendLine("2. TEMPO REAL ON. Feche Chrome e overlay do Discord. Se gravar com Game Bar, marque isso em AVANCADO antes do OTIMIZAR.");
        sb.AppendLine("3. Abra " + game + " em JANELA, clique nele e Ctrl+F2 se quiser a imagem grande sem subir a resolucao do Windows (FPS da resolucao baixa).");
        sb.AppendLine();
        sb.AppendLine("No " + game);
        sb.AppendLine(GameTips(game));
        if (PcSpecs.WeakGpu || PcSpecs.RamGb <= 8)
            sb.AppendLine("Seu setup pede resolucao interna baixa e sombras no minimo. Nao suba o Windows para 4K.");
        sb.AppendLine("Nao limpe RAM no meio da partida. Isso mata a fluidez.");
        // TrimEnd removes the line break left by the final AppendLine.
        return sb.ToString().TrimEnd();
    }

    private static string GameTips(string game)
    {
        // Matches on the normalised display name, so alias-table names and guessed titles go
        // through the same checks. The first substring hit wins and anything unmatched gets the
        // generic tips. Short keys also match inside longer guessed titles; for example, a guessed
        // title containing "park" gets the tips for the "ark" check.
        string g = Norm(game);
        if (g.Contains("mon bazou"))
            return "VSync off. Resolucao interna baixa (512x384 ou 800x600). Janela. Ctrl+F2 para preencher o monitor. Feche o launcher em segundo plano.";
        if (g.Contains("gta") || g.Contains("five"))
            return "VSync off (no XML da Rockstar VSync=0). Pause on focus loss off. Pop-in/sombras baixas. Fullscreen windowed ou janela+Ctrl+F2. Nao use MSAA alto.";
        if (g.Contains("roblox"))
            return "Graficos manuais no minimo. VSync off se aparecer. Feche o navegador. Janela ou tela cheia. Ctrl+F2 se estiver em janela.";
        if (g.Contains("valorant"))
            return "Tela cheia, VSync off, MSAA off, sombras baixas, NVIDIA Reflex on se tiver. 1280x960 ou menor ajuda muito. Nao use zoom se o jogo ja estiver exclusivo.";
        if (g.Contains("fortnite"))
            return "Performance mode se o PC for fraco. VSync off, 3D resolution 50-80%, sombras off, nanite/lumen off. Feche o launcher overlay.";
        if (g.Contains("cs2") || g.Contains("counter"))
            return "Tela cheia, VSync off, MSAA 2x no maximo, sombras baixas, FidelityFX off. 4:3 esticado no jogo se quiser, ou janela+Ctrl+F2.";
        if (g.Contains("minecraft"))
            return "VSync off, nuvens off, render distance 6-10, particles minimo, Fancy off. Se for Java, feche outras abas. Janela+Ctrl+F2 se quiser.";
        if (g.Contains("league") || g.Contains("lol"))
            return "Sombras off, char/env baixo, VSync off. Feche o client overlay se puder. 1280x720 no cliente se o FPS cair.";
        if (g.Contains("apex"))
            return "Tela cheia, VSync off, Adaptive Resolution 0, sombras baixas, model detail baixo. Origin/EA overlay off.";
        if (g.Contains("warzone") || g.Contains("cod"))
            return "Render resolution 70-80%, VSync off, texturas media/baixa, sombras baixas, FidelityFX/CAS on se precisar de nitidez sem custo.";
        if (g.Contains("elden") || g.Contains("sekiro") || g.Contains("souls"))
            return "VSync off, sombras media, SSAO off, motion blur off. Esses jogos travam mais com overlay do que com textura alta.";
        if (g.Contains("red dead") || g.Contains("rdr"))
            return "VSync off, MSAA off, TAA medio, resolution scale 0.75-0.85, grass baixo. Nao use 4K no Windows.";
        if (g.Contains("fifa") || g.Contains("fc 2") || g.Contains("ea fc"))
            return "Tela cheia, VSync off, crowds baixo, crowds/effects baixo. Origin overlay off.";
        if (g.Contains("rocket"))
            return "VSync off, AA off, render quality performance, vertical sync off. 120+ so se o monitor aguentar; o live e VSync off + TEMPO REAL.";
        if (g.Contains("rust") || g.Contains("ark") || g.Contains("palworld"))
            return "Esses comem RAM. Feche o Chrome. Sombras baixas, draw distance medio. VSync off. TEMPO REAL ON.";
        if (g.Contains("phasmophobia") || g.Contains("lethal") || g.Contains("forest"))
            return "Unity: VSync off, qualidade baixa, janela+Ctrl+F2 se quiser tela grande sem custo de resolucao.";
        if (g.Contains("stardew") || g.Contains("terraria") || g.Contains("among"))
            return "Ja sao leves. VSync off, feche overlay. Ctrl+F2 se a janela for pequena.";
        if (g.Contains("free fire") || g.Contains("emulador") || g.Contains("bluestacks") || g.Contains("msi") || g.Contains("ldplayer"))
            return "No emulador: 2-3 nucleos, 2-3 GB RAM, 1280x720, 30-60 FPS cap se esquentar, VT ligado na BIOS. No UltraLeve: JOGOS + OTIMIZAR + TEMPO REAL. Feche Chrome.";
        return "VSync off, sombras/MSAA no minimo, resolucao interna baixa, tela em janela se for usar Ctrl+F2. Feche overlay. Isso vale para quase qualquer jogo.";
    }

    private static bool WantsLive(string n)
    {
        // Performance-intent words, tested as substrings of the normalised text.
        return Has(n, "live", "fluido", "fps", "lag", "trav", "stutter", "liso", "rapido", "desempenho", "otimiz", "melhorar", "subir", "cair");
    }

    private static string DetectGame(string n)
    {
        // The table is rebuilt on every call. Keys are lower case because n is already normalised.
        // The comparer affects only key lookup, which never happens here: the loop below scans
        // every entry with a case-sensitive search.
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        map["mon bazou"] = "Mon Bazou";
        map["bazou"] = "Mon Bazou";
        map["gta 5"] = "GTA V";
        map["gta v"] = "GTA V";
        map["gta"] = "GTA V";
        map["fivem"] = "FiveM";
        map["five m"] = "FiveM";
        map["roblox"] = "Roblox";
        map["valorant"] = "Valorant";
        map["fortnite"] = "Fortnite";
        map["cs2"] = "CS2";
        map["cs 2"] = "CS2";
        map["csgo"] = "CS2";
        map["counter strike"] = "CS2";
        map["minecraft"] = "Minecraft";
        map["league"] = "League of Legends";
        map["lol"] = "League of Legends";
        map["apex"] = "Apex Legends";
        map["warzone"] = "Warzone";
        map["cod"] = "Call of Duty";
        map["elden"] = "Elden Ring";
        map["sekiro"] = "Sekiro";
        map["red dead"] = "Red Dead Redemption 2";
        map["rdr"] = "Red Dead Redemption 2";
        map["fifa"] = "EA FC";
        map["ea fc"] = "EA FC";
        map["rocket"] = "Rocket League";
        map["rust"] = "Rust";
        map["ark"] = "ARK";
        map["palworld"] = "Palworld";
        map["phasmophobia"] = "Phasmophobia";
        map["lethal"] = "Lethal Company";
        map["the forest"] = "The Forest";
        map["stardew"] = "Stardew Valley";
        map["terraria"] = "Terraria";
        map["among us"] = "Among Us";
        map["free fire"] = "Free Fire";
        map["bluestacks"] = "emulador";
        map["emulador"] = "emulador";
        map["dota"] = "Dota 2";
        map["pubg"] = "PUBG";
        map["tarkov"] = "Escape from Tarkov";
        map["witcher"] = "The Witcher 3";
        // The first entry found in n, in enumeration order, wins. A key must not touch a letter on
        // either side, so "codigo" or "frustrado" don't match "cod" or "rust", while "gta5" still
        // matches "gta".
        foreach (var kv in map)
            if (Regex.IsMatch(n, "(?<![a-z])" + Regex.Escape(kv.Key) + "(?![a-z])"))
                return kv.Value;
        return null;
    }

    private static string GuessTitle(string raw, string n)
    {
        // Extraction is attempted only when the question contains one of these trigger words.
        if (!Has(n, "jogo", "deixar", "live", "fps", "fluido", "no "))
            return null;
        // Positions found in the lower-cased copy are applied to raw, so the cut assumes
        // lower-casing left every character at the same index.
        string r = raw.ToLowerInvariant();
        string[] markers = { "deixar o ", "deixar a ", "no jogo ", "o jogo ", "pro jogo ", "para o " };
        // Markers are tried in list order, not by position in the text, and only the first
        // occurrence of each is used. Past the two "deixar" markers a title is taken only from a
        // question about performance, so "o atalho nao funciona no jogo quando..." keeps its
        // keyword answer.
        foreach (string b in markers)
        {
            int i = r.IndexOf(b, StringComparison.Ordinal);
            if (i >= 0 && (b.StartsWith("deixar", StringComparison.Ordinal) || WantsLive(n)))
            {
                string rest = raw.Substring(i + b.Length).Trim();
                // Keeps the text up to the first " mais", " no ", " com ", " para" or "?", and
                // keeps the whole rest when none is present. For example, "Como deixar o Meu Jogo
                // mais live?" yields "Meu Jogo".
                string cand = rest.Split(new[] { " mais", " no ", " com ", " para", "?" }, StringSplitOptions.None)[0].Trim();
                // Candidates shorter than 3 or longer than 40 characters are dropped and the next
                // marker is tried.
                if (cand.Length >= 3 && cand.Length <= 40)
                    return cand;
            }
        }
        return null;
    }

    private static bool IsOffTopic(string n)
    {
        // Returns true only when no on-topic word or game alias appears and one of the listed
        // unrelated words does. Everything else counts as on topic and continues through Reply.
        if (Has(n, "ultraleve", "mist", "otimiz", "fps", "jogo", "jogos", "live", "lag", "gpu", "ram", "ctrl", "zoom", "hud", "amd", "vsync", "atalho", "painel", "tempo real", "fluido", "stutter"))
            return false;
        if (DetectGame(n) != null)
            return false;
        if (Has(n, "tarefa", "prova", "namor", "receita", "piada", "clima", "noticia", "politic", "bitcoin", "namoro"))
            return true;
        return false;
    }

    private static bool Has(string n, params string[] keys)
    {
        // True when any key is a case-sensitive substring of n, which is why every caller passes
        // lower-case, unaccented keys.
        foreach (string k in keys)
            if (n.IndexOf(k, StringComparison.Ordinal) >= 0)
                return true;
        return false;
    }

    private static string Norm(string s)
    {
        // Lower-cases with the invariant culture, then maps common Portuguese accented vowels and
        // ç to plain letters one character for one, so the length is preserved. For example,
        // "Configuração" becomes "configuracao". Other characters pass through unchanged.
        s = s.ToLowerInvariant();
        var sb = new StringBuilder(s.Length);
        foreach (char c in s)
        {
            if (c == 'á' || c == 'à' || c == 'ã' || c == 'â') sb.Append('a');
            else if (c == 'é' || c == 'ê') sb.Append('e');
            else if (c == 'í') sb.Append('i');
            else if (c == 'ó' || c == 'ô' || c == 'õ') sb.Append('o');
            else if (c == 'ú' || c == 'ü') sb.Append('u');
            else if (c == 'ç') sb.Append('c');
            else sb.Append(c);
        }
        return sb.ToString();
    }

    private static string Short(string s, int n)
    {
        // Null or empty input is returned as is. Longer text is truncated to n characters with no
        // ellipsis.
        if (string.IsNullOrEmpty(s) || s.Length <= n) return s;
        return s.Substring(0, n);
    }
}

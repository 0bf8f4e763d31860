/*
 * Supplies all player-visible text as arrays indexed by a language number (0 English, then 中文,
 * 日本語, 한국어, Tiếng Việt) and works out which number is active. Idx reads the saved Language entry,
 * or on "Auto" follows the game's locale code, and Pick, ModeName and ModeNameList index with it.
 * Rows hold each config entry's section, name and description per language, and LangHost looks
 * them up by Id to bind and later rename the entries. TryParseMode accepts a mode name in any
 * language or the enum name, so a value saved under another language still parses.
 */
using System;

namespace ShopkeeperMood
{
    // Player-visible text: config entries (section/name/description), the mode names and the HUD toast. Five languages:
    // English, 中文, 日本語, 한국어, Tiếng Việt.
    internal static class Lang
    {
        public const int En = 0;      // index into the table below
        // display value options in the config dropdown; option i maps to text index i-1, "Auto" follows the game
        public static readonly string[] Options = { "Auto", "English", "中文", "日本語", "한국어", "Tiếng Việt" };

        // the saved language choice
        internal static BepInEx.Configuration.ConfigEntry<string> Cur;

        /// <summary>
        /// Cached lowercase game locale code and the unscaled time it was read; the null code
        /// forces the first read, whatever the start time.
        /// </summary>
        static string _autoCode; static float _autoAt = -99f;
        /// <summary>
        /// Options[0] is "Auto", so the loop starts at 1 and returns i-1: "日本語" is Options[3] and
        /// gives index 2. A null Cur, "Auto" or any unlisted text falls through to the game's
        /// language.
        /// </summary>
        public static int Idx
        {
            get
            {
                string o = Cur != null ? Cur.Value : "Auto";
                for (int i = 1; i < Options.Length; i++)
                    if (o == Options[i]) return i - 1;
                return FromGame();
            }
        }
        // the game's language code is cached for a second so repeated lookups stay cheap
        static int FromGame()
        {
            // Unscaled time keeps the one-second refresh working while the game's time scale is
            // zero.
            if (_autoCode == null || UnityEngine.Time.unscaledTime - _autoAt > 1f)
            {
                _autoAt = UnityEngine.Time.unscaledTime;
                // A null code or any exception from the game call both end up as "en", so the
                // prefix checks below never see null.
                try { _autoCode = (SemiFunc.LocaleGetCode() ?? "en").ToLowerInvariant(); }
                catch { _autoCode = "en"; }
            }
            // Matched by prefix, so region variants map too: "zh-cn" gives 1, "ja-jp" gives 2; any
            // other code gives English.
            if (_autoCode.StartsWith("zh")) return 1;
            if (_autoCode.StartsWith("ja")) return 2;
            if (_autoCode.StartsWith("ko")) return 3;
            if (_autoCode.StartsWith("vi")) return 4;
            return En;
        }
        /// <summary>
        /// Arguments follow table order; a missing or empty entry falls back to English, e.g.
        /// Pick("a", "b") with index 3 returns "a".
        /// </summary>
        public static string Pick(params string[] v) { int i = Idx; return i < v.Length && !string.IsNullOrEmpty(v[i]) ? v[i] : v[En]; }
        public static string HostOnly { get { return Pick("Host only", "只有主机可以切换", "ホストのみ切り替え可能", "호스트만 전환할 수 있습니다", "Chỉ chủ phòng mới đổi được"); } }
        public static string Title { get { return Pick("Shop robot", "商店机器人", "ショップロボット", "상점 로봇", "Robot cửa hàng"); } }

        /// <summary>
        /// Row index is the enum value, so ModeNames must stay in Mood order.
        /// </summary>
        public static string ModeName(Mood m) { return ModeNames[(int)m][Idx]; }
        /// <summary>
        /// Always three names in the active language; LangHost uses them as the mode entry's
        /// allowed values.
        /// </summary>
        public static string[] ModeNameList() { int i = Idx; return new[] { ModeNames[0][i], ModeNames[1][i], ModeNames[2][i] }; }
        /// <summary>
        /// Returns false with AlwaysDiscount on null or blank input; otherwise the out value is set
        /// by a match below.
        /// </summary>
        public static bool TryParseMode(string s, out Mood mood)
        {
            mood = Mood.AlwaysDiscount;
            if (string.IsNullOrWhiteSpace(s)) return false;
            // Surrounding whitespace and double quotes are stripped, so "\"Always refuse\""
            // matches.
            s = s.Trim().Trim('"');
            // Any language's name matches, ignoring case, so "永远拒绝" gives AlwaysRefuse even when
            // the active language is English.
            for (int m = 0; m < ModeNames.Length; m++)
                foreach (string name in ModeNames[m])
                    if (string.Equals(name, s, StringComparison.OrdinalIgnoreCase)) { mood = (Mood)m; return true; }
            return Enum.TryParse(s, true, out mood); // the fixed English names
        }

        /// <summary>
        /// Linear search by Id; an unknown id gives null.
        /// </summary>
        internal static Row Find(string id)
        {
            foreach (Row r in Rows)
                if (r.Id == id) return r;
            return null;
        }

        /// <summary>
        /// One row per Mood value, one column per language index.
        /// </summary>
        static readonly string[][] ModeNames = {
            new[] { "Vanilla", "原版", "通常", "기본", "Gốc" },
            new[] { "Always discount", "永远打折", "常に割引", "항상 할인", "Luôn giảm giá" },
            new[] { "Always refuse", "永远拒绝", "常に拒否", "항상 거절", "Luôn từ chối" },
        };

        /// <summary>
        /// Section titles per language, shared by the rows that set them as Sec.
        /// </summary>
        static readonly string[] SecGeneral = { "1.General", "1.常规", "1.一般", "1.일반", "1.Chung" };
        static readonly string[] SecRefuse = { "2.AlwaysRefuse", "2.永远拒绝", "2.常に拒否", "2.항상 거절", "2.Luôn từ chối" };

        /// <summary>
        /// Sec, Name and Desc are each indexed by the language number, so each array needs five
        /// entries in table order.
        /// </summary>
        internal class Row
        {
            public string Id;
            public string[] Sec, Name, Desc;
        }

        /// <summary>
        /// Each Id must match the id passed to LangHost.Bind or BindMode and, where present, the key
        /// in LangHost.Legacy.
        /// </summary>
        internal static readonly Row[] Rows = {
            new Row {
                // This row is bound through LangHost.BindMode, which stores the localized mode
                // name rather than the enum.
                Id = "mode", Sec = SecGeneral,
                Name = new[] { "Mode", "模式", "モード", "모드", "Chế độ" },
                Desc = new[] {
                    "Vanilla = original behaviour. AlwaysDiscount = the robot always picks the item up, inspects it and gives a discount, and never throws it away. AlwaysRefuse = the robot always refuses and throws the item away; if you keep presenting items after enough refusals, it gets angry, throws the item violently and the item explodes, then the count restarts. Host only, other players are synced automatically.",
                    "Vanilla = 原版行为。AlwaysDiscount = 永远打折：机器人每次都会拿起物品观察并打折，不会扔掉。AlwaysRefuse = 永远拒绝：机器人直接把物品扔掉；连续被拒绝若干次后如果还继续给它，它会生气，暴力扔掉物品并使其爆炸，然后重新计数。仅主机需要，其他玩家自动同步。",
                    "Vanilla = 通常の動作。AlwaysDiscount = 常に割引：ロボットは毎回アイテムを手に取って観察し、割引して、投げ捨てません。AlwaysRefuse = 常に拒否：アイテムを投げ捨てます。連続で拒否された後もアイテムを見せ続けると怒って乱暴に投げ、アイテムが爆発し、カウントがリセットされます。ホストのみ有効で、他のプレイヤーには自動で同期されます。",
                    "Vanilla = 기본 동작. AlwaysDiscount = 항상 할인: 로봇이 매번 아이템을 집어 살펴보고 할인해 주며 절대 던지지 않습니다. AlwaysRefuse = 항상 거절: 로봇이 아이템을 던져 버립니다. 연속으로 거절한 뒤에도 계속 아이템을 보여 주면 화가 나서 아이템을 세게 던지고 폭발시킨 다음 횟수를 초기화합니다. 호스트만 적용되며 다른 플레이어에게 자동으로 동기화됩니다.",
                    "Vanilla = hành vi gốc. AlwaysDiscount = luôn giảm giá: robot lần nào cũng nhặt món đồ lên xem và giảm giá, không bao giờ ném đi. AlwaysRefuse = luôn từ chối: robot ném món đồ đi; sau một số lần từ chối liên tiếp, nếu bạn vẫn đưa đồ tiếp, nó sẽ nổi giận, ném mạnh và làm món đồ phát nổ, rồi đếm lại từ đầu. Chỉ chủ phòng cần cài, người chơi khác được đồng bộ tự động.",
                }
            },
            new Row {
                Id = "key", Sec = SecGeneral,
                Name = new[] { "Cycle mode key", "切换模式快捷键", "モード切替キー", "모드 전환 키", "Phím đổi chế độ" },
                Desc = new[] {
                    "Host only: press in game to cycle Vanilla, AlwaysDiscount, AlwaysRefuse.",
                    "仅主机：游戏内按下后依次切换 原版、永远打折、永远拒绝。",
                    "ホストのみ：ゲーム中に押すと 通常、常に割引、常に拒否 の順に切り替わります。",
                    "호스트 전용: 게임 중에 누르면 기본, 항상 할인, 항상 거절 순서로 전환됩니다.",
                    "Chỉ chủ phòng: nhấn trong game để chuyển lần lượt Gốc, Luôn giảm giá, Luôn từ chối.",
                }
            },
            new Row {
                Id = "toast", Sec = SecGeneral,
                Name = new[] { "Show on-screen message", "显示屏幕提示", "画面メッセージを表示", "화면 메시지 표시", "Hiện thông báo trên màn hình" },
                Desc = new[] {
                    "Show a short message when the mode changes.",
                    "切换模式时在屏幕上显示一条简短提示。",
                    "モードを切り替えたときに短いメッセージを表示します。",
                    "모드를 전환할 때 짧은 메시지를 표시합니다.",
                    "Hiện một thông báo ngắn khi đổi chế độ.",
                }
            },
            new Row {
                Id = "angry", Sec = SecRefuse,
                Name = new[] { "Angry violent throw", "愤怒暴力扔出", "怒りの乱暴な投げ捨て", "분노의 거친 던지기", "Ném giận dữ" },
                Desc = new[] {
                    "AlwaysRefuse only. After the refusal limit, the next item you present makes the robot angry: it throws the item violently and the item explodes. Then the count restarts. Off = it just keeps refusing politely.",
                    "仅「永远拒绝」模式。拒绝达到上限后，再给它的下一件物品会让它生气：暴力扔掉并使物品爆炸，之后重新计数。关闭则一直只是普通拒绝。",
                    "「常に拒否」モード専用。拒否回数が上限に達した後に次のアイテムを見せると怒って乱暴に投げ、アイテムが爆発します。その後カウントはリセットされます。オフなら通常の拒否のみ行います。",
                    "'항상 거절' 모드 전용. 거절 횟수가 한도에 도달한 뒤 다음 아이템을 보여 주면 로봇이 화가 나서 아이템을 거칠게 던지고 폭발시킵니다. 이후 횟수가 초기화됩니다. 끄면 계속 일반 거절만 합니다.",
                    "Chỉ dành cho chế độ Luôn từ chối. Khi đạt giới hạn số lần từ chối, món đồ tiếp theo bạn đưa sẽ làm robot nổi giận: nó ném mạnh và món đồ phát nổ, sau đó đếm lại từ đầu. Tắt = chỉ từ chối bình thường.",
                }
            },
            new Row {
                Id = "limit", Sec = SecRefuse,
                Name = new[] { "Refusals before anger", "生气前的拒绝次数", "怒るまでの拒否回数", "화내기 전 거절 횟수", "Số lần từ chối trước khi giận" },
                Desc = new[] {
                    "How many plain refusals (item thrown away) happen before the robot gets angry. Default 3.",
                    "机器人生气之前，会先普通拒绝（扔掉物品）多少次。默认 3。",
                    "怒るまでに通常の拒否（アイテムを投げ捨てる）を何回行うか。既定値は 3。",
                    "로봇이 화내기 전에 일반 거절(아이템 던지기)을 몇 번 하는지. 기본값 3.",
                    "Số lần từ chối thường (ném đồ đi) trước khi robot nổi giận. Mặc định 3.",
                }
            },
        };
    }
}

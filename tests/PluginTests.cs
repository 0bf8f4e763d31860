using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The plugin keeps static state, so tests run one at a time; each host run destroys its plugin at the end.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShopkeeperMood
{
    public class PluginTests
    {
        readonly string _game = Directory.CreateTempSubdirectory().FullName;
        string Cfg { get { return File.ReadAllText(Path.Combine(_game, "BepInEx", "config", Plugin.Guid + ".cfg")); } }

        // Runs the example host on these commands and returns what it printed.
        string Play(params string[] commands)
        {
            // a new game: the language code an earlier test cached has run out
            Time.unscaledTime += 5f;
            return Printed(() => Host.Run(_game, new StringReader(string.Join("\n", commands))));
        }

        static string Printed(Action run)
        {
            TextWriter stdout = Console.Out;
            var w = new StringWriter();
            Console.SetOut(w);
            try { run(); }
            finally { Console.SetOut(stdout); }
            return w.ToString();
        }

        static int Count(string text, string part) { return text.Split(part).Length - 1; }

        [Fact]
        public void LoadsIntoEmptyFolderAndAlwaysDiscounts()
        {
            string o = Play("set [1.General] Mode = Always refuse", "set [1.General] Mode = Sometimes",
                "show Lamp", "show Lamp", "show Lamp", "show Lamp");
            Assert.Contains("Shopkeeper Mood 1.0.0 loaded, mode = AlwaysDiscount", o);
            Assert.Equal(4, Count(o, "discounted Lamp"));
            Assert.DoesNotContain("threw", o);
            string cfg = Cfg;
            foreach (string s in new[] { "[0.Language]", "Language = Auto", "[1.General]", "Mode = Sometimes", "Cycle mode key = F5",
                "Show on-screen message = True", "[2.AlwaysRefuse]", "Angry violent throw = True", "Refusals before anger = 3" })
                Assert.Contains(s, cfg);
        }

        [Fact]
        public void AlwaysRefuseCountsRefusalsThenThrowsAngrily()
        {
            string o = Play("set [1.General] Mode = Always refuse", "set [2.AlwaysRefuse] Refusals before anger = 2",
                "show Vase", "show Vase", "show Vase", "show Vase", "show Rock junk",
                "set [2.AlwaysRefuse] Angry violent throw = false", "show Vase", "show Vase");
            Assert.Contains("(1/2)", o);
            Assert.Equal(1, Count(o, "threw Vase violently"));
            Assert.True(o.IndexOf("(2/2)") < o.IndexOf("violently") && o.IndexOf("violently") < o.LastIndexOf("(1/2)"));
            Assert.Contains("(3/2)", o);
            Assert.Contains("doesn't take Rock", o);
        }

        [Fact]
        public void VanillaResetsPinnedAttemptsOnceAndOtherPlayersAreLeftAlone()
        {
            string o = Play("set [1.General] Mode = Always refuse", "show Vase", "set [1.General] Mode = Vanilla",
                "show Lamp", "show Lamp", "show Lamp", "show Lamp",
                "host no", "set [1.General] Mode = Always discount", "show Cup");
            string[] robot = o.Split('\n').Where(l => l.StartsWith("[robot]")).ToArray();
            Assert.Equal(new[] { "refused Vase", "discounted Lamp", "threw Lamp", "threw Lamp", "refused Lamp", "refused Cup" },
                robot.Select(l => string.Join(" ", l.Split(' ').Skip(1).Take(2))));
        }

        [Fact]
        public void HotkeyCyclesModesForTheHostOnly()
        {
            string o = Play("press F5", "press F5", "host no", "press F5", "host yes",
                "set [1.General] Cycle mode key = None", "press F5");
            Assert.True(o.IndexOf("Shop robot: Always refuse") < o.IndexOf("Shop robot: Vanilla"));
            Assert.Contains("Host only", o);
            Assert.Contains("Mode = Vanilla", Cfg);
        }

        [Fact]
        public void MessageHasShadowAndFadesAfterTwoAndAHalfSeconds()
        {
            string o = Play("press F5", "wait 2.2", "wait 0.5", "set [1.General] Show on-screen message = false", "press F5");
            string[] labels = o.Split('\n').Where(l => l.StartsWith("[screen]")).ToArray();
            Assert.Equal(4, labels.Length);
            Assert.StartsWith("[screen] label at (2, 218) RGBA(0, 0, 0, 1)", labels[0]);
            Assert.StartsWith("[screen] label at (0, 216) RGBA(1, 1, 1, 1)", labels[1]);
        }

        [Fact]
        public void UnloadingReturnsTheRobotsOwnVerdict()
        {
            Play("quit");
            ShopKeeper shop = new GameObject("Shop robot").AddComponent<ShopKeeper>();
            shop.heldObject = new GameObject("Lamp").AddComponent<PhysGrabObject>();
            shop.heldObject.shopItem = true;
            // the same item shown twice: the robot's own verdict dislikes it the second time
            Assert.Contains("threw Lamp violently", Printed(() => { for (int i = 0; i < 4; i++) shop.gameObject.SendMessage("Update"); }));
        }

        [Fact]
        public void SavedSettingsCarryOverAndTheCurrentNameWins()
        {
            Directory.CreateDirectory(Path.Combine(_game, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(_game, "BepInEx", "config", Plugin.Guid + ".cfg"), string.Join("\n",
                "[Old]", "Mode = \"Luôn từ chối\"", "CycleKey = F8", "ShowToast = false",
                "[1.General]", "Cycle mode key = F9", "[1.常规]", "切换模式快捷键 = F7",
                "[2.永远拒绝]", "生气前的拒绝次数 = 99"));
            Assert.Contains("mode = AlwaysRefuse", Play());
            string cfg = Cfg;
            foreach (string s in new[] { "Mode = Always refuse", "Cycle mode key = F9", "Show on-screen message = False", "Refusals before anger = 10" })
                Assert.Contains(s, cfg);
            Assert.Equal(6, cfg.Split('\n').Count(l => !l.StartsWith("#") && l.Contains(" = ")));
        }

        [Fact]
        public void PickingALanguageRenamesTheSavedEntries()
        {
            string o = Play("set [1.General] Mode = Vanilla", "set [0.Language] Language = 中文");
            Assert.Contains("Language -> 中文", o);
            string cfg = Cfg;
            Assert.Contains("[1.常规]", cfg);
            Assert.Contains("# Acceptable values: 原版, 永远打折, 永远拒绝\n模式 = 原版", cfg);
            Assert.DoesNotContain("General", cfg);
            Assert.Contains("商店机器人: 永远打折", Play("press F5"));
        }

        [Fact]
        public void AutoFollowsTheGameLanguageAndRebuildsAnOpenMenu()
        {
            // "Can't read: -" marks the frame after the change: the cached code has not run out there yet.
            string o = Play("locale zh-tw", "-", "wait 2", "menu open", "locale en", "wait 2");
            Assert.True(o.IndexOf("Can't read: -") < o.IndexOf("Language -> 中文"));
            Assert.True(o.IndexOf("Language -> 中文") < o.IndexOf("Language -> English"));
            Assert.Equal(1, Count(o, "[menu] mod menu rebuilt"));
            Assert.True(o.IndexOf("Language -> English") < o.IndexOf("[menu] mod menu rebuilt"));
        }

        [Fact]
        public void ModeNamesParseInAnyLanguageAndPickFallsBackToEnglish()
        {
            Mood m;
            Assert.True(Lang.TryParseMode("永远拒绝", out m) && m == Mood.AlwaysRefuse);
            Assert.True(Lang.TryParseMode("always DISCOUNT", out m) && m == Mood.AlwaysDiscount);
            Assert.True(Lang.TryParseMode(" \"Gốc\" ", out m) && m == Mood.Vanilla);
            Assert.True(Lang.TryParseMode("AlwaysRefuse", out m) && m == Mood.AlwaysRefuse);
            Assert.False(Lang.TryParseMode(" ", out m));
            Assert.False(Lang.TryParseMode("Sometimes", out m));

            Lang.Cur = null;
            SemiFunc.Locale = "ko";
            Time.unscaledTime += 5f;
            Assert.Equal("A", Lang.Pick("A", "B"));
            Assert.Equal("A", Lang.Pick("A", "B", "C", ""));
            Assert.Equal("D", Lang.Pick("A", "B", "C", "D"));
            SemiFunc.Locale = "en";
        }
    }
}

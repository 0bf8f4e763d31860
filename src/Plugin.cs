/*
 * Plugin entry point that holds the config entries and reads the current mode for the patches.
 * Awake binds the language first, then the other entries, then calls LangHost.Finish, and only
 * then applies the Harmony patches. Update drives LangHost.Tick and the cycle key, and OnGUI draws
 * the short on-screen message that Toast sets.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ShopkeeperMood
{
    // Only the host's settings take effect; other players see the result through the game's own sync.
    [BepInPlugin(Guid, "Shopkeeper Mood 商店机器人情绪", Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.branonix.repo.shopkeepermood";
        public const string Version = "1.0.0";

        internal static ManualLogSource Log;
        internal static ConfigEntry<string> Mode;     // mode name in the current language, see Lang.ModeName
        internal static ConfigEntry<KeyCode> CycleKey;
        internal static ConfigEntry<bool> ShowToast;
        internal static ConfigEntry<bool> RefuseAngry;
        internal static ConfigEntry<int> RefuseLimit;

        /// <summary>
        /// The stored value is a localized name parsed back each time; a null entry or unparsable
        /// text gives AlwaysDiscount.
        /// </summary>
        internal static Mood CurMode { get { Mood m; return Mode != null && Lang.TryParseMode(Mode.Value, out m) ? m : Mood.AlwaysDiscount; } }

        Harmony _harmony;
        string _toast;
        float _toastT = -99f;

        void Awake()
        {
            Log = Logger;
            LangHost.Init(Config);
            Mode = LangHost.BindMode(Mood.AlwaysDiscount);
            CycleKey = LangHost.Bind("key", KeyCode.F5);
            ShowToast = LangHost.Bind("toast", true);
            RefuseAngry = LangHost.Bind("angry", true);
            RefuseLimit = LangHost.Bind("limit", 3, new AcceptableValueRange<int>(1, 10));
            // Runs after the last Bind, since each Bind reads the orphaned entries this clears.
            LangHost.Finish();

            _harmony = new Harmony(Guid);
            _harmony.PatchAll(typeof(Patches));
            Log.LogInfo("Shopkeeper Mood " + Version + " loaded, mode = " + CurMode);
        }

        void Update()
        {
            try
            {
                LangHost.Tick();
                // KeyCode.None turns the key off; the language tick above still runs every frame.
                if (CycleKey.Value == KeyCode.None || !Input.GetKeyDown(CycleKey.Value)) return;
                if (!SemiFunc.IsMasterClientOrSingleplayer())
                {
                    Toast(Lang.HostOnly);
                    return;
                }
                // Cycles by enum value: AlwaysRefuse (2) gives (2 + 1) % 3 = 0, Vanilla.
                Mood next = (Mood)(((int)CurMode + 1) % 3);
                Mode.Value = Lang.ModeName(next);
                Toast(Lang.Title + ": " + Lang.ModeName(next));
            }
            catch (Exception e) { Log.LogWarning(e.ToString()); }
        }

        void Toast(string s)
        {
            // With the message setting off nothing is stored, so OnGUI draws nothing.
            if (!ShowToast.Value) return;
            _toast = s;
            _toastT = Time.unscaledTime;
        }

        void OnGUI()
        {
            // Shown for 2.5 s of unscaled time after the last Toast; the initial -99 keeps it
            // hidden until one is set.
            if (_toast == null || Time.unscaledTime - _toastT > 2.5f) return;
            GUIStyle st = new GUIStyle(GUI.skin.label) { fontSize = 22, alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold };
            Rect r = new Rect(0f, Screen.height * 0.2f, Screen.width, 40f);
            st.normal.textColor = Color.black;
            // Drawn twice, first in black 2 px down and right as a shadow, then in white on top.
            GUI.Label(new Rect(r.x + 2, r.y + 2, r.width, r.height), _toast, st);
            st.normal.textColor = Color.white;
            GUI.Label(r, _toast, st);
        }

        void OnDestroy() { _harmony?.UnpatchSelf(); }
    }
}

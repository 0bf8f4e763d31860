/*
 * Binds the config entries under the active language's section and name, and renames them in place
 * when that language changes. Init binds the language entry and must run first; Bind and BindMode
 * then create each entry, recover a value saved under any other language's key from BepInEx's
 * orphaned entries, and record it in Map by id. Finish clears the orphans and saves once all
 * entries are bound. Tick, driven every frame by Plugin.Update, calls Apply when the language
 * index changes and later rebuilds an open config menu; Apply writes new definitions and
 * descriptions through reflection and rebuilds the config file's entry dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace ShopkeeperMood
{
    // Binds the config entries in the chosen language, keeps values saved under other languages, and renames the
    // entries live when the language changes.
    internal static class LangHost
    {
        /// <summary>
        /// The plugin's config file, set by Init; Apply returns at once while it is null.
        /// </summary>
        static ConfigFile _c;
        /// <summary>
        /// Id to bound entry; Apply renames only the entries registered here.
        /// </summary>
        static readonly Dictionary<string, ConfigEntryBase> Map = new Dictionary<string, ConfigEntryBase>();
        /// <summary>
        /// Extra key names recognised as the entry with that id in any section, besides the
        /// per-language names in Lang.Rows.
        /// </summary>
        static readonly Dictionary<string, string> Legacy = new Dictionary<string, string>
            { {"mode","Mode"}, {"key","CycleKey"}, {"toast","ShowToast"} };

        /// <summary>
        /// Must run before any Bind or BindMode call: they need the config file, and Lang.Idx reads
        /// the language entry bound here.
        /// </summary>
        public static void Init(ConfigFile c)
        {
            // The language entry is bound under a fixed section and key in every language, so it
            // never needs renaming.
            _c = c;
            Lang.Cur = c.Bind("0.Language", "Language", "Auto", new ConfigDescription(
                "Auto = follow the game language (English if unsupported) / 自动=跟随游戏语言，不支持则英文 / 自動=ゲームの言語に従う（非対応なら英語） / 자동=게임 언어를 따름(미지원 시 영어) / Tự động = theo ngôn ngữ game (không hỗ trợ thì dùng tiếng Anh)",
                new AcceptableValueList<string>(Lang.Options)));
            // A dropdown change renames entries at once; Tick catches changes that raise no event,
            // such as the game's locale under Auto.
            Lang.Cur.SettingChanged += (s, e) => Apply();
            // Recording the starting index stops Tick from running Apply on the first frame;
            // before Init it stays -1 and Tick skips the check.
            _applied = Lang.Idx;
        }

        public static ConfigEntry<T> Bind<T>(string id, T def, AcceptableValueBase range = null)
        {
            // The id must match a Lang.Rows entry; the row supplies section, name and description
            // for the active language.
            Lang.Row r = Lang.Find(id);
            int li = Lang.Idx;
            // Read before binding, because binding under the current key takes that key's orphaned
            // value out of the orphan table.
            string saved = FindSaved(r);
            var e = _c.Bind<T>(r.Sec[li], r.Name[li], def, new ConfigDescription(r.Desc[li], range));
            Map[id] = e;
            // A recovered value overrides the default; with none the default stays.
            RestoreSaved(e, id, saved);
            return e;
        }

        // the mode is stored as its name in the current language; a saved name in any language or the enum name is accepted
        public static ConfigEntry<string> BindMode(Mood def)
        {
            // Same steps as Bind, but the default and allowed values are localized mode names,
            // e.g. AlwaysDiscount in English gives "Always discount".
            Lang.Row r = Lang.Find("mode");
            int li = Lang.Idx;
            string saved = FindSaved(r);
            var e = _c.Bind<string>(r.Sec[li], r.Name[li], Lang.ModeName(def),
                new ConfigDescription(r.Desc[li], new AcceptableValueList<string>(Lang.ModeNameList())));
            Map["mode"] = e;
            // A saved "永远拒绝" is parsed and rewritten as "Always refuse" when the active language
            // is English.
            RestoreSaved(e, "mode", saved);
            return e;
        }

        // saved text for this entry under any known section/name (legacy, older languages, current pick); null if new
        static string FindSaved(Lang.Row r)
        {
            try
            {
                // BepInEx keeps entries it read from the file but that are not bound as
                // OrphanedEntries, keyed by ConfigDefinition with the raw text as value.
                var dict = GetMember(_c, "OrphanedEntries") as IDictionary;
                if (dict == null) return null;
                string found = null;
                foreach (DictionaryEntry de in dict)
                {
                    var def = de.Key as ConfigDefinition;
                    if (def == null) continue;
                    string wantKey;
                    // Matching looks at the key alone, so an entry saved under any language's
                    // section still matches, e.g. "模式" in "1.常规".
                    bool mine = Legacy.TryGetValue(r.Id, out wantKey) && def.Key == wantKey;
                    for (int k = 0; !mine && k < r.Name.Length; k++) mine = def.Key == r.Name[k];
                    if (!mine) continue;
                    // With several matches the last one seen is kept unless the exact current
                    // section and key turn up.
                    found = de.Value as string;
                    if (def.Section == r.Sec[Lang.Idx] && def.Key == r.Name[Lang.Idx]) break; // the current language wins
                }
                return found;
            }
            catch { return null; }
        }

        // hand BepInEx the saved text; the mode may be saved in any language or as an enum name
        static void RestoreSaved(ConfigEntryBase e, string id, string saved)
        {
            // Nothing saved means the default or the value BepInEx already applied stands.
            if (saved == null) return;
            try
            {
                if (id == "mode")
                {
                    Mood m;
                    // An unparsable saved mode is ignored, leaving the default.
                    if (Lang.TryParseMode(saved, out m)) ((ConfigEntry<string>)e).Value = Lang.ModeName(m);
                }
                else e.SetSerializedValue(saved);
            }
            catch { }
        }

        /// <summary>
        /// Must run after every Bind: clearing the orphans drops keys from other languages so the
        /// save writes only the current ones.
        /// </summary>
        public static void Finish()
        {
            try { var dict = GetMember(_c, "OrphanedEntries") as IDictionary; if (dict != null) dict.Clear(); _c.Save(); }
            catch (Exception e) { Plugin.Log.LogWarning("Config cleanup: " + e.Message); }
        }

        public static void Tick()
        {
            // Index changes from the game's locale under Auto arrive here, within the one-second
            // cache of Lang.FromGame.
            if (_applied >= 0 && Lang.Idx != _applied) Apply();
            // A time of -1 means no refresh is pending; it is cleared before the call so the
            // refresh runs once.
            if (_refreshAt >= 0f && Time.unscaledTime >= _refreshAt) { _refreshAt = -1f; RefreshMenu(); }
        }

        static int _applied = -1;
        static float _refreshAt = -1f;

        static void Apply()
        {
            if (_c == null) return;
            try
            {
                // Read before any renaming so the mode can be written back below under its name in
                // the new language.
                Mood mode = Plugin.CurMode;
                int li = Lang.Idx;
                _applied = li;
                foreach (var kv in Map)
                {
                    Lang.Row r = Lang.Find(kv.Key);
                    var e = kv.Value;
                    // The mode's allowed values are rebuilt in the new language; other entries
                    // keep their existing range.
                    var range = kv.Key == "mode"
                        ? new AcceptableValueList<string>(Lang.ModeNameList())
                        : e.Description?.AcceptableValues;
                    // Definition and Description have no setters, so their backing fields are
                    // written; a missing field throws and lands in the catch below.
                    SetBacking(e, "Definition", new ConfigDefinition(r.Sec[li], r.Name[li]));
                    SetBacking(e, "Description", new ConfigDescription(r.Desc[li], range, e.Description?.Tags ?? new object[0]));
                }
                // the config file keys its entries by definition; rebuild that dictionary with the new definitions
                var entries = GetMember(_c, "Entries") as IDictionary;
                if (entries != null)
                {
                    // Old definitions would stay as keys, so the dictionary is emptied and only
                    // Map's entries plus the language entry are put back.
                    entries.Clear();
                    foreach (var e in Map.Values) entries[e.Definition] = e;
                    entries[Lang.Cur.Definition] = Lang.Cur;
                }
                else Plugin.Log.LogWarning("ConfigFile.Entries not found, config menu texts may not switch");
                // After the range change the old-language name would no longer be an allowed
                // value, so the mode is rewritten, e.g. "Always refuse" becomes "常に拒否".
                if (Plugin.Mode != null) Plugin.Mode.Value = Lang.ModeName(mode);
                var dict = GetMember(_c, "OrphanedEntries") as IDictionary;
                // Cleared again so the save does not write keys left over from the previous
                // language.
                if (dict != null) dict.Clear();
                _c.Save();
                // The menu rebuild runs from Tick about 0.15 s later rather than inside this call.
                _refreshAt = Time.unscaledTime + 0.15f; // refresh the config menu shortly after

                // Options is offset by the "Auto" entry, so language index 0 prints Options[1].
                Plugin.Log.LogInfo("Language -> " + Lang.Options[li + 1]);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Language switch failed: " + e.Message); }
        }

        // reads a field, an auto-property's backing field or a property by name, searching base types too
        static object GetMember(object obj, string name)
        {
            // Walks up the type chain so members declared on a base class are found; null when
            // nothing matches.
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                           ?? t.GetField("<" + name + ">k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return f.GetValue(obj);
                PropertyInfo p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // Indexers are skipped because they cannot be read without arguments.
                if (p != null && p.GetIndexParameters().Length == 0) return p.GetValue(obj);
            }
            return null;
        }
        static void SetBacking(object obj, string member, object val)
        {
            // Only auto-property backing fields are looked for, on the type and its bases.
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField("<" + member + ">k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) { f.SetValue(obj, val); return; }
            }
            throw new MissingFieldException(obj.GetType().Name, member);
        }

        // Rebuild the REPOConfig mod menu when it is open, so its texts switch language.
        static void RefreshMenu()
        {
            // Every lookup is by name and reflection; the menu types are simply absent when that
            // menu is not loaded, and the method returns.
            try
            {
                Type api = FindType("MenuLib.MenuAPI");
                Type cfg = FindType("REPOConfig.ConfigMenu");
                if (api == null || cfg == null) return;
                FieldInfo pop = cfg.GetField("hasPopupMenuOpened", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
                // When the open-popup flag exists and is false the menu is closed and is left
                // alone; if the flag is missing the rebuild goes ahead.
                if (pop != null && pop.GetValue(null) is bool && !(bool)pop.GetValue(null)) return;
                // Open pages are closed first, then the mod menu is created again with the renamed
                // entries; a missing method is skipped via the null check.
                api.GetMethod("CloseAllPagesAddedOnTop", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null)?.Invoke(null, null);
                cfg.GetMethod("CreateModMenu", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null)?.Invoke(null, null);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Menu refresh: " + e.Message); }
        }

        /// <summary>
        /// Returns the first loaded assembly that defines the name, or null; GetType with false
        /// does not throw when absent.
        /// </summary>
        static Type FindType(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(name, false);
                if (t != null) return t;
            }
            return null;
        }
    }
}

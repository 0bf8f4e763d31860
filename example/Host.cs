// Example host: does the part of BepInEx and the game that the plugin needs. It loads the plugin as BepInEx would,
// puts one shop robot in the shop, and runs frames while it reads a player's commands, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace ShopkeeperMood
{
    public static class Host
    {
        static void Main(string[] args) { Run(args.Length > 0 ? args[0] : ".", Console.In); }

        public static void Run(string gameFolder, TextReader input)
        {
            Paths.ConfigPath = Path.Combine(gameFolder, "BepInEx", "config");
            SemiFunc.IsHost = true;
            SemiFunc.Locale = "en";
            REPOConfig.ConfigMenu.hasPopupMenuOpened = false;
            var mods = new GameObject("BepInEx_Manager");
            Plugin plugin = mods.AddComponent<Plugin>();
            ShopKeeper shop = new GameObject("Shop robot").AddComponent<ShopKeeper>();
            var items = new Dictionary<string, PhysGrabObject>();

            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] w = line.Trim().Split(' ', 2);
                string arg = w.Length > 1 ? w[1].Trim() : "";
                string[] show = arg.Split(' ');
                int frames = 1;
                KeyCode key;
                float seconds;
                if (w[0] == "host" && (arg == "yes" || arg == "no")) SemiFunc.IsHost = arg == "yes";
                else if (w[0] == "locale" && arg != "") SemiFunc.Locale = arg;
                else if (w[0] == "press" && Enum.TryParse(arg, out key)) Input.pressed = key;
                else if (w[0] == "menu" && (arg == "open" || arg == "close")) REPOConfig.ConfigMenu.hasPopupMenuOpened = arg == "open";
                else if (w[0] == "wait" && float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) frames = (int)Math.Round(seconds * 10);
                else if (w[0] == "set" && Set(plugin.Config, arg)) { }
                else if (w[0] == "show" && arg != "" && (show.Length == 1 || show.Length == 2 && show[1] == "junk"))
                {
                    string name = show[0];
                    PhysGrabObject item;
                    if (!items.TryGetValue(name, out item))
                    {
                        item = items[name] = new GameObject(name).AddComponent<PhysGrabObject>();
                        item.shopItem = show.Length == 1;
                    }
                    // The robot takes the item in one frame and decides in the next.
                    shop.heldObject = item;
                    Frame(mods, shop);
                    if (shop.currentState == ShopKeeper.State.ItemDiscountProcess) Frame(mods, shop);
                    else Console.WriteLine("[robot] doesn't take " + name);
                    shop.heldObject = null;
                    frames = 0;
                }
                else
                {
                    Console.WriteLine("Can't read: " + line);
                    continue;
                }
                for (int i = 0; i < frames; i++) Frame(mods, shop);
                // The screen as it is after the command.
                mods.SendMessage("OnGUI");
            }
            mods.SendMessage("OnDestroy");
        }

        static void Frame(GameObject mods, ShopKeeper shop)
        {
            Time.unscaledTime += 0.1f;
            mods.SendMessage("Update");
            shop.gameObject.SendMessage("Update");
            Input.pressed = KeyCode.None;
        }

        // "[SECTION] KEY = VALUE", as the mod's config menu sets an entry
        static bool Set(ConfigFile config, string arg)
        {
            int close = arg.IndexOf(']'), eq = arg.IndexOf('=');
            ConfigEntryBase e;
            if (!arg.StartsWith("[") || close < 0 || eq < close) return false;
            if (!config.Entries.TryGetValue(new ConfigDefinition(arg.Substring(1, close - 1).Trim(), arg.Substring(close + 1, eq - close - 1).Trim()), out e)) return false;
            try { e.SetSerializedValue(arg.Substring(eq + 1).Trim()); }
            catch (Exception) { return false; }
            return true;
        }
    }
}

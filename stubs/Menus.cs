// Stand-ins for the two menu mods that LangHost.RefreshMenu looks up by name; each call prints one line.
using System;

namespace MenuLib
{
    public static class MenuAPI
    {
        public static void CloseAllPagesAddedOnTop() { Console.WriteLine("[menu] pages on top closed"); }
    }
}

namespace REPOConfig
{
    public static class ConfigMenu
    {
        // whether the mod menu is open; set by the host's "menu open" / "menu close"
        public static bool hasPopupMenuOpened;

        public static void CreateModMenu() { Console.WriteLine("[menu] mod menu rebuilt"); }
    }
}

/*
 * Harmony patches that steer the ShopKeeper's discount behaviour according to Plugin.CurMode, and
 * act only on the master client or in singleplayer. ProximityPrefix runs before the scan logic and
 * pins itemDiscountAttempts, VerdictPrefix replaces the verdict, DeniedPostfix counts refusals,
 * DislikePrefix restarts that count after the angry throw, and PresentationPostfix drops items
 * that cannot be discounted. Per-robot Track state links them: Denied is the refusal count and
 * Forced marks that these patches changed the attempts, so Vanilla mode undoes it once. Each patch
 * catches and logs its own exceptions.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ShopkeeperMood
{
    // Shop robot mood control. AlwaysDiscount keeps the robot's discount attempts at zero and forces a positive verdict;
    // AlwaysRefuse keeps the attempts at 3 and forces a refusal, with an optional angry throw after enough refusals.
    internal static class Patches
    {
        class Track { public int Denied; public bool Forced; }   // per shopkeeper: refusals so far; did WE set the attempts
        static readonly Dictionary<ShopKeeper, Track> Tracks = new Dictionary<ShopKeeper, Track>();
        /// <summary>
        /// Creates a Track the first time a robot is seen.
        /// </summary>
        static Track Get(ShopKeeper s)
        {
            Track t;
            if (!Tracks.TryGetValue(s, out t)) Tracks[s] = t = new Track();
            return t;
        }
        static bool Master() { return SemiFunc.IsMasterClientOrSingleplayer(); }
        static void Warn(Exception ex) { Plugin.Log.LogWarning(ex.ToString()); }

        [HarmonyPatch(typeof(ShopKeeper), "ItemScanProximityLogic"), HarmonyPrefix]
        static void ProximityPrefix(ShopKeeper __instance)
        {
            try
            {
                if (!Master()) return;

                Track t = Get(__instance);
                switch (Plugin.CurMode)
                {
                    case Mood.AlwaysDiscount:
                        // Zero attempts on every scan, so previous refusals never push the robot
                        // towards refusing.
                        __instance.itemDiscountAttempts = 0;
                        t.Denied = 0;
                        t.Forced = false;
                        break;
                    case Mood.AlwaysRefuse:
                        t.Forced = true;
                        // With the default limit 3, the fourth scan after three refusals sees
                        // Denied 3 >= 3: attempts are no longer pinned at 3, only zeroed during
                        // ItemDiscountProcess, until DislikePrefix resets Denied.
                        if (Plugin.RefuseAngry.Value && t.Denied >= Plugin.RefuseLimit.Value)
                        {
                            if (__instance.currentState == ShopKeeper.State.ItemDiscountProcess) __instance.itemDiscountAttempts = 0;
                        }
                        else __instance.itemDiscountAttempts = 3;
                        break;
                    default:
                        // Switching back to Vanilla zeroes the attempts and the count once, then
                        // leaves the game's own values alone.
                        if (t.Forced)
                        {
                            __instance.itemDiscountAttempts = 0;
                            t.Denied = 0;
                            t.Forced = false;
                        }
                        break;
                }
            }
            catch (Exception e) { Warn(e); }
        }

        [HarmonyPatch(typeof(ShopKeeper), "ItemDiscountDeniedSet"), HarmonyPostfix]
        static void DeniedPostfix(ShopKeeper __instance)
        {
            try
            {
                // Counts only in AlwaysRefuse; this count feeds the limit check in
                // ProximityPrefix.
                if (!Master() || Plugin.CurMode != Mood.AlwaysRefuse) return;
                Track t = Get(__instance);
                t.Denied++;
                Plugin.Log.LogInfo("Shop robot refused an item (" + t.Denied + "/" + Plugin.RefuseLimit.Value + ")");
            }
            catch (Exception e) { Warn(e); }
        }

        [HarmonyPatch(typeof(ShopKeeper), "ItemVerdictPositiveGet"), HarmonyPrefix]
        static bool VerdictPrefix(ShopKeeper __instance, ref bool __result)
        {
            try
            {
                Mood mode = Plugin.CurMode;
                if (!Master() || mode == Mood.Vanilla) return true;
                // With no valid target the verdict is negative and the original method is skipped.
                if (!__instance.ItemTargetValid() || !__instance.ItemDiscountTargetValid(__instance.itemReactObject)) { __result = false; return false; }

                bool discount = mode == Mood.AlwaysDiscount;
                var reaction = ShopKeeperItemReaction.GetOrAdd(__instance.itemReactObject.gameObject);
                // Records the item as shown one more time, with the third argument true when
                // refusing.
                __instance.ItemShownSet(__instance.itemReactObject, reaction.TimesShownGet() + 1, !discount);
                // Returning false skips the original, so this forced result is the verdict: true
                // in AlwaysDiscount, false in AlwaysRefuse.
                __result = discount;
                return false;
            }
            catch (Exception e) { Warn(e); return true; }                  // on error fall back to the original logic
        }

        [HarmonyPatch(typeof(ShopKeeper), "ItemDislikeAffectApply"), HarmonyPrefix]
        static void DislikePrefix(ShopKeeper __instance)
        {
            try
            {
                if (!Master() || Plugin.CurMode != Mood.AlwaysRefuse) return;
                Get(__instance).Denied = 0; // the angry throw happened, restart the count
                Plugin.Log.LogInfo("Shop robot threw an item angrily, refusal count reset");
            }
            catch (Exception e) { Warn(e); }
        }

        // In AlwaysRefuse an item the robot can't discount doesn't count as presented.
        [HarmonyPatch(typeof(ShopKeeper), "ItemPresentationTargetValid"), HarmonyPostfix]
        static void PresentationPostfix(ShopKeeper __instance, PhysGrabObject _physGrab, ref bool __result)
        {
            try
            {
                // Only ever turns a true result into false, never the reverse.
                if (__result && Master() && Plugin.CurMode == Mood.AlwaysRefuse && !__instance.ItemDiscountTargetValid(_physGrab)) __result = false;
            }
            catch (Exception e) { Warn(e); }
        }
    }
}

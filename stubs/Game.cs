// Stand-in for the game's own classes that the plugin uses: the network role, the language code, objects a player
// holds up and the shop robot. The robot's logic is a small one, calling the patched methods in the order the
// plugin's patches presume; each outcome prints one line.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class SemiFunc
{
    // set by the host: is this player the host (or alone), and the game's language code
    public static bool IsHost = true;
    public static string Locale = "en";

    public static bool IsMasterClientOrSingleplayer() { return IsHost; }
    public static string LocaleGetCode() { return Locale; }
}

// An object a player can hold up to the robot.
public class PhysGrabObject : MonoBehaviour
{
    // a shop item, which the robot can discount; other objects it can't
    public bool shopItem;
}

public class ShopKeeperItemReaction : MonoBehaviour
{
    public int timesShown;
    public bool disliked;

    public static ShopKeeperItemReaction GetOrAdd(GameObject go) { return go.GetComponent<ShopKeeperItemReaction>() ?? go.AddComponent<ShopKeeperItemReaction>(); }
    public int TimesShownGet() { return timesShown; }
}

public class ShopKeeper : MonoBehaviour
{
    public enum State { Idle, ItemDiscountProcess }

    public State currentState;
    public int itemDiscountAttempts;
    public PhysGrabObject itemReactObject;
    // what a player holds up to the robot now; set by the host
    public PhysGrabObject heldObject;

    void Update() { ItemScanProximityLogic(); }

    public bool ItemTargetValid() { return itemReactObject != null; }
    public bool ItemDiscountTargetValid(PhysGrabObject physGrab) { return physGrab != null && physGrab.shopItem; }

    public void ItemShownSet(PhysGrabObject physGrab, int timesShown, bool disliked)
    {
        ShopKeeperItemReaction reaction = ShopKeeperItemReaction.GetOrAdd(physGrab.gameObject);
        reaction.timesShown = timesShown;
        reaction.disliked = disliked;
    }

    // Idle: takes an item held up. Next frame: refuses after 3 attempts or an item it can't discount, else judges it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void ItemScanProximityLogic()
    {
        if (currentState == State.Idle)
        {
            if (heldObject != null && ItemPresentationTargetValid(heldObject))
            {
                itemReactObject = heldObject;
                currentState = State.ItemDiscountProcess;
            }
            return;
        }
        if (itemDiscountAttempts >= 3 || !ItemDiscountTargetValid(itemReactObject)) ItemDiscountDeniedSet();
        else
        {
            itemDiscountAttempts++;
            if (ItemVerdictPositiveGet()) Console.WriteLine("[robot] discounted " + itemReactObject.gameObject.name);
            else ItemDislikeAffectApply();
        }
        itemReactObject = null;
        currentState = State.Idle;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void ItemDiscountDeniedSet() { Console.WriteLine("[robot] refused " + itemReactObject.gameObject.name + " and threw it away"); }

    // Positive on an item's first showing, negative (disliked) on a later one.
    [MethodImpl(MethodImplOptions.NoInlining)]
    bool ItemVerdictPositiveGet()
    {
        if (!ItemTargetValid() || !ItemDiscountTargetValid(itemReactObject)) return false;
        int times = ShopKeeperItemReaction.GetOrAdd(itemReactObject.gameObject).TimesShownGet() + 1;
        ItemShownSet(itemReactObject, times, times > 1);
        return times == 1;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void ItemDislikeAffectApply() { Console.WriteLine("[robot] threw " + itemReactObject.gameObject.name + " violently in anger; it exploded"); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    bool ItemPresentationTargetValid(PhysGrabObject _physGrab) { return _physGrab != null; }
}

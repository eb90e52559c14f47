/*
 * Walks every function info in the injected store and builds flags for each one. It passes to the
 * callback only the functions those flags mark as visible to this user.
 */
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Base;

namespace PelteMex.Rubicon.AtomScripts;

public class RubiconActionStore : IActionStore
{
    private IAseFunctionInfoStore _funcStore;

    public RubiconActionStore(IAseFunctionInfoStore funcStore)
    {
        _funcStore = funcStore;
    }

    public void EnumActions(ActionEnumDelegate callback, bool isPowerUser)
    {
        // A null callback returns before the store is enumerated at all.
        if (callback == null)
            return;

        _funcStore.EnumFunctions(info =>
        {
            ActionFlags flags = ActionFlags.Action;

            // Every function gets Action, plus RunAction when it returns void and Value otherwise.
            // Any flags stored in Tag are ORed on top.
            flags |= info.ReturnParam.Type == typeof(void) ? ActionFlags.RunAction : ActionFlags.Value;

            if (info.Tag != null)
            {
                ActionFlags tagFlags = (ActionFlags)info.Tag;
                flags |= tagFlags;
            }

            // To be reported, Visible must be set and NonVisible and Internal must both be clear.
            // PowerUser must be clear unless isPowerUser is true.
            if (!((flags & ActionFlags.Visible) != 0 &&
                  (flags & ActionFlags.NonVisible) == 0 &&
                  (flags & ActionFlags.Internal) == 0 &&
                  ((flags & ActionFlags.PowerUser) == 0 || isPowerUser)))
            {
                return;
            }

            callback(info.Name, info.DescriptionKey,
                info.GetPrototypeString(), info.GetUID(),
                info.Categories, flags, info);
        });
    }
}

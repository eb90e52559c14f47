/*
 * Exposes keyboard operations as static actions, each taking the AtomContext and reaching the main
 * window's keyboard manager, its message window or the shared on-screen keyboard factory. The
 * class attribute carries only the SystemKeyboard category, with a null tag, name and key. Each
 * method attribute carries a description key, and the enum and key parameters carry their own type
 * and description.
 */
using PelteMex.Atom;
using PelteMex.AseActionCommon;
using PelteMex.AseActions;
using PelteMex.Rubicon.Input;
using System.Collections.Generic;

namespace PelteMex.AseAtom
{
    [ActionAttr(null, null, null, ActionCategory.SystemKeyboard)]
    public class AtomSystemKeyboard
    {
        [ActionAttr("SkModifierEnable_DescriptionKey")]
        public static void EnableKeyModifier(AtomContext context,
            [ActionParam(ActionParamType.Enum, "SkModifier_param_type_description")] ModifierKeys modifier)
        {
            // No null check here, unlike the insert actions: MainWindow and its KeyboardManager
            // must already exist.
            context.MainWindow.KeyboardManager.EnableModifier(modifier);
        }

        [ActionAttr("SkModifierDisable_DescriptionKey")]
        public static void DisableKeyModifier(AtomContext context,
            [ActionParam(ActionParamType.Enum, "SkModifier_param_type_description")] ModifierKeys modifier)
        {
            context.MainWindow.KeyboardManager.DisableModifier(modifier);
        }

        [ActionAttr("SkModifierToggle_DescriptionKey")]
        public static void ToggleKeyModifier(AtomContext context,
            [ActionParam(ActionParamType.Enum, "SkModifier_param_type_description")] ModifierKeys modifier)
        {
            context.MainWindow.KeyboardManager.ToggleModifier(modifier);
        }

        [ActionAttr("GetSkModifierName_DescriptionKey")]
        public static string GetKeyModifierDescription(AtomContext context)
        {
            return context.MainWindow.KeyboardManager.ModifierKeyDescription();
        }

        [ActionAttr("InsertKeyAction_DescriptionKey")]
        public static void InsertKey(AtomContext context,
            [ActionParam(ActionParamType.Key, "InsertKeyAction_param_key_decription")] string kmmStr)
        {
            // Returns silently when there is no main window or message window, so the action does
            // nothing without a target.
            if (context.MainWindow == null || context.MainWindow.MsgWnd == null)
            {
                return;
            }
            List<KeyModifierMapping> klist = SystemKeyboardManager.ParseModifierKeys(kmmStr);
            // When parsing gives null, nothing is sent to the message window.
            if (klist != null)
            {
                context.MainWindow.MsgWnd.InsertKey(klist);
            }
        }

        [ActionAttr("InsertKeyboardKey_DescriptionKey")]
        public static void InsertKeyLabel(AtomContext context)
        {
            if (context.MainWindow == null || context.MainWindow.MsgWnd == null)
            {
                return;
            }
            context.MainWindow.MsgWnd.InsertKeyboardKey();
        }

        /// <summary>
        /// Binds to the (object tag, string descriptionKey) constructor, so PowerUser is stored as
        /// the Tag, the same as with the (descriptionKey, flags) form.
        /// </summary>
        [ActionAttr(ActionFlags.PowerUser, "CloseKeyboard_DescriptionKey")]
        public static void CloseKeyboard(AtomContext context,
            [ActionParam(ActionParamType.Enum, "param_CloseKeyboard_result_desc")] KeyboardResult result)
        {
            OnScreenKeyboardFactory.Instance.HideKeyboard();
        }
    }
}

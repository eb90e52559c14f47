/*
 * Declares static script actions in the computer-access category. ActionAttr on each method gives
 * its description key and, on all but one, the PowerUser flag. ActionParam on each argument gives
 * that argument's key. None returns a value or shares state, so no call order applies.
 */
using PelteMex.AseCore.Ast;
using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Engine
{
    /// <summary>
    /// Passes null for the first two arguments and sets only the category; the per-method
    /// attributes supply the description keys.
    /// </summary>
    [ActionAttr(null, null, ActionCategory.ComputerAccess)]
    public class ApplicationIntegrationFuncs
    {
        // Functions @begin appintegration

        [ActionAttr("OpenApplicationEMail_DescriptionKey")]
        public static void OpenApplicationEMail()
        {
        }

        /// <summary>
        /// Unlike the parameterless overload above, this one carries the PowerUser flag, so the
        /// flag is set per overload rather than per name.
        /// </summary>
        [ActionAttr(ActionFlags.PowerUser, "OpenApplicationEMail4_DescriptionKey")]
        public static void OpenApplicationEMail([ActionParam("OpenApplicationEmail_toaddr_desc")] string toAddr,
                                                [ActionParam("OpenApplicationEmail_ccaddr_desc")] string ccAddr,
                                                [ActionParam("OpenApplicationEmail_subject_desc")] string subject,
                                                [ActionParam("OpenApplicationEmail_body_desc")] string body)
        {
        }

        /// <summary>
        /// The two-address overload; the one-argument overload below takes a search string instead,
        /// and each has its own numbered description key.
        /// </summary>
        [ActionAttr(ActionFlags.PowerUser, "OpenApplicationMaps2_DescriptionKey")]
        public static void OpenApplicationMaps([ActionParam("OpenApplicationMaps_fromaddr_desc")] string fromAddr, [ActionParam("OpenApplicationMaps_toaddr_desc")] string toAddr)
        {
        }

        [ActionAttr(ActionFlags.PowerUser, "OpenApplicationMaps1_DescriptionKey")]
        public static void OpenApplicationMaps([ActionParam("OpenApplicationMaps_search_desc")] string searchString)
        {
        }

        /// <summary>
        /// Shares its description key with the two-argument overload below, which differs only by
        /// the extra message argument.
        /// </summary>
        [ActionAttr(ActionFlags.PowerUser, "OpenApplicationSMS_DescriptionKey")]
        public static void OpenApplicationSMS([ActionParam("OpenApplicationSMS_phonenumber_desc")] string phoneNumber)
        {
        }

        [ActionAttr(ActionFlags.PowerUser, "OpenApplicationSMS_DescriptionKey")]
        public static void OpenApplicationSMS([ActionParam("OpenApplicationSMS_phonenumber_desc")] string phoneNumber, [ActionParam("OpenApplicationSMS_message_desc")] string message)
        {
        }

        [ActionAttr(ActionFlags.PowerUser, "OpenApplicationPhone_DescriptionKey")]
        public static void OpenApplicationPhone([ActionParam("OpenApplicationPhone_phonenumber_desc")] string phoneNumber)
        {
        }

        [ActionAttr(ActionFlags.PowerUser, "OpenApplicationWeb_DescriptionKey")]
        public static void OpenApplicationWeb([ActionParam("OpenApplicationWeb_url_desc")] string url)
        {
        }

        [ActionAttr(ActionFlags.PowerUser, "OpenApplication1_DescriptionKey")]
        public static void OpenApplication([ActionParam("OpenApplication_appname_desc")] string appName)
        {
        }

        /// <summary>
        /// The only action in this class with an AseTableVar argument; it reuses the appName
        /// parameter key of the one-argument overload.
        /// </summary>
        [ActionAttr(ActionFlags.PowerUser, "OpenApplication2_DescriptionKey")]
        public static void OpenApplication([ActionParam("OpenApplication_appname_desc")] string appName, [ActionParam("OpenApplication_params_desc")] AseTableVar parameters)
        {
        }

        // Functions @end
    }
}

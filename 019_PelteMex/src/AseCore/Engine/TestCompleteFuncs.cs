/*
 * Declares static power-user script actions in the computer-access category, plus the ETestResult
 * enum taken by the result action; none returns a value, and every parameter carries an
 * ActionParam description key.
 */
using System;
using PelteMex.AseCore.Ast;
using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Engine
{
    [ActionAttr(null, null, ActionCategory.ComputerAccess)]
    public class TestCompleteFuncs
    {
        /// <summary>
        /// Values are set explicitly to 0, 1 and 2, so each result keeps its number even if the
        /// members are reordered.
        /// </summary>
        public enum ETestResult
        {
            Pass = 0,
            Failure_NonFatal = 1,
            Failure_Fatal = 2
        };

        // Functions @begin tc

        [ActionAttr(ActionFlags.PowerUser, "TC_RegiesterTestComplete_desc")]
        public static void TC_RegiesterTestComplete([ActionParam("TC_RegiesterTestComplete_ip_desc")] string ipAddress,
                                                    [ActionParam("TC_RegiesterTestComplete_port_desc")] int port,
                                                    [ActionParam("TC_timeout_desc")] int timeout)
        {
        }

        /// <summary>
        /// Reuses the TC_timeout_desc parameter key of the registration action above.
        /// </summary>
        [ActionAttr(ActionFlags.PowerUser, "TC_WaitForTestComplete_desc")]
        public static void TC_WaitForTestComplete([ActionParam("TC_timeout_desc")] int timeout)
        {
        }

        [ActionAttr(ActionFlags.PowerUser, "TC_SendTestStart_desc")]
        public static void TC_SendTestStart([ActionParam("TC_SendTestStart_testID_desc")] int testId)
        {
        }

        [ActionAttr(ActionFlags.PowerUser, "TC_PokeTestComplete_desc")]
        public static void TC_PokeTestComplete()
        {
        }

        [ActionAttr(ActionFlags.PowerUser, "TC_WriteMessage_desc")]
        public static void TC_WriteMessage([ActionParam("TC_message_desc")] string message)
        {
        }

        /// <summary>
        /// The result parameter is the only one in this class marked with an explicit
        /// ActionParamType, Enum, and its C# type is ETestResult rather than a string or int.
        /// </summary>
        [ActionAttr(ActionFlags.PowerUser, "TC_SendTestResult_desc")]
        public static void TC_SendTestResult([ActionParam(ActionParamType.Enum, "TC_SendTestResult_result_desc")] ETestResult testResult,
                                             [ActionParam("TC_message_desc")] string message)
        {
        }

        // Functions @end
    }
}

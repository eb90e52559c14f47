/*
 * Keeps one registered creator delegate and calls it on each Create; Create returns null until
 * Register supplies one.
 */
using System;

namespace AtlasCore.Refactor.AppManager
{
    public static class MessageWindowPrinterFactory
    {
        private static Func<IMessageWindowPrinter> _creator;

        public static void Register(Func<IMessageWindowPrinter> creator)
        {
            _creator = creator;
        }

        public static IMessageWindowPrinter Create()
        {
            return _creator?.Invoke();
        }
    }
}

/*
 * Gives QA tests a message box. The message and caption are forwarded to the injected service's
 * synchronous Show, so the call blocks until that call returns.
 */
using System;
using AtlasCore.Refactor.AppManager;
using AtlasCore.Refactor.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.QaTests
{
    public class MessageBoxTester
    {
        private readonly IMessageBoxService _messageBoxService;

        public MessageBoxTester(IMessageBoxService messageBoxService)
        {
            _messageBoxService = messageBoxService;
        }

        public void Show(String message, String caption)
        {
            //can only sync, the ShowAsync will timeout with QA Tester
            _messageBoxService.Show(message, caption);
        }
    }
}

namespace AtlasCore.Refactor.RubiconRefactorInterfaces
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using PelteMex.Atom;

    [ComVisible(true)]
    public class ScrollEventArgs : EventArgs
    {
        /// <summary>
        /// Only NewValue can be changed after construction; the other three values stay as given
        /// here.
        /// </summary>
        public ScrollEventArgs(ScrollEventType type, int oldValue, int newValue, DvScrollBar.ScrollStyle scroll)
        {
            Type = type;
            OldValue = oldValue;
            NewValue = newValue;
            ScrollOrientation = scroll;
        }

        //
        // Summary:
        //     Gets the scroll style of the scroll bar that raised the event.
        //
        // Returns:
        //     One of the DvScrollBar.ScrollStyle values.
        public DvScrollBar.ScrollStyle ScrollOrientation { get; }

        //
        // Summary:
        //     Gets a ScrollEventType value indicating the type of scroll event.
        //
        // Returns:
        //     One of the ScrollEventType values.
        public ScrollEventType Type { get; }
        //
        // Summary:
        //     Gets or sets the new position of the scroll box.
        //
        // Returns:
        //     The new position of the scroll box.
        public int NewValue { get; set; }
        
        //
        // Summary:
        //     Gets the old position of the scroll box.
        //
        // Returns:
        //     The old position of the scroll box.
        public int OldValue { get; }
    }
}

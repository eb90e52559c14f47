/*
 * Mouse button bits; each value other than None is a single distinct bit, so Left | Right gives
 * 0x300000.
 */
using System;

namespace PelteMex.AtlasCore.Base.RubiconRefactorInterfaces
{
    [Flags]
    public enum MouseButtons
    {
        None = 0,
        Left = 0x100000,
        Right = 0x200000,
        Middle = 0x400000,
        XButton1 = 0x800000,
        XButton2 = 0x1000000

    }
}

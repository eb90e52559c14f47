namespace DataManager
{
    /// <summary>
    /// Byte-sized so it fits one byte; values must not change.
    /// </summary>
    public enum VFatBlockType : byte
    {
        //must be identical to values in VFatBlock.cs.h
        Unknown   = 0,
        Block     = 1,
        SubBlock  = 2,
        FreeBlock = 3
    }
}

namespace LCDScreen
{
    /// <summary>
    /// The designer program's managed wrapper of an LCD screen. Module1 only keeps it in a gcroot
    /// (FreeScreenWrapperHandle frees the handle, GetScreenWrapper reads it back), so it has no members
    /// of its own.
    /// </summary>
    internal class CLCDScreenWrapper
    {
    }
}

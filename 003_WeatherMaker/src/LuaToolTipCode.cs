/// <summary>
/// How Lua's CallLuaShowTip shows a tip.
/// </summary>
public enum LuaToolTipCode
{
    /// <summary>
    /// Fades out by itself.
    /// </summary>
    tipAutoFadeOut = 1,
    /// <summary>
    /// Stays until the player closes it.
    /// </summary>
    tipDisFadeOut = 2,
}

namespace Nortaren.Mobile.Droid.Controls
{
    /// <summary>
    /// состояния, в котором может находиться индикатор
    /// </summary>
    public enum RefreshStates
    {
        TapToRefresh,
        PullToRefresh,
        ReleaseToRefresh,
        Refreshing
    }
}

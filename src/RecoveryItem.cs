namespace ActionRunner
{
    /// <summary>
    /// Element type of Window1's recovery list.
    /// </summary>
    public class RecoveryItem
    {
    }
}

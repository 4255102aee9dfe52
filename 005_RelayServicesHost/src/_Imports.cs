namespace RelayServicesHost
{
    /// <summary>
    /// An empty placeholder class with no members in use.
    /// </summary>
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}

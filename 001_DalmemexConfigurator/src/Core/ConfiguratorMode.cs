namespace Dalmemex.Configurator.Core
{
    /// <summary>
    /// Numeric values are explicit, so stored or compared integers stay stable if members are
    /// reordered.
    /// </summary>
    public enum ConfiguratorMode
    {
        /// <summary>
        /// Value of field StartPage.
        /// </summary>
        StartPage = 0,

        /// <summary>
        /// Value of field Design.
        /// </summary>
        Design = 1,

        /// <summary>
        /// Value of field Debug.
        /// </summary>
        Debug = 2,

        /// <summary>
        /// Value of field OnlineAccess.
        /// </summary>
        OnlineAccess = 3
    }
}

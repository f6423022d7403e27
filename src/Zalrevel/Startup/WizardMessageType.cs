namespace Zalrevel.Startup
{
    /// <summary>
    /// Collection of network wizard types
    /// </summary>
    public enum WizardMessageType
    {
        /// <summary>
        /// General wizard
        /// </summary>
        Generel,

        /// <summary>
        /// Connection to wireless network
        /// </summary>
        Network
    }
}

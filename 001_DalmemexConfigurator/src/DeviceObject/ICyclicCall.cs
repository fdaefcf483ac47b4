namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// Describes how the method of a function block instance is called.
    /// </summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface ICyclicCall
    {
        /// <summary>
        /// The name of the method.
        /// </summary>
        string MethodName { get; set; }
        /// <summary>
        /// In which task the method is called.
        /// </summary>
        string Task { get; set; }
        /// <summary>
        /// In which call mode the method is called.
        /// </summary>
        string WhenToCall { get; set; }
    }
}

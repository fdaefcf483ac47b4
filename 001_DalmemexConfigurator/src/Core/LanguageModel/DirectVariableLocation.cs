namespace Dalmemex.Configurator.Core.LanguageModel
{
    using Dalmemex.Configurator.Core.Components;

    /// <summary>
    /// None = 0 is the default of an unset field, so a new variable reads as having no location
    /// rather than Input.
    /// </summary>
    public enum DirectVariableLocation
    {
        /// <summary>
        /// Value of field None.
        /// </summary>
        [ReleasedEnumMember]
        None = 0,

        /// <summary>
        /// Value of field Input.
        /// </summary>
        [ReleasedEnumMember]
        Input = 1,

        /// <summary>
        /// Value of field Output.
        /// </summary>
        [ReleasedEnumMember]
        Output = 2,

        /// <summary>
        /// Value of field Memory.
        /// </summary>
        [ReleasedEnumMember]
        Memory = 3
    }
}

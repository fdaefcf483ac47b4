namespace Dalmemex.Common.Wpf
{
    /// <summary>
    /// A view model that a view tells how many of its bindings currently fail validation.
    /// </summary>
    public interface IValidationExceptionHandler
    {
        void ValidationExceptionsChanged(int count);
    }
}

namespace Dalmemex.Configurator.Core.Components.DataAccess
{
    /// <summary>
    /// Change kinds carried as int by PropertyChangedEventArgs; 0 and 1 are taken by
    /// ChangedAction (Add, Remove).
    /// </summary>
    public enum ChangeType
    {
        IdChange = 2
    }
}

using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Caliburn.Micro;

namespace Dalmemex.Common.Wpf
{
    /// <summary>
    /// Screen for dialogs with edited fields. Holds no WPF-typed members, so it loads under Mono.
    /// </summary>
    public abstract class ValidationViewModelBase : Screen
    {
        /// <summary>
        /// Stores value and raises the change of property; returns false when the value is equal
        /// to the stored one.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, Expression<Func<T>> property)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            NotifyOfPropertyChange(property);
            return true;
        }
    }
}

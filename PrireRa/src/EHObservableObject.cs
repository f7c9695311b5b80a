using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace PrireRa
{
    /// <summary>
    /// Base of the observable models: properties set through Set raise PropertyChanged when their
    /// value changes. The synchronization context of the creating thread is kept for
    /// PostToUIThread.
    /// </summary>
    public abstract class EHObservableObject : INotifyPropertyChanged
    {
        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged for propertyName; returns false, and raises
        /// nothing, when the field already holds an equal value.
        /// </summary>
        protected bool Set<T>(string propertyName, ref T field, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(field, newValue))
            {
                return false;
            }
            field = newValue;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected bool Set<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            return Set(propertyName, ref field, newValue);
        }

        /// <summary>
        /// Runs the action on the thread that created the object: at once when already there, or
        /// when it was created outside a UI thread; otherwise posted. With alwaysPost, an action
        /// on the UI thread is posted too, so it runs after the caller returns.
        /// </summary>
        protected void PostToUIThread(Action action, bool alwaysPost = false)
        {
            if (_uiContext == null || (!alwaysPost && SynchronizationContext.Current == _uiContext))
            {
                action();
                return;
            }
            _uiContext.Post(_ => action(), null);
        }
    }
}

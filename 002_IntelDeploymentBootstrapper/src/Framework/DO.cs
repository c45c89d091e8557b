using System;

namespace System.Windows
{
    /// <summary>
    /// Dependency property helpers of the view models.
    /// </summary>
    public static class DO
    {
        /// <summary>
        /// Registers a property of TOwner; the callback, given the owner, gets the old and the new value.
        /// </summary>
        public static DependencyProperty DependencyPropertyRegister<TOwner, TValue>(string name, Func<TOwner, Action<TValue, TValue>> changed = null)
            where TOwner : DependencyObject
        {
            var metadata = new PropertyMetadata(default(TValue), changed == null ? (PropertyChangedCallback)null :
                (owner, e) => changed((TOwner)owner)((TValue)e.OldValue, (TValue)e.NewValue));
            return DependencyProperty.Register(name, typeof(TValue), typeof(TOwner), metadata);
        }

        public static object GetValueThreadSafe(this DependencyObject owner, DependencyProperty property)
        {
            return owner.CheckAccess() ? owner.GetValue(property) : owner.Dispatcher.Invoke(() => owner.GetValue(property));
        }

        public static void SetValueThreadSafe(this DependencyObject owner, DependencyProperty property, object value)
        {
            Intel.Deployment.Bootstrapper.Helper.CheckAndInvoke(owner.Dispatcher, () => owner.SetValue(property, value));
        }
    }
}

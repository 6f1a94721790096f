/*
 * Base view model that reports exceptions through the messenger and can re-raise change
 * notifications for all of its public properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Reflection;

namespace PermissionsReporter.ViewModel
{
    public class ViewModelBase : ObservableRecipient
    {
        /// <summary>
        /// Any exception from the action is caught here and not rethrown, so the caller continues
        /// normally.
        /// </summary>
        protected void ExecActionAndReportExceptions(System.Action operation)
        {
            try
            { operation.Invoke(); }
            catch (Exception ex)
            {
                // The exception is sent as a message of type Exception, so only recipients
                // registered for that type receive it.
                WeakReferenceMessenger.Default.Send(ex);
            }
        }
        public void Rebind()
        {
            // This includes inherited public properties, and each readable one gets a
            // PropertyChanged so that bindings re-read every value.
            foreach (PropertyInfo prop in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (prop.CanRead)
                    this.OnPropertyChanged(prop.Name);
            }
        }
    }
}

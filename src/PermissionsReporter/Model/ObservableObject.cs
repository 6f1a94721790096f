/*
 * Shared base for the model's bindable types, built on the toolkit's ObservableRecipient.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PermissionsReporter.Model;

public class ObservableObject : ObservableRecipient
{
	public ObservableObject()
	{
	}

   public void NotifyAllProperties()
   {
      // Raises a change for every public readable instance property, refreshing all bindings at
      // once.
      var properties = GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
      foreach (var p in properties)
      {
         if (p.CanRead)
         {
            OnPropertyChanged(p.Name);
         }
      }
   }
}

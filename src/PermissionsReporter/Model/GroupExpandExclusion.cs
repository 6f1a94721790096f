/*
 * Holds one account in a group-expansion exclusion list: its name, its SID string and whether it
 * is checked. IsChecked and AccountName raise change notifications only when the value actually
 * changes, and SidString raises none. ToString gives the account name for display.
 */
namespace PermissionsReporter.Model;

public class GroupExpandExclusion : ObservableObject
{
   public GroupExpandExclusion(bool isChecked, string accountName, string sidString)
   {
      _accountName = accountName;
      _isChecked = isChecked;
      SidString = sidString;
   }

   public GroupExpandExclusion() : this(false, string.Empty, string.Empty)
   {
   }

   private string _accountName;

   private bool _isChecked;
   public bool IsChecked
   {
      get => _isChecked;
      set
      {
         if (_isChecked != value)
         {
            _isChecked = value;
            OnPropertyChanged(nameof(IsChecked));
         }
      }
   }
   public string AccountName
   {
      get => _accountName;
      set
      {
         if (_accountName != value)
         {
            _accountName = value;
            OnPropertyChanged(nameof(AccountName));
         }
      }
   }

   public string SidString { get; set; }

   public override string ToString()
   {
      return AccountName;
   }
   
   public override bool Equals(object? obj)
   {
      if (obj is null)
      {
         return false;
      }

      if (ReferenceEquals(this, obj))
      {
         return true;
      }

      return obj.GetType() == GetType() && Equals((GroupExpandExclusion)obj);
   }

   protected bool Equals(GroupExpandExclusion other)
   {
      // All three fields take part, with ordinal string comparison, so two entries for the same
      // SID with different check states are not equal.
      return _isChecked == other._isChecked && string.Equals(_accountName, other._accountName) && string.Equals(SidString, other.SidString);
   }

   public override int GetHashCode()
   {
      return HashCode.Combine(_isChecked, _accountName, SidString);
   }
}

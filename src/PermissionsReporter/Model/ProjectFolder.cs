/*
 * Represents a folder path with a check flag that UI bindings can observe, raising change
 * notifications only when either value actually changes and comparing instances by both values.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PermissionsReporter.Model
{
    public class ProjectFolder : ObservableObject
    {
        private bool _isChecked;
        private string _folderPath = string.Empty;

        /// <summary>
        /// Goes through the setters, so IsChecked flips from false to true and raises a
        /// notification, while the empty path equals the initial value and raises none.
        /// </summary>
        public ProjectFolder()
        {
            IsChecked = true;
            FolderPath = string.Empty;
        }

        /// <summary>
        /// Writes the fields directly, so no notifications fire.
        /// </summary>
        public ProjectFolder(string folderPath, bool isChecked)
        {
            this._folderPath = folderPath;
            this._isChecked = isChecked;
        }

        /// <summary>
        /// Example: checked with an empty path gives false.
        /// </summary>
        public bool IsCheckedAndNotEmpty
        {
            get
            {
                return this.IsChecked && !string.IsNullOrEmpty(this._folderPath);
            }
        }

        public bool IsChecked
        {
            get
            {
                return this._isChecked;
            }
            set
            {
                if (this._isChecked != value)
                {
                    this._isChecked = value;
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
        }

        public string FolderPath
        {
            get
            {
                return this._folderPath;
            }
            set
            {
                if (this._folderPath != value)
                {
                    this._folderPath = value;
                    OnPropertyChanged(nameof(FolderPath));
                }
            }
        }

        public override string ToString()
        {
            return FolderPath;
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

            // The exact type check means a subclass instance never equals a base instance with the
            // same values.
            return obj.GetType() == this.GetType() && Equals((ProjectFolder)obj);
        }

        protected bool Equals(ProjectFolder other)
        {
            return IsChecked == other.IsChecked && string.Equals(FolderPath, other.FolderPath);
        }

        /// <summary>
        /// Hashes the same two values Equals compares, so equal instances get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine<bool, string>(IsChecked, FolderPath);
        }
    }
}

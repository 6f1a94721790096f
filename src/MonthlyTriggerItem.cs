/*
 * Gives one checkable item per month, reading and writing that month's bit in the MonthsOfYear
 * flags shared on the task edit view model. Only this item's IsChecked change is announced.
 */
using Microsoft.Win32.TaskScheduler;
using PermissionsReporter.Model;

public sealed class MonthlyTriggerItem : ObservableObject
{
    #region Private Data Members

    private TaskEditViewModel m_taskEditViewModel;
    private MonthsOfTheYear m_monthsOfTheYear;

    #endregion

    #region Construction

    public MonthlyTriggerItem(TaskEditViewModel taskEditViewModel)
    {
        m_taskEditViewModel = taskEditViewModel;
    }

    #endregion

    #region Public Properties

    public bool IsChecked
    {
        // With MonthsOfYear = January|March and MonthOfYear = March this reads true, and
        // unchecking clears only the March bit. While MonthOfYear is still zero it reads true, and
        // setting it changes nothing.
        get => (m_taskEditViewModel.MonthsOfYear & MonthOfYear) == MonthOfYear;
        set
        {
            if (value)
                m_taskEditViewModel.MonthsOfYear |= MonthOfYear;
            else
                m_taskEditViewModel.MonthsOfYear &= ~MonthOfYear;

            OnPropertyChanged(nameof(IsChecked));
        }
    }

    public MonthsOfTheYear MonthOfYear { 
        get => m_monthsOfTheYear; 
        set => m_monthsOfTheYear = value; 
    }

    #endregion
}

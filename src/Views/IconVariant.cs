/*
 * Chooses between the regular and filled icon styles, stored as int values.
 */
namespace Views;

public enum IconVariant : int
{
    Regular = 0,
    Filled = 1
}

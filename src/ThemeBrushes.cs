using PermissionsReporter.CoreStd.Utility;
using System.Windows;
using System.Windows.Media;

/// <summary>
/// Provides centralized access to application brush resources.
/// </summary>
/// <remarks>
/// <para>
/// This class serves as a single source of truth for commonly accessed brushes,
/// eliminating repeated <c>TryFindResource</c> calls across the codebase.
/// </para>
/// <para>
/// All brushes are pre-resolved during construction and frozen when the shared instance is created.
/// Use the singleton pattern via <see cref="GetInstance"/>.
/// </para>
/// </remarks>
public sealed class ThemeBrushes
{
    /// <summary>
    /// The singleton instance of the ThemeBrushes class.
    /// </summary>
    private static ThemeBrushes? _instance;

    #region Static Brushes

    /// <summary>
    /// Gets a solid white brush.
    /// </summary>
    public readonly SolidColorBrush WhiteBrush = new(Colors.White);

    /// <summary>
    /// Gets a solid black brush.
    /// </summary>
    public readonly SolidColorBrush BlackBrush = new(Colors.Black);

    /// <summary>
    /// Gets a fully transparent brush.
    /// </summary>
    public readonly SolidColorBrush TransparentBrush = new(Colors.Transparent);

    #endregion

    #region Resource Brushes

    /// <summary>
    /// Gets the secondary accent brush from application resources.
    /// </summary>
    public readonly SolidColorBrush ResourceBrush1 = GetResourceBrush(GlobalStrings.AccentSecondaryColorBrush);

    /// <summary>
    /// Gets the tertiary accent brush from application resources.
    /// </summary>
    public readonly SolidColorBrush ResourceBrush2 = GetResourceBrush(GlobalStrings.AccentTertiaryColorBrush);

    /// <summary>
    /// Gets the success state brush from application resources.
    /// </summary>
    public readonly SolidColorBrush ResourceBrush3 = GetResourceBrush(GlobalStrings.StateSuccessColorBrush);

    /// <summary>
    /// Gets the warning state brush from application resources.
    /// </summary>
    public readonly SolidColorBrush ResourceBrush4 = GetResourceBrush(GlobalStrings.StateWarningColorBrush);

    /// <summary>
    /// Gets the secondary background layer brush from application resources.
    /// </summary>
    public readonly SolidColorBrush ResourceBrush5 = GetResourceBrush(GlobalStrings.BackgroundSecondaryColorBrush);

    /// <summary>
    /// Gets the tertiary background layer brush from application resources.
    /// </summary>
    public readonly SolidColorBrush ResourceBrush6 = GetResourceBrush(GlobalStrings.BackgroundTertiaryColorBrush);

    /// <summary>
    /// Gets the primary content text brush from application resources.
    /// </summary>
    public readonly SolidColorBrush ResourceBrush7 = GetResourceBrush(GlobalStrings.TextContentPrimaryColorBrush);

    /// <summary>
    /// Gets the secondary content text brush from application resources.
    /// </summary>
    public readonly SolidColorBrush ResourceBrush8 = GetResourceBrush(GlobalStrings.TextContentSecondaryColorBrush);

    /// <summary>
    /// Gets the tertiary content text brush from application resources.
    /// </summary>
    public readonly SolidColorBrush ResourceBrush9 = GetResourceBrush(GlobalStrings.TextContentTertiaryColorBrush);

    /// <summary>
    /// Gets the elevated content text brush from application resources.
    /// </summary>
    public readonly SolidColorBrush ResourceBrush10 = GetResourceBrush(GlobalStrings.TextContentElevatedColorBrush);

    /// <summary>
    /// Gets the inverse content text brush from application resources.
    /// </summary>
    public readonly SolidColorBrush ResourceBrush11 = GetResourceBrush(GlobalStrings.TextContentInverseColorBrush);

    /// <summary>
    /// Gets a further brush from application resources.
    /// </summary>
    public readonly SolidColorBrush ResourceBrush12 = GetResourceBrush(ResourceStringLoader.GetString(401125200));

    #endregion

    #region Factory & Lifecycle Methods

    /// <summary>
    /// Gets the singleton instance of the ThemeBrushes class.
    /// </summary>
    /// <returns>The shared <see cref="ThemeBrushes"/> instance.</returns>
    public static ThemeBrushes GetInstance()
    {
        // The null check and assignment are unlocked, so two threads calling this for the first
        // time can each build an instance. Only the one stored last is kept.
        if (_instance is null)
        {
            _instance = new ThemeBrushes();
            // Freezing happens after construction, so the field initializers must already have
            // resolved every brush before anything is frozen.
            _instance.InitializeBrushes();
        }

        return _instance;
    }

    /// <summary>
    /// Attempts to find a brush resource by key and returns it as a <see cref="SolidColorBrush"/>.
    /// </summary>
    /// <param name="resourceKey">The resource key to look up.</param>
    /// <returns>The resolved <see cref="SolidColorBrush"/>.</returns>
    private static SolidColorBrush GetResourceBrush(string resourceKey)
    {
        // This needs Application.Current, so the first GetInstance call must run after the
        // application and its resources are set up. A key that is missing gives null from
        // TryFindResource, and the cast lets that null through as the field value.
        return (SolidColorBrush)Application.Current.TryFindResource(resourceKey);
    }

    /// <summary>
    /// Freezes all static and resource brushes for optimal performance.
    /// </summary>
    private void InitializeBrushes()
    {
        // Static Brushes
        FreezeBrush(WhiteBrush);
        FreezeBrush(BlackBrush);
        FreezeBrush(TransparentBrush);

        // Resource Brushes
        FreezeBrush(ResourceBrush1);
        FreezeBrush(ResourceBrush2);
        FreezeBrush(ResourceBrush3);
        FreezeBrush(ResourceBrush4);
        FreezeBrush(ResourceBrush5);
        FreezeBrush(ResourceBrush6);
        FreezeBrush(ResourceBrush7);
        FreezeBrush(ResourceBrush8);
        FreezeBrush(ResourceBrush9);
        FreezeBrush(ResourceBrush10);
        FreezeBrush(ResourceBrush11);
        // This key is resolved through ResourceStringLoader instead of a named GlobalStrings
        // constant.
        FreezeBrush(ResourceBrush12);
    }

    /// <summary>
    /// Freezes a brush to make it immutable and thread-safe.
    /// </summary>
    /// <param name="brush">The brush to freeze.</param>
    private static void FreezeBrush(SolidColorBrush brush)
    {
        // The null check keeps a missing resource from throwing here. A resource brush that is
        // already frozen can be frozen again without harm.
        brush?.Freeze();
    }

    #endregion
}

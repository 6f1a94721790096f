// Stand-in for Ookii.Dialogs.Wpf (TaskDialog): a task dialog built as a plain WPF window in code, with
// title, icon, main instruction, content, the caller's buttons, a verification check box and a footer;
// <a href="...">label</a> in the content or footer becomes a link that raises HyperlinkClicked.
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ookii.Dialogs.Wpf;

/// <summary>
/// A modal dialog with a main instruction, content, buttons, an optional verification check box and an
/// optional footer. ShowDialog returns the clicked button instance; closing the window without a button
/// returns the Cancel button, else the Close button, else null.
/// </summary>
public class TaskDialog : IDisposable
{
    // Width is given in dialog units, as in Win32 task dialogs; one unit is a quarter of the average
    // character width of the 9 pt dialog font, about 1.75 device-independent pixels.
    private const double PixelsPerDialogUnit = 1.75;
    private const double DefaultWidthPixels = 400;

    private static readonly Regex LinkPattern = new Regex(
        "<a\\s+href\\s*=\\s*(?:\"(?<href>[^\"]*)\"|'(?<href>[^']*)')\\s*>(?<label>.*?)</a>",
        RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

    private readonly TaskDialogButtonCollection _buttons = new TaskDialogButtonCollection();
    private Window _window;
    private TaskDialogButton _clickedButton;
    private bool _disposed;

    public event EventHandler<HyperlinkClickedEventArgs> HyperlinkClicked;

    public string WindowTitle { get; set; }

    public string MainInstruction { get; set; }

    public string Content { get; set; }

    public string Footer { get; set; }

    public TaskDialogIcon MainIcon { get; set; }

    public TaskDialogIcon FooterIcon { get; set; }

    /// <summary>
    /// Width of the dialog in dialog units; 0 picks a default width.
    /// </summary>
    public int Width { get; set; }

    /// <summary>
    /// Centres the dialog on the owner window instead of the screen.
    /// </summary>
    public bool CenterParent { get; set; }

    /// <summary>
    /// Text of the verification check box; no check box is shown when it is empty.
    /// </summary>
    public string VerificationText { get; set; }

    /// <summary>
    /// State of the verification check box; read it after ShowDialog returns.
    /// </summary>
    public bool IsVerificationChecked { get; set; }

    /// <summary>
    /// When true, &lt;a href="..."&gt;label&lt;/a&gt; in Content and Footer become links; otherwise the text
    /// is shown as written.
    /// </summary>
    public bool EnableHyperlinks { get; set; }

    public TaskDialogButtonCollection Buttons => _buttons;

    /// <summary>
    /// Shows the dialog modally. The owner is used only when it has been shown already.
    /// </summary>
    public TaskDialogButton ShowDialog(Window owner)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(TaskDialog));
        }

        if (_window != null)
        {
            throw new InvalidOperationException("The task dialog is already being shown.");
        }

        _clickedButton = null;
        _window = CreateWindow(owner, out CheckBox verification);
        try
        {
            _window.ShowDialog();
            if (verification != null)
            {
                IsVerificationChecked = verification.IsChecked == true;
            }

            return _clickedButton;
        }
        finally
        {
            _window = null;
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _window?.Close();
        GC.SuppressFinalize(this);
    }

    protected virtual void OnHyperlinkClicked(HyperlinkClickedEventArgs e)
    {
        HyperlinkClicked?.Invoke(this, e);
    }

    private Window CreateWindow(Window owner, out CheckBox verification)
    {
        var window = new Window
        {
            Title = WindowTitle ?? string.Empty,
            Width = Width > 0 ? Width * PixelsPerDialogUnit : DefaultWidthPixels,
            SizeToContent = SizeToContent.Height,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            Background = SystemColors.ControlBrush,
            UseLayoutRounding = true,
        };

        if (owner != null && PresentationSource.FromVisual(owner) != null)
        {
            window.Owner = owner;
        }

        window.WindowStartupLocation = CenterParent && window.Owner != null
            ? WindowStartupLocation.CenterOwner
            : WindowStartupLocation.CenterScreen;

        var root = new DockPanel { LastChildFill = true };

        // Docked from the bottom up: footer last on screen, button bar above it, text area on top.
        if (!string.IsNullOrEmpty(Footer))
        {
            var footer = CreateIconRow(FooterIcon, 16, CreateText(Footer));
            var footerBorder = new Border
            {
                BorderBrush = SystemColors.ControlDarkBrush,
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(12, 8, 12, 10),
                Child = footer,
            };
            DockPanel.SetDock(footerBorder, Dock.Bottom);
            root.Children.Add(footerBorder);
        }

        var buttonBar = new DockPanel { LastChildFill = false };
        verification = null;
        if (!string.IsNullOrEmpty(VerificationText))
        {
            verification = new CheckBox
            {
                Content = new AccessText { Text = VerificationText, TextWrapping = TextWrapping.Wrap },
                IsChecked = IsVerificationChecked,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 12, 0),
            };
            DockPanel.SetDock(verification, Dock.Left);
            buttonBar.Children.Add(verification);
        }

        var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal };
        for (int i = 0; i < _buttons.Count; i++)
        {
            TaskDialogButton dialogButton = _buttons[i];
            var button = new Button
            {
                Content = dialogButton.Text,
                MinWidth = 75,
                Padding = new Thickness(10, 2, 10, 2),
                Margin = new Thickness(i == 0 ? 0 : 8, 0, 0, 0),
                IsDefault = i == 0,
            };
            button.Click += (sender, e) =>
            {
                _clickedButton = dialogButton;
                window.Close();
            };
            buttonPanel.Children.Add(button);
        }

        DockPanel.SetDock(buttonPanel, Dock.Right);
        buttonBar.Children.Add(buttonPanel);

        var buttonBorder = new Border
        {
            Background = SystemColors.ControlBrush,
            BorderBrush = SystemColors.ControlLightBrush,
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(12, 10, 12, 10),
            Child = buttonBar,
        };
        DockPanel.SetDock(buttonBorder, Dock.Bottom);
        root.Children.Add(buttonBorder);

        var textStack = new StackPanel();
        if (!string.IsNullOrEmpty(MainInstruction))
        {
            textStack.Children.Add(new TextBlock
            {
                Text = MainInstruction,
                TextWrapping = TextWrapping.Wrap,
                FontSize = 16,
                Foreground = new SolidColorBrush(Color.FromRgb(0x00, 0x33, 0x99)),
                Margin = new Thickness(0, 0, 0, 8),
            });
        }

        if (!string.IsNullOrEmpty(Content))
        {
            textStack.Children.Add(CreateText(Content));
        }

        var textArea = new Border
        {
            Background = SystemColors.WindowBrush,
            Padding = new Thickness(12, 12, 12, 16),
            Child = CreateIconRow(MainIcon, 32, textStack),
        };
        root.Children.Add(textArea);

        window.Content = root;

        // Escape and the title-bar close both end the dialog as if Cancel (or Close) was clicked;
        // with neither button present the dialog returns null.
        window.PreviewKeyDown += (sender, e) =>
        {
            if (e.Key == Key.Escape)
            {
                TaskDialogButton cancel = FindCancelButton();
                if (cancel != null)
                {
                    e.Handled = true;
                    _clickedButton = cancel;
                    window.Close();
                }
            }
        };
        window.Closed += (sender, e) =>
        {
            if (_clickedButton == null)
            {
                _clickedButton = FindCancelButton();
            }
        };

        return window;
    }

    private TaskDialogButton FindCancelButton()
    {
        TaskDialogButton close = null;
        foreach (TaskDialogButton button in _buttons)
        {
            if (button.ButtonType == ButtonType.Cancel)
            {
                return button;
            }

            if (button.ButtonType == ButtonType.Close && close == null)
            {
                close = button;
            }
        }

        return close;
    }

    private static FrameworkElement CreateIconRow(TaskDialogIcon icon, double size, FrameworkElement text)
    {
        ImageSource source = GetIconImage(icon);
        if (source == null)
        {
            return text;
        }

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var image = new Image
        {
            Source = source,
            Width = size,
            Height = size,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 0, size > 16 ? 12 : 6, 0),
        };
        Grid.SetColumn(image, 0);
        Grid.SetColumn(text, 1);
        grid.Children.Add(image);
        grid.Children.Add(text);
        return grid;
    }

    private static ImageSource GetIconImage(TaskDialogIcon icon)
    {
        System.Drawing.Icon systemIcon = icon switch
        {
            TaskDialogIcon.Warning => System.Drawing.SystemIcons.Warning,
            TaskDialogIcon.Information => System.Drawing.SystemIcons.Information,
            _ => null,
        };
        if (systemIcon == null)
        {
            return null;
        }

        BitmapSource bitmap = Imaging.CreateBitmapSourceFromHIcon(
            systemIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        bitmap.Freeze();
        return bitmap;
    }

    /// <summary>
    /// A wrapping text block; with EnableHyperlinks each &lt;a href&gt; element becomes a Hyperlink.
    /// </summary>
    private TextBlock CreateText(string text)
    {
        var block = new TextBlock { TextWrapping = TextWrapping.Wrap };
        if (!EnableHyperlinks)
        {
            block.Text = text;
            return block;
        }

        int position = 0;
        foreach (Match match in LinkPattern.Matches(text))
        {
            if (match.Index > position)
            {
                block.Inlines.Add(new Run(text.Substring(position, match.Index - position)));
            }

            string href = match.Groups["href"].Value;
            var link = new Hyperlink(new Run(match.Groups["label"].Value));
            link.Click += (sender, e) => OnHyperlinkClicked(new HyperlinkClickedEventArgs(href));
            block.Inlines.Add(link);
            position = match.Index + match.Length;
        }

        if (position < text.Length)
        {
            block.Inlines.Add(new Run(text.Substring(position)));
        }

        return block;
    }
}

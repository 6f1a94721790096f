/*
 * Turns a Windows command line into option values, flags, positional text and lists of error and
 * warning messages. The public constructor splits the raw string with CommandLineToArgvW, drops
 * the program path and hands the rest to Parse; Create skips the splitting. Parse walks the
 * arguments in order, classifying each through TryParseOption and the options table, then runs the
 * limit and flag-five checks and warns about surplus positional text. Results are read afterwards
 * through the getters, and hasCustomLocations, set by every option except one flag, decides how
 * much positional text is accepted and what HasFailed reports.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using PermissionsReporter.Core.NativeMethods;

/// <summary>
/// Parses a command line into recognized options, their values and positional arguments.
/// </summary>
/// <remarks>
/// <para>
/// Arguments come from Windows itself (CommandLineToArgvW), so quoting behaves exactly as users expect. Options start
/// with "/" or "-", or with "\" when the name is a known option; a value follows a colon or comes in the next argument.
/// Unknown options and malformed values are reported as errors; repeated values, unused positional text and
/// conflicting options are reported as warnings.
/// </para>
/// </remarks>
public sealed class CommandLineParser {
    /// <summary>
    /// Flags take no value; Value and Path options need one, and Path values also get their closing
    /// quote handled and are checked for stray quotes.
    /// </summary>
    private enum OptionKind {
        Flag,
        Value,
        Path,
    }

    /// <summary>Recognized option names and the kind of each.</summary>
    private static readonly Dictionary<string, OptionKind> options =
        new(StringComparer.OrdinalIgnoreCase) {
            [ResourceStringLoader.GetString(401143302)] = OptionKind.Path,
            [ResourceStringLoader.GetString(401143540)] = OptionKind.Path,
            [ResourceStringLoader.GetString(401143547)] = OptionKind.Path,
            [ResourceStringLoader.GetString(401143534)] = OptionKind.Path,
            [ResourceStringLoader.GetString(401143518)] = OptionKind.Path,
            [ResourceStringLoader.GetString(401143501)] = OptionKind.Path,
            [ResourceStringLoader.GetString(401143486)] = OptionKind.Path,
            [ResourceStringLoader.GetString(401143468)] = OptionKind.Path,
            [ResourceStringLoader.GetString(401143442)] = OptionKind.Value,
            [ResourceStringLoader.GetString(401143430)] = OptionKind.Value,
            [ResourceStringLoader.GetString(401143155)] = OptionKind.Value,
            [ResourceStringLoader.GetString(401143150)] = OptionKind.Value,
            [ResourceStringLoader.GetString(401143109)] = OptionKind.Flag,
            [ResourceStringLoader.GetString(401143092)] = OptionKind.Flag,
            [ResourceStringLoader.GetString(401143098)] = OptionKind.Flag,
            [ResourceStringLoader.GetString(401143057)] = OptionKind.Flag,
            [ResourceStringLoader.GetString(401143046)] = OptionKind.Flag,
            [ResourceStringLoader.GetString(401143282)] = OptionKind.Flag,
            // Options that CommandRunner reads by these names.
            ["startingPath"] = OptionKind.Path,
            ["sendEmailAddress"] = OptionKind.Value,
            ["emailSubject"] = OptionKind.Value,
            ["attachmentType"] = OptionKind.Value,
        };

    /// <summary>
    /// Last value given for each Value or Path option, keyed by the lower-case name TryParseOption
    /// yields.
    /// </summary>
    private readonly Dictionary<string, string> valuesByOption = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Flags given without a value; each HasFlag method looks its name up here.
    /// </summary>
    private readonly HashSet<string> providedOptions = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Positional arguments in the order given; empty ones are dropped.
    /// </summary>
    private readonly List<string> locations = [];
    private readonly List<string> errors = [];
    private readonly List<string> warnings = [];
    /// <summary>
    /// Set by every option except HasFlagTwo's flag, unknown and malformed ones included; while
    /// false, the first positional argument is accepted and only later ones draw warnings.
    /// </summary>
    private bool hasCustomLocations;
    /// <summary>
    /// Stays null unless ValidateLimitOption accepts a value from 1 to 99999.
    /// </summary>
    private int? limit;

    /// <summary>
    /// Filled on the first call to GetCurrent.
    /// </summary>
    private static CommandLineParser currentInstance;

    /// <summary>
    /// The returned block must be released with LocalFree, as SplitCommandLine does; argc receives
    /// the argument count.
    /// </summary>
    [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", SetLastError = true)]
    private static extern IntPtr CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string commandLine, out int argc);

    /// <summary>Parses a command line exactly as Windows provides it (including the program path).</summary>
    public CommandLineParser(string commandLine) : this(CommandLineParser.SplitCommandLine(commandLine).Skip(1)) { }

    /// <summary>
    /// Materialized once so Parse can look ahead and consume the following argument as a value.
    /// </summary>
    private CommandLineParser(IEnumerable<string> arguments) {
        this.Parse(arguments.ToList());
    }

    /// <summary>Parses arguments that do not include the program path.</summary>
    public static CommandLineParser Create(IEnumerable<string> arguments) {
        return new CommandLineParser(arguments);
    }

    /// <summary>
    /// Each HasFlag method is true only when its flag appeared without an inline value; a flag
    /// given as "/flag:x" is not recorded.
    /// </summary>
    public bool HasFlagOne() {
        return this.providedOptions.Contains(ResourceStringLoader.GetString(401143109));
    }

    public bool HasFlagTwo() {
        return this.providedOptions.Contains(ResourceStringLoader.GetString(401143057));
    }

    public bool HasFlagThree() {
        return this.providedOptions.Contains(ResourceStringLoader.GetString(401143092));
    }

    public bool HasFlagFour() {
        return this.providedOptions.Contains(ResourceStringLoader.GetString(401143046));
    }

    public bool HasFlagFive() {
        return this.providedOptions.Contains(ResourceStringLoader.GetString(401143098));
    }

    /// <summary>
    /// Null when the limit option was absent or rejected.
    /// </summary>
    public int? GetLimit() {
        return this.limit;
    }

    private void SetLimit(int? value) {
        this.limit = value;
    }

    /// <summary>True when only positional text (and no option other than HasFlagTwo's) was given.</summary>
    public bool HasPositionalArgs() {
        // Example: a command line carrying only C:\Data leaves hasCustomLocations false with one
        // location, so this is true; adding any option other than HasFlagTwo's flag makes it
        // false.
        return !this.hasCustomLocations && this.locations.Count > 0;
    }

    public IReadOnlyList<string> GetPositionalArgs() {
        return this.locations;
    }

    public IReadOnlyList<string> GetErrors() {
        return this.errors;
    }

    public IReadOnlyList<string> GetWarnings() {
        return this.warnings;
    }

    public bool HasErrors { get { return this.errors.Count > 0; } }

    /// <summary>The command line of this process, parsed once.</summary>
    public static CommandLineParser GetCurrent() {
        // The first call parses Environment.CommandLine, which includes the program path the
        // public constructor drops; later calls return the same instance.
        return currentInstance ??= new CommandLineParser(Environment.CommandLine);
    }

    private void Parse(IReadOnlyList<string> arguments) {
        // The index may also advance inside the loop when an option consumes the next argument as
        // its value.
        for (var index = 0; index < arguments.Count; index++) {
            var argument = arguments[index];
            // A backslash-led argument counts as an option only when the text after the
            // backslashes names a known option; otherwise it stays positional.
            if (!CommandLineParser.TryParseOption(argument, allowShortPrefix: true, out var name, out var inlineValue)) {
                if (argument.Length > 0) {
                    // CommandLineToArgvW turns "C:\Data\" into C:\Data" because the backslash
                    // escapes the quote; StripTrailingQuote rewrites that closing quote.
                    locations.Add(CommandLineParser.StripTrailingQuote(argument));
                }
                continue;
            }
            if (!options.TryGetValue(name, out var kind)) {
                // Unknown options also mark the line as customized, so all positional text draws
                // warnings.
                this.hasCustomLocations = true;
                this.errors.Add(ResourceStringLoader.GetString(401143265) + argument + ResourceStringLoader.GetString(401143245));
                // Skip any value the stray option may have taken.
                if (inlineValue == null && index + 1 < arguments.Count && !CommandLineParser.StartsLikeOption(arguments[index + 1])) {
                    // Example: "/bogus value" consumes value so it does not become positional,
                    // while "/bogus /x" leaves /x to be parsed next.
                    index++;
                }
                continue;
            }
            if (kind == OptionKind.Flag) {
                // Flags never consume the next argument, so "/flag C:\Data" leaves C:\Data
                // positional.
                this.SetFlag(name, inlineValue);
                continue;
            }
            this.hasCustomLocations = true;
            var value = inlineValue;
            // An empty inline value, as in "/name:", falls back to the next argument.
            if (string.IsNullOrEmpty(value)) {
                // The next argument is refused only when it names a known option, so "-5" or
                // "/unknown" would be taken as the value.
                if (index + 1 >= arguments.Count || CommandLineParser.LooksLikeOption(arguments[index + 1])) {
                    this.errors.Add(ResourceStringLoader.GetString(401143220) + name + ResourceStringLoader.GetString(401143211));
                    continue;
                }
                // Pre-increment consumes the value so the loop does not visit it again.
                value = arguments[++index];
            }
            if (kind == OptionKind.Path) {
                value = CommandLineParser.StripTrailingQuote(value);
                // A quote left inside the value means its quoting was broken.
                if (value.Contains('"')) {
                    // The value is still stored after this error.
                    this.errors.Add(ResourceStringLoader.GetString(401143181) + name + ResourceStringLoader.GetString(401142871));
                }
            }
            if (valuesByOption.ContainsKey(name)) {
                // A repeat is only a warning, not an error.
                this.warnings.Add(ResourceStringLoader.GetString(401143220) + name + ResourceStringLoader.GetString(401142996));
            }
            valuesByOption[name] = value; // a repeated option keeps its last value
        }
        // Both checks run after every argument is read, so the order in which options appear does
        // not matter.
        this.ValidateLimitOption();
        this.ValidateFlagFiveOption();
        // Example: "a b" warns only about b, while "/flag a b" with a flag other than HasFlagTwo's
        // warns about both a and b.
        var positionalIndex = this.hasCustomLocations ? 0 : 1;
        foreach (var location in locations.Skip(positionalIndex)) {
            this.warnings.Add(ResourceStringLoader.GetString(401142954) + location + ResourceStringLoader.GetString(401142653));
        }
    }

    private void ValidateLimitOption() {
        // An absent limit leaves GetLimit null with no message.
        if (!this.valuesByOption.TryGetValue(ResourceStringLoader.GetString(401143150), out var value)) {
            return;
        }
        // After Trim, NumberStyles.None rejects signs, separators and inner spaces, so " 42 "
        // passes while "+42", "4,2" and "0" fail; numbers beyond int range fail TryParse.
        if (!int.TryParse(value.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var age) || age < 1 || age > 99999) {
            this.errors.Add(ResourceStringLoader.GetString(401142561) + $"{ResourceStringLoader.GetString(401142744)}{1}{ResourceStringLoader.GetString(401142732)}{99999}{ResourceStringLoader.GetString(401142705)}");
            return;
        }
        // Stored only once it is in range.
        this.SetLimit(age);
        // The limit is kept but draws a warning when HasFlagOne's flag is absent.
        if (!this.HasFlagOne()) {
            this.warnings.Add(ResourceStringLoader.GetString(401142713));
        }
    }

    private void ValidateFlagFiveOption() {
        // Warns when HasFlagFive's flag comes without one particular Path option; this is not an
        // error.
        if (this.HasFlagFive() && !this.valuesByOption.ContainsKey(ResourceStringLoader.GetString(401143468))) {
            this.warnings.Add(ResourceStringLoader.GetString(401142298));
        }
    }

    private void SetFlag(string name, string value) {
        // "/flag:x" is an error and the flag goes unrecorded, but the line is still marked
        // customized.
        if (!string.IsNullOrEmpty(value)) {
            this.hasCustomLocations = true;
            this.errors.Add(ResourceStringLoader.GetString(401143220) + name + ResourceStringLoader.GetString(401142400));
            return;
        }
        this.providedOptions.Add(name);
        // HasFlagTwo's flag alone leaves hasCustomLocations false, so it can sit alongside
        // positional text.
        if (name != ResourceStringLoader.GetString(401143057)) {
            this.hasCustomLocations = true;
        }
    }

    public bool HasFailed() {
        // True whenever any option other than HasFlagTwo's flag was given, whether valid, unknown
        // or malformed.
        return this.hasCustomLocations;
    }

    public bool TryGetOption(string name, out string value) {
        // A switch as a scheduled task writes it (" /name:") is looked up by its bare name.
        if (CommandLineParser.TryParseOption(name.Trim(), allowShortPrefix: false, out var option, out _)) {
            name = option;
        }
        return this.valuesByOption.TryGetValue(name, out value);
    }

    /// <summary>Figures out whether an argument is written as a program option.</summary>
    /// <returns>true and the lower-case option name (known or unknown) with any value after a colon.</returns>
    private static bool TryParseOption(string argument, bool allowShortPrefix, out string option, out string value) {
        // Both outs are set first, so every false return leaves an empty name and a null value.
        option = string.Empty;
        value = default;
        var wasPrefixed = false;
        // Any run of leading slashes and dashes is stripped, so "--x", "/x" and "-/x" parse alike.
        var argumentWithoutPrefixes = argument.TrimStart(['/', '-']);
        // No slash or dash was removed, so backslashes are tried instead.
        if (argumentWithoutPrefixes.Length == argument.Length) {
            argumentWithoutPrefixes = argument.TrimStart('\\');
            if (allowShortPrefix && argumentWithoutPrefixes.Length != argument.Length) {
                wasPrefixed = true;
            }
            else {
                return false;
            }
        }
        string valueText = null;
        // Only the first colon splits, so "/path:C:\Data" yields the value C:\Data.
        var colon = argumentWithoutPrefixes.IndexOf(':');
        if (colon >= 0) {
            valueText = argumentWithoutPrefixes[(colon + 1)..];
            argumentWithoutPrefixes = argumentWithoutPrefixes[..colon];
        }
        // Every occurrence of a resource string is removed from the name before lower-casing,
        // which is why lookups elsewhere see lower-case names.
        var optionName = argumentWithoutPrefixes.Replace(ResourceStringLoader.GetString(401142121), string.Empty).ToLowerInvariant();
        // Unknown backslash-led text returns false, so a path such as \\server\share falls through
        // as positional.
        if (wasPrefixed && !options.ContainsKey(optionName)) {
            return false;
        }
        option = optionName;
        value = valueText;
        return true;
    }

    private static bool LooksLikeOption(string argument) {
        // Parse uses this to decide whether the next argument may serve as a value.
        return TryParseOption(argument, allowShortPrefix: false, out var name, out _) && options.ContainsKey(name);
    }

    private static bool StartsLikeOption(string argument) {
        // Only a slash or a dash counts here, unlike LooksLikeOption; this decides whether an
        // unknown option swallows the next argument.
        return argument.StartsWith('/') || argument.StartsWith('-');
    }

    /// <summary>
    /// Replaces a quote that closes the (right-trimmed) argument; other arguments are returned unchanged.
    /// </summary>
    private static string StripTrailingQuote(string location) {
        // Trailing whitespace is ignored when locating the quote, but an argument returned
        // unchanged keeps it.
        var trimmed = location.TrimEnd();
        var quoteIndex = trimmed.IndexOf('"');
        // The first quote must be the last character, so a"b" is returned untouched.
        if (quoteIndex < 0 || quoteIndex != trimmed.Length - 1) {
            return location;
        }
        // The quote is replaced by a resource string, and the trailing whitespace is dropped.
        return trimmed[..quoteIndex] + ResourceStringLoader.GetString(401142113);
    }

    /// <summary>
    /// Quotes text so that CommandLineToArgvW reads it back unchanged: C:\a\ becomes "C:\a\\" and
    /// a"b becomes "a\"b".
    /// </summary>
    public static string QuoteArgument(string argument) {
        var sb = new StringBuilder(argument.Length + 2);
        sb.Append('"');
        var backslashes = 0;
        foreach (var ch in argument) {
            if (ch == '\\') {
                backslashes++;
            }
            else {
                if (ch == '"') {
                    // n backslashes before a quote become 2n+1, so the quote stays literal.
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else {
                    sb.Append('\\', backslashes);
                }
                backslashes = 0;
                sb.Append(ch);
            }
        }
        // Trailing backslashes are doubled so they do not escape the closing quote.
        sb.Append('\\', backslashes * 2);
        sb.Append('"');
        return sb.ToString();
    }

    /// <summary>CommandLineToArgvW splitting — matches how Windows hands arguments to this program.</summary>
    public static string[] SplitCommandLine(string commandLine) {
        var argv = CommandLineParser.CommandLineToArgvW(commandLine, out var argc);
        // A zero pointer means the call failed; Win32Exception picks up the last error that
        // SetLastError preserves.
        if (argv == IntPtr.Zero) {
            throw new Win32Exception();
        }

        // The finally block frees the native memory even if reading an entry throws.
        try {
            var count = argc;
            var args = new string[count];
            for (var index = 0; index < count; index++) {
                // argv is an array of pointers, one per argument, each to a null-terminated UTF-16
                // string.
                var ptr = Marshal.ReadIntPtr(argv, index * IntPtr.Size);
                args[index] = Marshal.PtrToStringUni(ptr) ?? string.Empty;
            }
            return args;
        }
        finally {
            LocalMemory.LocalFree(argv);
        }
    }
}

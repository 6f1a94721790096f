/*
 * Formats a log entry in memory and appends it to a log file, moving the file aside once it passes
 * a size limit. WriteEntry retries the rotate-and-append step on IOException.
 * TrackedMemberAttribute is an empty marker for methods and properties.
 */
using System.IO;
using System.Text;
using PermissionsReporter.Core.FileSystem;
public static class LogFile {
    public static string GetLogFilePath() {
        return Path.Combine(PathCommon.GetCommonAppDataFolderPath(true), ResourceStringLoader.GetString(401142097));
    }
    public static void WriteEntry(string path, DateTime timestamp, string message, IEnumerable<string> details) {
        StringBuilder text = new StringBuilder();
        // The header holds the timestamp, the Windows domain and user name, and then the message,
        // with resource text placed between them.
        text.Append(timestamp.ToString(ResourceStringLoader.GetString(401142069)));
        text.Append(ResourceStringLoader.GetString(401142063));
        text.Append(Environment.UserDomainName);
        text.Append(ResourceStringLoader.GetString(401142113));
        text.AppendLine(Environment.UserName);
        text.Append(ResourceStringLoader.GetString(401142044));
        text.AppendLine(message);
        foreach (string detail in details) {
            text.Append(ResourceStringLoader.GetString(401142261));
            // Every newline sequence inside a detail is replaced with resource text before the
            // detail's own line break is added.
            text.AppendLine(detail.ReplaceLineEndings(ResourceStringLoader.GetString(401142245)));
        }
        text.AppendLine();
        for (int attempt = 1; ; attempt++) {
            try {
                RotateIfTooLarge(path);
                using FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read);
                using StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false));
                writer.Write(text.ToString());
                return;
            } catch (IOException) when (attempt < 5) {
                Thread.Sleep(100);
            }
        }
    }
    private static void RotateIfTooLarge(string path) {
        FileInfo file = new FileInfo(path);
        if (file.Exists && file.Length > 1048576L) {
            // A file over 1,048,576 bytes is renamed to a fixed name in the same folder, replacing
            // any earlier backup, so only one old file is kept.
            File.Move(path, Path.Combine(file.DirectoryName ?? string.Empty, ResourceStringLoader.GetString(401142253)), true);
        }
    }
}
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
public sealed class TrackedMemberAttribute: Attribute {
    public TrackedMemberAttribute() {
    }
}

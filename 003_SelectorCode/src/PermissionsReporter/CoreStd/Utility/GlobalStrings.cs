namespace PermissionsReporter.CoreStd.Utility;

public static class GlobalStrings
{
}

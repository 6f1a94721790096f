/*
 * Reduces a directory object's objectClass values to a set of principal-kind flags. Classify scans
 * the values once, matching case-insensitively, then applies precedence so a service account is
 * never also reported as user or computer, and a computer never as user. The group flag is left as
 * found.
 */
using System.Collections;

namespace PermissionsReporter.Core.ActiveDirectory;

public static class ObjectClassClassifier
{
    /// <summary>
    /// A null sequence, null elements and unrecognised class names all leave every flag false.
    /// Example: top, person, user, computer gives IsComputer true and IsUser false.
    /// </summary>
    public static PrincipalClassification Classify(IEnumerable? objectClasses)
    {
        var isGroup = false;
        var isComputer = false;
        var isUser = false;
        var isMsa = false;
        var isGmsa = false;

        if (objectClasses != null)
        {
            foreach (var ocObj in objectClasses)
            {
                var className = ocObj?.ToString()?.ToLowerInvariant();
                switch (className)
                {
                    case "user":
                        isUser = true;
                        break;
                    case "group":
                        isGroup = true;
                        break;
                    case "computer":
                        isComputer = true;
                        break;
                    case "msds-managedserviceaccount":
                        isMsa = true;
                        break;
                    case "msds-groupmanagedserviceaccount":
                        isGmsa = true;
                        break;
                }
            }
        }

        // Service accounts supersede User/Computer; Computer supersedes User
        if (isMsa || isGmsa)
        {
            isUser = false;
            isComputer = false;
        }
        else if (isComputer)
        {
            isUser = false;
        }

        return new PrincipalClassification(isGroup, isUser, isComputer, isMsa, isGmsa);
    }
}

public readonly record struct PrincipalClassification(
    bool IsGroup,
    bool IsUser,
    bool IsComputer,
    bool IsManagedServiceAccount,
    bool IsGroupManagedServiceAccount
)
{
    /// <summary>
    /// True when either of the two managed-account flags is set.
    /// </summary>
    public bool IsServiceAccount => IsManagedServiceAccount || IsGroupManagedServiceAccount;
}

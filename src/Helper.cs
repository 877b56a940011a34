/*
 * Looks up a user's employeeId attribute in a directory over LDAP, using a server path and
 * credentials from application settings, and strips a domain prefix from the logged-on Windows
 * identity. GetEmployeeId escapes the account name with EscapeLdapFilterValue before building the
 * search filter; EnsureNameWithoutDomain works on its own and can supply the name that
 * GetEmployeeId searches for.
 */
using eDocument.Controls;
using eDocument.Core.Logic;
using System;
using System.DirectoryServices;
using System.Linq;
using System.Text;

namespace Garmezo.Preutfylling
{
    public class Helper
    {
        public static string GetEmployeeId(string initials)
        {
            string ldapServerPath = Properties.Settings.Default.ldapServerPath;
            string ldapUsername = Properties.Settings.Default.ldapUsername;
            string ldapPassword = Properties.Settings.Default.ldapPassword;

            using (var de = new DirectoryEntry(ldapServerPath)
            {
                Username = ldapUsername,
                Password = ldapPassword
            })
            using (var deSearch = new DirectorySearcher(de)
            {
                Filter = "(sAMAccountName=" + EscapeLdapFilterValue(initials) + ")"
            })
            {
                // FindOne returns the first matching entry or null, so duplicate accounts yield
                // the first one found.
                SearchResult res = deSearch.FindOne();

                // Returns null both when no account matches and when the account has no employeeId
                // attribute.
                if (res != null && res.Properties.Contains("employeeId"))
                {
                    return res.Properties["employeeId"][0].ToString();
                }
                return null;
            }
        }

        private static string EscapeLdapFilterValue(string value)
        {
            // Null or empty input is returned unchanged, which makes the filter
            // "(sAMAccountName=)".
            if (string.IsNullOrEmpty(value)) return value;

            var sb = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    // Filter metacharacters become backslash plus two hex digits, so "a*b" becomes
                    // "a\2ab" and matches literally instead of acting as a wildcard.
                    case '\\': sb.Append(@"\5c"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the given initials unless the context holds a request whose logon identity name
        /// contains a backslash; then it returns the part after it, so "DOMAIN\abc" gives "abc".
        /// </summary>
        public static string EnsureNameWithoutDomain(string initials, PrefillIntegrationContext context)
        {
            string initialsFromContext = initials; 
            if (context.ExecutionContext is eDocument.Core.PrefillExecution.ExecutionContext executionContext)
            {
                var user = executionContext.HttpRequest.LogonUserIdentity;
                if (user != null)
                {
                    string name = user.Name;
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        if (name.Contains("\\"))
                        {
                            // Only the second segment is kept, so "A\b\c" gives "b".
                            initialsFromContext = name.Split('\\')[1];
                        }
                    }
                }
            }
            return initialsFromContext;
        }
    }
}

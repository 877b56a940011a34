/*
 * Runs a local slapd as a class fixture and checks that Helper.GetEmployeeId finds the employee id
 * by initials there. DirectoryServer copies slapd.conf into a fresh temp folder with its include
 * and directory paths rewritten, loads the LDIF with slapadd before slapd starts on port 3890, and
 * on disposal stops the server and deletes the folder.
 */
using System;
using System.IO;
using Xunit;

namespace Garmezo.Preutfylling.Tests
{
    /// <summary>Debian's slapd with the AD schema stand-in and data/ldap/brukere.ldif, as Helper.GetEmployeeId's directory.</summary>
    public class DirectoryServer : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "garmezo-ldap-" + Guid.NewGuid().ToString("N"));
        private readonly LocalServer _slapd;

        public DirectoryServer()
        {
            // Applied first so that the library's Settings hold this run's App.config values by
            // the time GetEmployeeId runs.
            HostSettings.Apply();
            var stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "slapd");
            Directory.CreateDirectory(_folder);
            var config = Path.Combine(_folder, "slapd.conf");
            File.WriteAllText(config, File.ReadAllText(Path.Combine(stubs, "slapd.conf"))
                .Replace("include stubs/slapd/", "include " + stubs + "/")
                .Replace("directory /tmp/garmezo-ldap", "directory " + _folder));
            // slapadd writes the data straight into the folder and must finish before slapd opens
            // it; a non-zero exit makes Run throw and fails the fixture.
            LocalServer.Run("slapadd", "-f " + config + " -l " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "ldap", "brukere.ldif"));
            _slapd = new LocalServer("slapd", "-f " + config + " -h ldap://127.0.0.1:3890/ -d 0", 3890);
        }

        public void Dispose()
        {
            _slapd.Dispose();
            Directory.Delete(_folder, true);
        }
    }

    public class HelperTests : IClassFixture<DirectoryServer>
    {
        [Fact]
        public void GetEmployeeId_FindsTheUserByInitialsOnly()
        {
            Assert.Equal("1001", Helper.GetEmployeeId("abc"));
            Assert.Null(Helper.GetEmployeeId("zzz"));
            // "*" and the text carrying ")(" are LDAP filter syntax; a null result shows they are
            // matched as literal initials, not as a wildcard or an added filter clause.
            Assert.Null(Helper.GetEmployeeId("*"));
            Assert.Null(Helper.GetEmployeeId("abc)(sAMAccountName=*"));
        }
    }
}

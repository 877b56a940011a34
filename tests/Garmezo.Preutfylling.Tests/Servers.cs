using System;
using System.Collections.Generic;
using System.IO;
using Garmezo.Preutfylling.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garmezo.Preutfylling.Tests
{
    /// <summary>The API stand-in over a copy of data/, and the example started as the server starts.</summary>
    public class Servers : IDisposable
    {
        public Servers()
        {
            Data = Path.Combine(Path.GetTempPath(), "garmezo-test-" + Guid.NewGuid().ToString("N"));
            var source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Removing the source path plus its separator leaves the relative path, so the
                // folder tree is rebuilt under Data.
                var copy = Path.Combine(Data, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Api = new ApiStandIn(18087, Data);
            HostSettings.Apply();
            Program.Start();
        }

        public string Data { get; }
        public ApiStandIn Api { get; }

        /// <summary>Runs the integration as the example does and gives the form as it prints it.</summary>
        public static string Prefill(string name, Dictionary<string, string> inputs = null, string user = null, string id = null)
        {
            // Null inputs become an empty dictionary, so callers can leave them out.
            var context = Program.NewContext(inputs ?? new Dictionary<string, string>(), user, id);
            Program.Trigger(Program.CreateIntegration(name), context);
            return Program.Print(context.Model);
        }

        public void Dispose()
        {
            Api.Dispose();
            Directory.Delete(Data, true);
        }
    }

    [CollectionDefinition("Servers")]
    public class ServersCollection : ICollectionFixture<Servers> { }
}

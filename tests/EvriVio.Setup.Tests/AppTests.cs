/*
 * Checks that the setup assembly embeds Newtonsoft.Json as a manifest resource under the name
 * EvriVio.Setup.Newtonsoft.Json.dll, and that those bytes load as that assembly.
 */
using EvriVio.Setup.Service;
using System.IO;
using System.Reflection;
using Xunit;

namespace EvriVio.Setup.Tests
{
    public class AppTests
    {
        [Fact]
        public void TheExeBundlesNewtonsoftJsonUnderTheNameThatAssemblyResolveLooksUp()
        {
            using (Stream stream = typeof(HttpUtils).Assembly.GetManifestResourceStream("EvriVio.Setup.Newtonsoft.Json.dll"))
            {
                Assert.NotNull(stream);
                byte[] assemblyData = new byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                // Loading the raw bytes proves the resource is a loadable assembly and not just
                // present.
                Assert.Equal("Newtonsoft.Json", Assembly.Load(assemblyData).GetName().Name);
            }
        }
    }
}

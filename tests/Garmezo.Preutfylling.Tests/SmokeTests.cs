using Xunit;
namespace Garmezo.Preutfylling.Tests
{
    [Collection("Servers")]
    public class SmokeTests
    {
        [Fact]
        public void Poststed() => Assert.Contains("Poststed[1].PostStedNavn = TRONDHEIM", Servers.Prefill("Garmezo_Felles_Poststed"));
    }
}

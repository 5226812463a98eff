using Xunit;
namespace pdfMachineMerge.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Rc4RoundTrip()
        {
            Assert.Equal("hello", Rc4String.decrypt(Rc4String.encrypt("hello")));
        }
    }
}

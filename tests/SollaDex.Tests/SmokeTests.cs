using Xunit;
namespace SollaDex.Tests { public class SmokeTests { [Fact] public void Runs() { Assert.True(true); } } }

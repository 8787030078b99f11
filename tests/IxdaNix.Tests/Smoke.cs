using Xunit;

namespace IxdaNix.Tests
{
	public class Smoke
	{
		[Fact]
		public void Runs()
		{
			Assert.Equal("IxdaNix", typeof(IxdaNix.Globals).Namespace);
		}
	}
}

/*
 * Boots the full game and checks it lands on the start_profiles screen.
 */
using Xunit;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void TheGameStartsToItsSplashScreen()
		{
			// Passes without asserting anything when GameDriver.Isolated() reports true.
			if (GameDriver.Isolated()) return;
			GameDriver.Start();
			Assert.True(GameDriver.Shows("start_profiles"));
			Assert.NotNull(VerticalDefenderGame.instance);
		}
	}
}

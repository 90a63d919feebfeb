using Xunit;

public class StartTests
{
	[Fact]
	public void PlatformChoiceLeadsToEachMainMenuAndBack()
	{
		using (Play play = new Play().Run("frames 120"))
		{
			Assert.True(play.Shows("CHOOSE A PLATFORM"));
			play.Press("AR15", 240);
			Assert.True(play.Shows("AR15 PLATFORM"));
			foreach (string button in new[] { "HERO GUN", "BUILD", "LOAD", "NEW PARTS" })
				Assert.True(play.Shows(button), button);
			Assert.NotNull(Category.GetCategory("LowerReceiver"));
			play.Press("BACK");
			Assert.True(play.Shows("CHOOSE A PLATFORM"));
		}
	}
}

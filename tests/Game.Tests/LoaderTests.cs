/*
 * Reads the level loaders' shipped csv data and checks the values they derive from it. The tests
 * cover level 1's drop chances and their cumulative ranges, its star thresholds, the mapping of
 * tags to target keys, and level 10's sub-levels. Unknown levels give 0, null or false.
 */
using System.Globalization;
using Xunit;

// The level loaders read the shipped csv files through Resources.
public class LoaderTests : TestScene
{
	[Fact]
	public void DropProbabilitiesOfLevel1()
	{
		// read again on a device whose locale writes a decimal comma
		LevelDropParamLoader loader = LevelDropParamLoader.getInstance();
		CultureInfo culture = CultureInfo.CurrentCulture;
		// The culture is set to German only while Init re-reads the data, and is restored before
		// any assertion. Clearing the map forces Init to parse the file again.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		loader.m_mapLevelDropParams.Clear();
		loader.Init();
		CultureInfo.CurrentCulture = culture;
		LEVELDROPPARAM param = loader.getDropParamByLevelID(1);
		Assert.Equal(25, param.nMoves);
		Assert.Equal(0f, param.fNut1Prob);

		loader.initBaseDropElemProp(1);
		for (int i = 0; i < 6; ++i)
		{
			// birdProb 0.1 taken from the six colours, spread over their birds
			Assert.Equal(0.9f / 6f, param.fElemProb[i], 0.0001f);
			// Each colour gets 0.9 / 6 of the draw and each bird 0.1 / 6 of it.
			Assert.Equal(0.1f / 6f, param.fElemBirdProb[i], 0.0001f);
			// The ranges are cumulative: colour 0 ends at 1500 and colour 5 at 9000. The birds
			// fill indices 6 to 11.
			Assert.Equal(9000f * (i + 1) / 6f, loader.m_runTimeBaseDropElemProbRange[i], 0.01f);
		}
		// every draw of 0..10000 finds a colour or a bird
		Assert.Equal(9000f, loader.m_runTimeBaseDropElemProbRange[5], 0.01f);
		Assert.True(loader.m_runTimeBaseDropElemProbRange[11] >= 10000f);
	}

	[Fact]
	public void StarsForAScoreAtLevel1()
	{
		LevelDropParamLoader loader = LevelDropParamLoader.getInstance();
		// Level 1's thresholds put 1 to 200 at one star, 201 to 400 at two and 401 or more at
		// three. An unknown level gives 0 stars.
		Assert.Equal(0, loader.getStarByScore(1, 0));
		Assert.Equal(1, loader.getStarByScore(1, 200));
		Assert.Equal(2, loader.getStarByScore(1, 201));
		Assert.Equal(2, loader.getStarByScore(1, 400));
		Assert.Equal(3, loader.getStarByScore(1, 401));
		Assert.Equal(0, loader.getStarByScore(99, 401));
	}

	[Fact]
	public void TargetKeysOfLevel1AndSubLevelsOfLevel10()
	{
		LevelTargetInfoLoader loader = LevelTargetInfoLoader.getInstance();
		Assert.Equal(new[] { "elemBird" }, loader.getTargetKeysByLevelID(1));
		Assert.True(loader.isLevelTargetType(1, "elem4bird"));
		Assert.False(loader.isLevelTargetType(1, "coc1"));
		Assert.Null(loader.getTargetKeysByLevelID(99));
		Assert.False(loader.isLevelTargetType(99, "coc1"));
		Assert.False(loader.hasElemLayerTarget(99));
		// Numbered tags fold into their target key, so coc1 counts as coc and elem3man counts as
		// elemMan.
		Assert.Equal("coc", loader.getTargetKeyByTag("coc1"));
		Assert.Equal("elemMan", loader.getTargetKeyByTag("elem3man"));

		SubLevelTargetParamLoader sub = SubLevelTargetParamLoader.getInstance();
		Assert.Equal(1, sub.getSubLevelTargetParam(10, 1).nSubLevelIndex);
		// Level 10 has sub-levels 0 and 1 only.
		Assert.Null(sub.getSubLevelTargetParam(10, 2));
	}
}

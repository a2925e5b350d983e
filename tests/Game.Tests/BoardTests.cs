using Xunit;

namespace Game.Tests
{
	/// <summary>The board's rules the level jobs rest on: what a match clears and scores, and what it makes.</summary>
	public class BoardTests
	{
		/// <summary>The token of column c, row r in what show answers.</summary>
		static string Cell(string shown, int c, int r)
		{
			foreach (string line in shown.Split('\n'))
			{
				if (line.StartsWith(r.ToString().PadLeft(5) + " "))
				{
					return line.Substring(6 + 4 * c, 3);
				}
			}
			return null;
		}

		[Fact]
		public void FourFiveAndCornerMatchesMakeALineTileAGrenadeAndAPulse()
		{
			using (Play game = new Play())
			{
				LevelTests.ToLevel(game, 17);
				string shown = game.Do("swipe 2 4 down", "wait 2");
				Assert.Equal("F| ", Cell(shown, 2, 5));
				Assert.Contains("score: 150", shown);
				LevelTests.ToLevel(game, 17);
				Assert.Equal("@  ", Cell(game.Do("swipe 2 0 down", "wait 2"), 2, 1));
				LevelTests.ToLevel(game, 17);
				Assert.Equal("R* ", Cell(game.Do("swipe 5 2 down", "wait 2"), 5, 5));
			}
		}

		[Fact]
		public void ALineTileClearsItsColumnAGrenadeItsColourAndAPulseAroundIt()
		{
			using (Play game = new Play())
			{
				LevelTests.ToLevel(game, 2);
				Assert.Contains("score: 450", game.Do("swipe 6 5 down", "wait 0.3"));
				LevelTests.ToLevel(game, 2);
				Assert.Contains("score: 750", game.Do("swipe 6 0 left", "wait 0.3"));
				LevelTests.ToLevel(game, 17);
				string shown = game.Do("swipe 6 5 down", "wait 0.3");
				Assert.Contains("score: 300", shown);
				Assert.Equal("g  ", Cell(shown, 4, 6));
			}
		}

		[Fact]
		public void FencesAndIceBreakButKeepTheirTileAndACrateCracksNextToAMatch()
		{
			using (Play game = new Play())
			{
				Assert.Equal("A #", Cell(LevelTests.ToLevel(game, 5), 0, 3));
				string shown = game.Do("swipe 2 2 down", "wait 2");
				Assert.Equal("A  ", Cell(shown, 0, 3));
				Assert.Contains("score: 100", shown);
				Assert.Contains("objective: fence 1/2", shown);
				Assert.Equal("A =", Cell(LevelTests.ToLevel(game, 6), 0, 3));
				shown = game.Do("swipe 2 2 down", "wait 2");
				Assert.Equal("A  ", Cell(shown, 0, 3));
				Assert.Contains("objective: ice 1/2", shown);
				LevelTests.ToLevel(game, 7);
				shown = game.Do("swipe 2 2 down", "wait 2");
				Assert.Equal("C2 ", Cell(shown, 5, 1));
				Assert.Contains("objective: crate 1/2", shown);
				Assert.DoesNotContain("C1", shown);
			}
		}
	}
}

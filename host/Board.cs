using System.Text;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// The level's board as a grid of letters, row 0 at the top, with score, moves or time, objectives and
	/// what the board is doing. Each cell is a tile letter, a mark and an overlay (the tokens of Puzzles):
	/// tiles A F G R W D (ammo, food, gas, armor, water, wood), @ grenade, S survivor, V VIP, B bodyguard,
	/// P party zombie, g spent special, Z zombie, ^ fire, C crate, L vault, K boss, # debris, x wound, + bleed,
	/// v exit, . hole, _ gap, k the boss's body, ? a tile not yet refilled; marks | and - line tiles (the
	/// line they blast), * pulse, t time bonus, crate hits 1-3, vault colour, zombie kind w f a h, boss kind;
	/// overlays ~ slime, # fence, = ice, an arrow (&lt; &gt; ^ v !) where the tutorial points; /// darkened.
	/// </summary>
	public static class Board
	{
		public const string Colours = "AFGRWD";
		public const string Tiles = "@SVBPgZ^CLK#x+v._k";
		public static readonly string[] Kinds =
		{
			"Special.Super", "Special.Ingredient", "Special.VIP", "Special.Protector", "Special.Crucible", "Special.Ghost",
			"Conflict.Zombie", "Conflict.Fire", "Conflict.Crate", "Conflict.Vault", "Conflict.Boss", "Conflict.Debris", "Conflict.Wound", "Conflict.Bleed",
			"Empty.EmptyDrop", "Empty.NoDrop", "Empty.Gap", "Empty.Boss",
		};
		public const string SpecialMarks = "|-*";
		public const string ZombieMarks = " wfah";
		public const string AttachMarks = "~#=";
		public const string BossMarks = "tid";
		static readonly string[] Words = { "neato", "funky", "groovy", "thriller", "radical", "monstermatch" };

		public static string Show()
		{
			M3Board board = M3Board.Main;
			ObjectiveController objectives = ObjectiveController.Main;
			if (board == null || objectives == null || Puzzle.Main == null)
			{
				return "";
			}
			StringBuilder sb = new StringBuilder("board:");
			int width = (int)board.BoardDimensions.x, height = (int)board.BoardDimensions.y;
			for (int c = 0; c < width; c++)
			{
				sb.Append(' ').Append(c.ToString().PadRight(3));
			}
			sb.Append('\n');
			for (int r = 0; r < height; r++)
			{
				sb.Append(r.ToString().PadLeft(5));
				for (int c = 0; c < width; c++)
				{
					sb.Append(' ').Append(Token(SlotAt(c, r)));
				}
				sb.Append('\n');
			}
			sb.Append("score: ").Append(objectives.scoreLabel.text);
			if (!string.IsNullOrEmpty(objectives.limitTitle.text))
			{
				sb.Append("  ").Append(objectives.limitTitle.text.ToLowerInvariant().TrimEnd(':')).Append(": ").Append(objectives.limitLabel.text);
			}
			sb.Append('\n');
			PuzzleObjective[] goals = Puzzle.Main.Card.objectives;
			for (int i = 0; i < goals.Length && i < objectives.objectiveCells.Length; i++)
			{
				string kind = (goals[i].type == PuzzleObjective.Type.Clear ? goals[i].clearType.ToString() : goals[i].type == PuzzleObjective.Type.Ingredient ? "rescue" : goals[i].type.ToString()).ToLowerInvariant();
				sb.Append("objective: ").Append(kind).Append(goals[i].type == PuzzleObjective.Type.Gem ? " " + Colours[(int)goals[i].gemType] : "").Append(' ').Append(objectives.objectiveCells[i].label.text).Append('\n');
			}
			StringBuilder hint = new StringBuilder();
			for (int r = 0; r < height; r++)
			{
				for (int c = 0; c < width; c++)
				{
					TweenSpriteAlpha pulse = SlotAt(c, r) == null ? null : SlotAt(c, r).GetComponent<TweenSpriteAlpha>();
					if (pulse != null && pulse.enabled && pulse.style == UITweener.Style.PingPong)
					{
						hint.Append(' ').Append(c).Append(',').Append(r);
					}
				}
			}
			if (hint.Length > 0)
			{
				sb.Append("hint:").Append(hint).Append('\n');
			}
			if (board.PowerUpMode != M3Board.PowerUp.None)
			{
				sb.Append("power-up: ").Append(board.PowerUpMode == M3Board.PowerUp.Hammer ? "sniper shot" : "bodyguard").Append(", tap a tile\n");
			}
			Animator word = objectives.comboWords.spriteAnimator;
			foreach (string w in Words)
			{
				if (word.gameObject.activeInHierarchy && word.GetCurrentAnimatorStateInfo(0).IsName(w))
				{
					sb.Append("combo: ").Append(w).Append('\n');
				}
			}
			foreach (M3Slot slot in board.Slots)
			{
				if (slot.Active && slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Boss)
				{
					sb.Append("boss health: ").Append(slot.BossHealth).Append('\n');
				}
			}
			Transform music = AudioController.Main == null ? null : AudioController.Main.transform.Find("MusicSource(Clone)");
			if (music != null && music.GetComponent<AudioSource>().isPlaying)
			{
				sb.Append("music: ").Append(music.GetComponent<AudioSource>().clip.name.Replace("Audio/", "")).Append('\n');
			}
			if (objectives.MadnessStarted && !objectives.MadnessEnded)
			{
				sb.Append("zombie madness!\n");
			}
			return sb.ToString();
		}

		/// <summary>The slot at column c, row r (row 0 at the top), or null.</summary>
		public static M3Slot SlotAt(int c, int r)
		{
			M3Board board = M3Board.Main;
			if (board == null)
			{
				return null;
			}
			BetterList<BetterList<M3Slot>> columns = board.Get2DSlotsSortedByColumns();
			if (c < 0 || c >= columns.size || r < 0 || r >= columns[c].size)
			{
				return null;
			}
			return columns[c][columns[c].size - 1 - r];
		}

		static string Token(M3Slot s)
		{
			if (s == null)
			{
				return "   ";
			}
			BoardOverlayer overlay = BoardOverlayer.Main;
			if (overlay != null && overlay.SlotHasBlackoutTile(s))
			{
				return "///";
			}
			char tile = '?', mark = ' ', over = ' ';
			if (s.Type == M3Slot.SlotType.Empty)
			{
				tile = Tiles[System.Array.IndexOf(Kinds, "Empty." + s.EmptyType)];
			}
			else if (!s.Active)
			{
				tile = '?';
			}
			else if (s.Coloured)
			{
				tile = Colours[(int)s.BasicType];
				mark = s.Type == M3Slot.SlotType.Basic ? (s.timeBonus ? 't' : ' ') : s.SpecialType == M3Slot.SpecialSlotType.Platinum ? '*' : s.GoldType == M3Slot.Shape.Horizontal ? '|' : '-';
			}
			else
			{
				string kind = s.Type == M3Slot.SlotType.Special ? "Special." + s.SpecialType : "Conflict." + s.ConflictType;
				tile = Tiles[System.Array.IndexOf(Kinds, kind)];
				if (tile == 'Z')
				{
					mark = ZombieMarks[(int)s.ZombieType];
				}
				else if (tile == 'C')
				{
					mark = (char)('1' + (int)s.CrateCondition);
				}
				else if (tile == 'L')
				{
					mark = char.ToLowerInvariant(Colours[(int)s.VaultColor]);
				}
				else if (tile == 'K')
				{
					mark = BossMarks[(int)s.BossType];
				}
			}
			if (overlay != null)
			{
				for (int i = AttachMarks.Length - 1; i >= 0 && over == ' '; i--)
				{
					if (overlay.HasJointTile(s, (AttachTile.Type)i))
					{
						over = AttachMarks[i];
					}
				}
				foreach (TutorialDoodad doodad in overlay.GetComponentsInChildren<TutorialDoodad>())
				{
					if (Vector2.Distance(doodad.transform.localPosition, s.transform.localPosition) < 1f)
					{
						over = " ><^v!"[(int)doodad.MoveDirection];
					}
				}
			}
			return new string(new[] { tile, mark, over });
		}
	}
}

/*
 * Plays the game one job at a time through a fresh GameDriver, feeding it keys, mouse presses,
 * joystick axes and pad buttons frame by frame. After each job the test checks the engine's static
 * state (Count, Cell, Depth) and what is on screen: pixel colours, label text and the cursor.
 * Input helpers hold an input for two frames and release it for two, so the game sees a press edge
 * and then a release. Idle is called after a move, before the board is checked.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameDriver;

// One test a job of ../shared/JOBS.md, each through the game on the stand-in player.
public class JobTests {
    const int H = ReversiEngine.HUMAN, C = ReversiEngine.COMP;
    /// <summary>
    /// Red is a human disc and Blue a computer disc: the mouse test finds Red on the human's own
    /// square and Blue on the computer's reply.
    /// </summary>
    static readonly Color Red = new Color(1, 0, 0, 1), Blue = new Color(0, 0, 1, 1);

    /// <summary>
    /// Each move adds exactly one disc, so the count is 4 at the start, 6 after one move and its
    /// reply, and 8 after two.
    /// </summary>
    static int Discs() { return ReversiEngine.Count(H) + ReversiEngine.Count(C); }

    /// <summary>
    /// Callers set Pad.Simulated around this helper; the skill test does so in a try/finally.
    /// </summary>
    static void PadPress(GameDriver game, PadButton button) {
        Pad.SimHeld[(int)button] = true;
        game.Frames(2);
        Pad.SimHeld[(int)button] = false;
        game.Frames(2);
    }

    [Fact]
    public void Start_OpensABeginnerGameWithTheFourCentreDiscsInHalfTheDisplay() {
        new GameDriver();
        // The window is half the display's width and four fifths of its height.
        Assert.Equal(Screen.currentResolution.width / 2, Screen.width);
        Assert.Equal(Screen.currentResolution.height * 4 / 5, Screen.height);
        Assert.Equal(ReversiEngine.SkillDepth[0], ReversiEngine.Depth);
        Assert.Equal(4, Discs());
        // Each diagonal of the centre four holds one colour: Red at (3,3) and (4,4), Blue on the
        // other two.
        AssertColour(Red, Pixel(Square(3, 3)));
        AssertColour(Blue, Pixel(Square(4, 3)));
        AssertColour(Blue, Pixel(Square(3, 4)));
        AssertColour(Red, Pixel(Square(4, 4)));
    }

    [Fact]
    public void Mouse_PlaysTheSquareOfTheReleaseWithItsFlickerThenTheReply() {
        GameDriver game = new GameDriver();
        // Pressing on a playable square and releasing off the board plays nothing, so the release
        // decides the square, not the press.
        game.Press(Square(4, 2), new Vector2(10, 300));
        game.Idle();
        Assert.Equal(4, Discs());
        game.Press(Square(0, 0), Square(4, 2));
        // Every colour the square shows over 45 frames is recorded; the flicker must include pure
        // blue before the square settles on Red.
        HashSet<(float, float, float)> seen = new HashSet<(float, float, float)>();
        for (int i = 0; i < 45; i++) {
            game.Frames(1);
            Color c = Pixel(Square(4, 2));
            seen.Add((c.r, c.g, c.b));
        }
        Assert.Contains((0f, 0f, 1f), seen);
        Assert.Equal(H, ReversiEngine.Cell(53));
        Assert.Equal(6, Discs());
        AssertColour(Red, Pixel(Square(4, 2)));
        // The reply is drawn on the square that the engine reports as BestMove[0].
        AssertColour(Blue, Pixel(SquareOf(ReversiEngine.BestMove[0])));
    }

    [Fact]
    public void Keyboard_MovesThePointerWrappingAtTheEdgesTabsAndPlays() {
        GameDriver game = new GameDriver();
        // From column 1 row 1, Home wraps to column 8 row 8; two Ups and four Lefts reach column 4
        // row 6, where you may play.
        game.Key(KeyCode.Home);
        foreach (KeyCode k in new[] { KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.LeftArrow, KeyCode.LeftArrow,
                                      KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.Return })
            game.Key(k);
        game.Idle();
        Assert.Equal(H, ReversiEngine.Cell(46));
        // Shift+Tab and then Space must make a second move, since the count reaches 8 only after
        // two human moves and two replies.
        game.Key(KeyCode.Tab, KeyCode.LeftShift);
        game.Key(KeyCode.Space);
        game.Idle();
        Assert.Equal(8, Discs());
    }

    [Fact]
    public void Joystick_MovesThePointerWithAxesAndPlaysWithButton0() {
        GameDriver game = new GameDriver();
        Devices.AttachJoystick("USB Gamepad");
        // Each call pushes the axis fully for two frames and then centres it, which counts as one
        // step of the pointer.
        void Step(string axis, float value) {
            Devices.SetAxis(axis, value);
            game.Frames(2);
            Devices.SetAxis(axis, 0);
            game.Frames(2);
        }
        // From column 1 row 1, four HatX steps and two PadY steps of -1 reach Square(4, 2), so a
        // negative PadY moves the pointer down the rows.
        for (int i = 0; i < 4; i++) Step("HatX", 1);
        for (int i = 0; i < 2; i++) Step("PadY", -1);
        // The button is held and never released, so the press alone plays the move.
        Devices.Hold(KeyCode.JoystickButton0);
        game.Idle();
        Assert.Equal(H, ReversiEngine.Cell(ReversiEngine.Square(4, 2)));
    }

    [Fact]
    public void RefusedMove_ShowsItsBoxAndEscClosesIt() {
        GameDriver game = new GameDriver();
        // The pointer starts on the corner, which cannot be played at the start, so Return is
        // refused.
        game.Key(KeyCode.Return);
        Assert.True(Shows("You may only move to a space where the cursor is a cross."));
        game.Key(KeyCode.Escape);
        Assert.False(Shows("You may only move"));
        Assert.Equal(4, Discs());
    }

    [Fact]
    public void Pass_LetsTheComputerOpenOnTheFirstMoveAndIsRefusedWhileYouCanMove() {
        GameDriver game = new GameDriver();
        // Alt+G opens the Game menu, and one Down with Return chooses Pass.
        void GamePass() {
            game.Key(KeyCode.G, KeyCode.LeftAlt);
            game.Key(KeyCode.DownArrow);
            game.Key(KeyCode.Return);
        }
        GamePass();
        game.Idle();
        // The computer's opening leaves 1 human disc and 4 of its own: its new disc plus one
        // flipped from the human.
        Assert.Equal((1, 4), (ReversiEngine.Count(H), ReversiEngine.Count(C)));
        GamePass();
        Assert.True(Shows("You may not pass.  Move where the cursor is a cross."));
        // The Enter that closes the box plays nothing, so the pointer's square is not refused.
        game.Key(KeyCode.Return);
        Assert.False(Shows("You may"));
    }

    [Fact]
    public void Hint_PointsAtColumn5Row3BeforeTheFirstMoveThenAtTheFirstPlayableSquare() {
        GameDriver game = new GameDriver();
        void HintAndPlay() {
            game.Key(KeyCode.Backspace);
            game.Idle();
            game.Key(KeyCode.Return);
            game.Idle();
        }
        HintAndPlay();
        Assert.Equal(H, ReversiEngine.Cell(ReversiEngine.Square(4, 2)));
        // The expected second hint is worked out after the first reply: the first square in
        // MoveOrder that the human may play.
        int first = ReversiEngine.MoveOrder.First(sq => ReversiEngine.IsLegal(sq, H));
        HintAndPlay();
        Assert.Equal(H, ReversiEngine.Cell(first));
    }

    [Fact]
    public void NewGame_IsRefusedWhileATurnIsShownAndOtherwiseSetsUpTheCentre() {
        GameDriver game = new GameDriver();
        // The click starts a turn, and the New Game chosen while it is shown is refused, so the
        // board still holds 6 discs after Idle.
        game.Click(Square(4, 2));
        game.Key(KeyCode.G, KeyCode.LeftAlt);
        game.Key(KeyCode.DownArrow);
        game.Key(KeyCode.DownArrow);
        game.Key(KeyCode.Return);
        game.Idle();
        Assert.Equal(6, Discs());
        Devices.AttachJoystick("USB Gamepad");
        // JoystickButton7 starts a new game with two discs each.
        game.Key(KeyCode.JoystickButton7);
        Assert.Equal((2, 2), (ReversiEngine.Count(H), ReversiEngine.Count(C)));
    }

    [Fact]
    public void Skill_IsChosenFromTheMenuWithItsCheckMarkAndStepsWithTheTriggers() {
        GameDriver game = new GameDriver();
        // The third item below the first in the Skill menu sets depth 6.
        game.Key(KeyCode.S, KeyCode.LeftAlt);
        for (int i = 0; i < 3; i++) game.Key(KeyCode.DownArrow);
        game.Key(KeyCode.Return);
        Assert.Equal(6, ReversiEngine.Depth);
        game.Key(KeyCode.S, KeyCode.LeftAlt);
        Assert.Equal(TextAt("Master").y, TextAt("\u2713").y);
        game.Key(KeyCode.Escape);
        Pad.Simulated = true;
        try {
            // RTrigger at depth 6 leaves it there, so stepping stops at the top; LTrigger steps
            // down one level, to 4.
            PadPress(game, PadButton.RTrigger);
            Assert.Equal(6, ReversiEngine.Depth);
            PadPress(game, PadButton.LTrigger);
            Assert.Equal(4, ReversiEngine.Depth);
        } finally {
            Pad.Simulated = false;
        }
    }

    [Fact]
    public void ComputerReply_IsALegalSquareOfTheSearchAndPassExactlyWhenItHasNone() {
        // At Novice, after your move to 24 the computer's 25 takes all three of your discs and ends
        // the game 6 to 0, while 12 and 14 take only one.
        SetBoard("C21 H22 C23 C32");
        ReversiEngine.Depth = 2;
        Assert.Equal(25, ReversiEngine.HumanTurnThenComputer(24));
        // A whole game at Novice, the human playing the hints from the first move on.
        ReversiEngine.InitBoards();
        int sq = ReversiEngine.Square(4, 2);
        // With 64 turns as the bound, a game that never ends fails instead of looping forever.
        for (int turn = 0; turn < 64; turn++) {
            int reply = ReversiEngine.HumanTurnThenComputer(sq);
            // B0 holds the position after the human's move but before the reply, because the test
            // applies the reply itself on the next line.
            Assert.Equal(!ReversiEngine.HasMove(ReversiEngine.B0, C), reply == ReversiEngine.PASS);
            if (reply != ReversiEngine.PASS) Assert.True(ReversiEngine.IsLegal(reply, C));
            ReversiEngine.Apply(ReversiEngine.B0, reply, C);
            // The game is over when neither side can move on B0, so the test returns there.
            if (!ReversiEngine.HasMove(ReversiEngine.B0, H) && !ReversiEngine.HasMove(ReversiEngine.B0, C)) return;
            // The human plays the hint whenever it has a move and passes otherwise.
            sq = ReversiEngine.HasMove(ReversiEngine.B0, H) ? ReversiEngine.Hint() : ReversiEngine.PASS;
            if (sq != ReversiEngine.PASS) Assert.True(ReversiEngine.IsLegal(sq, H));
        }
        Assert.Fail("the game did not end");
    }

    [Theory]
    [InlineData("H11 C12", 13, "You Won by 3")]
    [InlineData("C11 H12 C13", 14, "You Lost by 5")]
    [InlineData("H12 C13 C18 C81 C88", 14, "Tie Game")]
    [InlineData("H12 C13 H81 C82", 14, "Pass")]
    [InlineData("C11 C21 H31 C18 H28 H84 C85", 86, "You must Pass")]
    public void Message_InTheStripAfterTheTurn(string board, int move, string message) {
        GameDriver game = new GameDriver();
        SetBoard(board);
        game.Click(SquareOf(move));
        game.Idle();
        Assert.Contains(message, Screen.Labels.Select(l => l.Text));
    }

    [Fact]
    public void Menus_ByMouseActOnAClickOrAReleaseAndCloseOnAClickElsewhere() {
        GameDriver game = new GameDriver();
        // Pressed on the title, released on the item.
        Vector2 help = TextAt("Help");
        // The mouse goes down on the Help title and up on the About item, and the release alone
        // opens the About box.
        Devices.MouseDown(help.x, help.y);
        game.Frames(1);
        Vector2 about = TextAt("About Reversi 3000...");
        Devices.MouseUp(about.x, about.y);
        game.Frames(1);
        Assert.True(Shows("Version " + Application.version));
        game.Click(TextAt("OK"));
        game.Click(TextAt("Game"));
        Assert.True(Shows("Exit"));
        // A click on the board while the menu is open closes the menu without playing, so the
        // square stays EMPTY.
        game.Click(Square(4, 2));
        Assert.False(Shows("Exit"));
        Assert.Equal(ReversiEngine.EMPTY, ReversiEngine.Cell(53));
    }

    [Fact]
    public void MenuWalk_WrapsAcrossTheTitlesAndTheItems() {
        GameDriver game = new GameDriver();
        game.Key(KeyCode.G, KeyCode.LeftAlt);
        // From Game, Left wraps round to the last title, Help, and Up wraps to its last item, the
        // About box.
        game.Key(KeyCode.LeftArrow);
        game.Key(KeyCode.UpArrow);
        game.Key(KeyCode.Return);
        Assert.True(Shows("Version " + Application.version));
    }

    [Fact]
    public void Help_OpensTheIndexOnF1AndATopicFromTheHelpMenu() {
        GameDriver game = new GameDriver();
        game.Key(KeyCode.F1);
        Assert.True(Shows("Reversi 3000 Help - Index"));
        Assert.True(Shows("Rules - capturing and winning"));
        // Return is pressed while the index is open, before the Rules topic is opened from the
        // Help menu.
        game.Key(KeyCode.Return);
        game.Click(TextAt("Help"));
        game.Click(TextAt("Rules"));
        Assert.True(Shows("Reversi 3000 Help - Rules"));
        Assert.True(Shows("you must pass. When neither side can move, whoever has more pieces wins."));
    }

    [Fact]
    public void Pointer_IsACrossOverAPlayableSquareAndDrawnInKeyboardMode() {
        GameDriver game = new GameDriver();
        // Over a playable square the game sets a cursor; over an unplayable one Cursor.Current is
        // null.
        Devices.MouseMove(Square(4, 2).x, Square(4, 2).y);
        game.Frames(1);
        Assert.NotNull(Cursor.Current);
        Devices.MouseMove(Square(0, 0).x, Square(0, 0).y);
        game.Frames(1);
        Assert.Null(Cursor.Current);
        // The keys take the pointer: an arrow at an unplayable square, a cross at a playable one.
        game.Key(KeyCode.RightArrow);
        // The arrow's tip is at the square's centre, and its left edge runs straight down from it.
        Vector2 tip = Square(1, 0);
        // The pixel half a pixel right of the tip and six below it lies on the arrow's black left
        // edge.
        AssertColour(Color.black, Pixel(new Vector2(tip.x + 0.5f, tip.y + 6)));
        // Tab moves the pointer to the playable Square(4, 2), whose cross is black at the centre.
        game.Key(KeyCode.Tab);
        AssertColour(Color.black, Pixel(Square(4, 2)));
        Devices.MouseMove(Square(0, 1).x, Square(0, 1).y);
        game.Frames(1);
        // Moving the mouse takes the pointer back, so the square's centre shows the grey board
        // again.
        AssertColour(new Color32(192, 192, 192, 255), Pixel(Square(4, 2)));
    }
}

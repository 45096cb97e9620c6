using System.Linq;
using Xunit;
using static GameDriver;
using static ReversiEngine;

// The rules under the jobs: legality and captures, and the scan after the computer's turn.
public class EngineTests {
    [Fact]
    public void IsLegalAndApply_CaptureInAllEightDirectionsAtOnce() {
        // Around square 55, the computer's piece next to it in each direction and the human's beyond.
        SetBoard(string.Join(" ", Dirs.Select(d => $"C{55 + d} H{55 + 2 * d}")));
        Assert.True(IsLegal(55, HUMAN));
        Assert.Equal(Dirs.Select(d => 55 + d).OrderBy(sq => sq), Apply(B0, 55, HUMAN).OrderBy(sq => sq));
        Assert.All(Dirs, d => Assert.Equal(HUMAN, Cell(55 + d)));
        Assert.Equal(17, Count(HUMAN));
    }

    [Fact]
    public void IsLegal_RefusesRunsNotEndingOnTheMoverAndSquaresOffTheBoard() {
        SetBoard("C12 C13 C14 H16 C21 H22");
        Assert.False(IsLegal(15, HUMAN));   // the run to the left ends on an empty square
        Assert.False(IsLegal(11, HUMAN));   // the run to the right ends on an empty square
        Assert.False(IsLegal(20, HUMAN));   // on the edge ring, beside a run that would capture
        Assert.False(IsLegal(13, HUMAN));   // taken
        SetBoard("C11 C12");
        Assert.False(IsLegal(13, HUMAN));   // the run ends on the edge ring
        // Apply checks nothing: with no run to capture only the square itself changes.
        Assert.Empty(Apply(B0, 13, HUMAN));
        Assert.Equal((1, 2), (Count(HUMAN), Count(COMP)));
    }

    [Fact]
    public void ScanAfterComputer_GivesEachSidesLastLegalSquareAndASharedOneToTheHumanOnly() {
        InitBoards();
        ScanAfterComputer(out int human, out int comp);
        Assert.Equal((64, 65), (human, comp));
        // 13 is legal for both, 16 for the human alone.
        SetBoard("H11 C12 H14 C15");
        ScanAfterComputer(out human, out comp);
        Assert.Equal((16, PASS), (human, comp));
    }
}

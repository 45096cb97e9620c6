/*
 * Plays Reversi for the computer side, keeping all state in the shared DS byte array: board 0 is
 * the game board and board k+1 is the scratch copy used at search ply k. HumanTurnThenComputer
 * writes the human's square, then Node applies that move to board 1, copies the result back to
 * board 0 and searches the computer's replies by negamax with alpha-beta cutoffs, leaving the
 * chosen move in BestMove[0]. Leaves are scored by Score, which uses corner-dependent square
 * tables, or by Final, which uses the disc count once neither side can move. Hint relies on board
 * 1 and BestMove[0] still holding that turn's search results.
 */
using System;
using System.Collections.Generic;

// Reversi engine over one byte array: seven 10x10 boards (index row*10+col, with a ring of edge
// cells so the direction arithmetic never leaves the board), the evaluation tables, and a
// depth-limited alpha-beta search that keeps a full board copy per ply.
public static class ReversiEngine {
    /// <summary>
    /// Bit 1 of a piece code is set only for HUMAN and COMP, which is how Score tests corner
    /// occupancy; the codes also index the flag, sum and final tables.
    /// </summary>
    public const int EDGE = 0, EMPTY = 1, HUMAN = 2, COMP = 3;
    /// <summary>
    /// 20 is a left-edge cell (row 2, column 0), so it can never be a legal square and IsLegal
    /// rejects it.
    /// </summary>
    public const int PASS = 20;
    public const int WIN_SCORE = 32000; // score of a decided game
    /// <summary>
    /// Larger than any score, since a score never exceeds WIN_SCORE plus a 64-disc margin.
    /// </summary>
    public const int INF = 32767;
    public const int DS_PIECEFLAGS = 222, DS_SUMS = 226, DS_FINALCOMP = 234, DS_FINALHUMAN = 238,
                     DS_VALUES = 242, DS_BOARDS = 2098, DS_DEPTH = 2084;
    // Working memory holding the boards, tables and strings.
    public static readonly byte[] DS = new byte[65536];
    public const int B0 = DS_BOARDS;

    /// <summary>
    /// Both x and y are shifted by one past the edge ring: Square(3,4) = 45, ScreenX(45) = 3,
    /// ScreenY(45) = 4.
    /// </summary>
    public static int Square(int x, int y) { return x * 10 + y + 11; }
    public static int ScreenX(int sq) { return (sq - 11) / 10; }
    public static int ScreenY(int sq) { return (sq - 11) % 10; }
    public static int BoardBase(int k) { return B0 + 100 * k; }

    /// <summary>
    /// Stored as a little-endian word in DS; Node treats the ply equal to Depth as a leaf.
    /// </summary>
    public static int Depth {
        get { return DS[DS_DEPTH] | DS[DS_DEPTH + 1] << 8; }
        set { DS[DS_DEPTH] = (byte)value; DS[DS_DEPTH + 1] = (byte)(value >> 8); }
    }

    /// <summary>
    /// The eight neighbours in a 10-wide grid: ±1 along a row, ±10 down a column, ±9 and ±11 on the
    /// diagonals.
    /// </summary>
    public static readonly int[] Dirs = { 9, 10, 11, 1, -1, -9, -10, -11 };
    /// <summary>
    /// Sixty squares, leaving out the four centre squares that start occupied. Corners come first
    /// and the squares diagonally next to the corners come last. Node only keeps a move that scores
    /// strictly better, so on a tie the earlier square in this list wins.
    /// </summary>
    public static readonly int[] MoveOrder = {
        11,18,81,88, 13,31,16,61, 38,83,68,86, 14,41,15,51, 48,84,58,85,
        33,36,63,66, 34,35,43,46, 53,56,64,65, 24,25,42,47, 52,57,74,75,
        23,26,32,37, 62,67,73,76, 12,17,21,28, 71,78,82,87, 22,27,72,77
    };
    // Sixteen evaluation tables, one per corner occupancy pattern, 78 entries each (squares 11..88).
    public static readonly sbyte[,] Values = {
        { 99,-8,8,6,6,8,-8,99, 0,0,-8,-24,-4,-3,-3,-4,-24,-8, 0,0,8,-4,7,4,4,7,-4,8, 0,0,6,-3,4,0,0,4,-3,6,
          0,0,6,-3,4,0,0,4,-3,6, 0,0,8,-4,7,4,4,7,-4,8, 0,0,-8,-24,-4,-3,-3,-4,-24,-8, 0,0,99,-8,8,6,6,8,-8,99 },
        { 99,-8,8,6,6,8,-8,99, 0,0,-8,-24,0,1,1,0,-24,-8, 0,0,8,0,7,4,4,7,0,8, 0,0,6,1,4,1,1,4,1,6,
          0,0,6,1,4,1,1,4,1,6, 0,0,8,0,7,4,4,7,0,8, 0,0,-8,-24,0,1,1,1,8,12, 0,0,99,-8,8,6,6,8,12,99 },
        { 99,-8,8,6,6,8,-8,99, 0,0,-8,-24,0,1,1,0,-24,-8, 0,0,8,0,7,4,4,7,0,8, 0,0,6,1,4,1,1,4,1,6,
          0,0,6,1,4,1,1,4,1,6, 0,0,8,0,7,4,4,7,0,8, 0,0,12,8,0,1,1,1,-24,-8, 0,0,99,12,8,6,6,8,-8,99 },
        { 99,-8,8,6,6,8,-8,99, 0,0,-8,-24,0,1,1,0,-24,-8, 0,0,8,0,7,4,4,7,0,8, 0,0,6,1,4,1,1,4,1,6,
          0,0,6,1,4,1,1,4,1,6, 0,0,8,0,7,4,4,7,0,8, 0,0,12,8,0,1,1,1,8,12, 0,0,99,12,8,6,6,8,12,99 },
        { 99,-8,8,6,6,8,12,99, 0,0,-8,-24,0,1,1,0,8,12, 0,0,8,0,7,4,4,7,0,8, 0,0,6,1,4,1,1,4,1,6,
          0,0,6,1,4,1,1,4,1,6, 0,0,8,0,7,4,4,7,0,8, 0,0,-8,-24,0,1,1,1,-24,-8, 0,0,99,-8,8,6,6,8,-8,99 },
        { 99,-8,8,6,6,8,12,99, 0,0,-8,-24,0,1,1,0,8,12, 0,0,8,0,7,4,4,7,0,8, 0,0,6,1,4,1,1,4,1,6,
          0,0,6,1,4,1,1,4,1,6, 0,0,8,0,7,4,4,7,0,8, 0,0,-8,-24,0,1,1,1,8,12, 0,0,99,-8,8,6,6,8,12,99 },
        { 99,-8,8,6,6,8,12,99, 0,0,-8,-24,0,1,1,0,8,12, 0,0,8,0,7,4,4,7,0,8, 0,0,6,1,4,1,1,4,1,6,
          0,0,6,1,4,1,1,4,1,6, 0,0,8,0,7,4,4,7,0,8, 0,0,12,8,0,1,1,1,-24,-8, 0,0,99,12,8,6,6,8,-8,99 },
        { 99,-8,8,6,6,8,12,99, 0,0,-8,-24,0,1,1,0,8,12, 0,0,8,0,7,4,4,7,0,8, 0,0,6,1,4,1,1,4,1,6,
          0,0,6,1,4,1,1,4,1,6, 0,0,8,0,7,4,4,7,0,8, 0,0,12,8,0,1,1,1,8,12, 0,0,99,12,8,6,6,8,12,99 },
        { 99,12,8,6,6,8,-8,99, 0,0,12,8,0,1,1,0,-24,-8, 0,0,8,0,7,4,4,7,0,8, 0,0,6,1,4,1,1,4,1,6,
          0,0,6,1,4,1,1,4,1,6, 0,0,8,0,7,4,4,7,0,8, 0,0,-8,-24,0,1,1,1,-24,-8, 0,0,99,-8,8,6,6,8,-8,99 },
        { 99,12,8,6,6,8,-8,99, 0,0,12,8,0,1,1,0,-24,-8, 0,0,8,0,7,4,4,7,0,8, 0,0,6,1,4,1,1,4,1,6,
          0,0,6,1,4,1,1,4,1,6, 0,0,8,0,7,4,4,7,0,8, 0,0,-8,-24,0,1,1,1,8,12, 0,0,99,-8,8,6,6,8,12,99 },
        { 99,12,8,6,6,8,-8,99, 0,0,12,8,0,1,1,0,-24,-8, 0,0,8,0,7,4,4,7,0,8, 0,0,6,1,4,1,1,4,1,6,
          0,0,6,1,4,1,1,4,1,6, 0,0,8,0,7,4,4,7,0,8, 0,0,12,8,0,1,1,1,-24,-8, 0,0,99,12,8,6,6,8,-8,99 },
        { 99,12,8,6,6,8,-8,99, 0,0,12,8,0,1,1,0,-24,-8, 0,0,8,0,7,4,4,7,0,8, 0,0,6,1,4,1,1,4,1,6,
          0,0,6,1,4,1,1,4,1,6, 0,0,8,0,7,4,4,7,0,8, 0,0,12,8,0,1,1,1,8,12, 0,0,99,12,8,6,6,8,12,99 },
        { 99,12,8,6,6,8,12,99, 0,0,12,8,0,1,1,0,8,12, 0,0,8,0,7,4,4,7,0,8, 0,0,6,1,4,1,1,4,1,6,
          0,0,6,1,4,1,1,4,1,6, 0,0,8,0,7,4,4,7,0,8, 0,0,-8,-24,0,1,1,1,-24,-8, 0,0,99,-8,8,6,6,8,-8,99 },
        { 99,12,8,6,6,8,12,99, 0,0,12,8,0,1,1,0,8,12, 0,0,8,0,7,4,4,7,0,8, 0,0,6,1,4,1,1,4,1,6,
          0,0,6,1,4,1,1,4,1,6, 0,0,8,0,7,4,4,7,0,8, 0,0,-8,-24,0,1,1,1,8,12, 0,0,99,-8,8,6,6,8,12,99 },
        { 99,12,8,6,6,8,12,99, 0,0,12,8,0,1,1,0,8,12, 0,0,8,0,7,4,4,7,0,8, 0,0,6,1,4,1,1,4,1,6,
          0,0,6,1,4,1,1,4,1,6, 0,0,8,0,7,4,4,7,0,8, 0,0,12,8,0,1,1,1,-24,-8, 0,0,99,12,8,6,6,8,-8,99 },
        { 99,12,8,6,6,8,12,99, 0,0,12,8,0,1,1,0,8,12, 0,0,8,0,7,4,4,7,0,8, 0,0,6,1,4,1,1,4,1,6,
          0,0,6,1,4,1,1,4,1,6, 0,0,8,0,7,4,4,7,0,8, 0,0,12,8,0,1,1,1,8,12, 0,0,99,12,8,6,6,8,12,99 }
    };
    // Search depth per skill level.
    public static readonly int[] SkillDepth = { 1, 2, 4, 6 };
    // Display names of the skill levels.
    public static readonly string[] SkillNames = { "Beginner", "Novice", "Expert", "Master" };

    // --- search machinery ---
    public static readonly int[] BestMove = new int[10];
    public static int NodesVisited;

    static ReversiEngine() {
        DS[DS_PIECEFLAGS + HUMAN] = 1;
        DS[DS_PIECEFLAGS + COMP] = 2;
        // Two four-byte tables indexed by piece code: the computer's (EDGE, EMPTY, HUMAN, COMP) =
        // 0, 0, -1, +1, and the human's = 0, 0, +1, -1.
        byte[] fin = { 0,0, 255,1, 0,0, 1,255 };
        Array.Copy(fin, 0, DS, DS_FINALCOMP, 8);
        for (int table = 0; table < 16; table++) {
            for (int s = 0; s < 78; s++) DS[DS_VALUES + table * 78 + s] = (byte)Values[table, s];
        }
        WriteString(2900, "Reversi");
        WriteString(2930, "You must Pass");
        Depth = SkillDepth[0];
        InitBoards();
    }

    static void WriteString(int at, string s) {
        for (int i = 0; i < s.Length; i++) DS[at + i] = (byte)s[i];
        DS[at + s.Length] = 0;
    }

    /// <summary>
    /// Every board gets an EDGE ring around the 8x8 area. Rows 1-8 and columns 1-8 become EMPTY,
    /// then the four centre discs are placed.
    /// </summary>
    public static void InitBoards() {
        for (int k = 0; k <= 6; k++) {
            int b = BoardBase(k);
            for (int i = 0; i < 100; i++) DS[b + i] = EDGE;
            for (int row = 1; row <= 8; row++) {
                for (int col = row * 10 + 1; col < row * 10 + 9; col++) DS[b + col] = EMPTY;
            }
            DS[b + 45] = COMP; DS[b + 54] = COMP;
            DS[b + 44] = HUMAN; DS[b + 55] = HUMAN;
        }
    }

    public static int Cell(int sq) { return DS[B0 + sq]; }
    public static int Other(int side) { return side == HUMAN ? COMP : HUMAN; }

    /// <summary>
    /// The walk along each direction always stops because the EDGE ring matches neither side. The
    /// move is legal when a run of one or more enemy discs ends on the mover's disc.
    /// </summary>
    public static bool IsLegal(int b, int sq, int mover) {
        if (sq < 11 || sq > 88 || DS[b + sq] != EMPTY) return false;
        int other = Other(mover);
        foreach (int dir in Dirs) {
            int p = sq + dir;
            if (DS[b + p] != other) continue;
            do { p += dir; } while (DS[b + p] == other);
            if (DS[b + p] == mover) return true;
        }
        return false;
    }
    public static bool IsLegal(int sq, int mover) { return IsLegal(B0, sq, mover); }
    public static bool HasMove(int b, int mover) {
        foreach (int p in MoveOrder) if (IsLegal(b, p, mover)) return true;
        return false;
    }

    // Make the move on board 'b' and flip the bracketed squares; a pass changes nothing. Returns the
    // flipped squares.
    public static List<int> Apply(int b, int sq, int mover) {
        // No legality check is made here: a square that brackets nothing is still filled with the
        // mover's disc.
        List<int> flipped = new List<int>();
        if (sq == PASS) return flipped;
        int other = Other(mover);
        foreach (int dir in Dirs) {
            int p = sq + dir;
            if (DS[b + p] != other) continue;
            int run = 0;
            while (DS[b + p] == other) { p += dir; run++; }
            if (DS[b + p] != mover) continue;
            // Walks back over exactly the run of enemy discs, stopping short of the starting
            // square.
            for (int i = 0; i < run; i++) { p -= dir; DS[b + p] = (byte)mover; flipped.Add(p); }
        }
        DS[b + sq] = (byte)mover;
        return flipped;
    }

    /// <summary>
    /// Scans board 0 only; edge cells inside 11..88 hold EDGE and so are never counted.
    /// </summary>
    public static int Count(int side) {
        int n = 0;
        for (int sq = 11; sq <= 88; sq++) if (DS[B0 + sq] == side) n++;
        return n;
    }

    // Adds 'v' to the little-endian 16-bit word at 'at'.
    static void AddWord(int at, int v) {
        int w = (DS[at] | DS[at + 1] << 8) + v;
        DS[at] = (byte)w; DS[at + 1] = (byte)(w >> 8);
    }

    static int Score(int b, int friendly) {
        // Builds a 4-bit index from occupancy of 11, 18, 81 and 88 worth 8, 4, 2 and 1. For
        // example, with only corners 11 and 88 taken, the index is 9.
        int corners = (((DS[b+11]&2)<<1 | DS[b+18]&6)<<1 | DS[b+81]&14)<<1 | DS[b+88];
        int v = DS_VALUES + ((corners & 30) >> 1) * 78;
        // Only the HUMAN and COMP sums are cleared; they are the only ones read below.
        DS[DS_SUMS+HUMAN*2] = DS[DS_SUMS+HUMAN*2+1] = DS[DS_SUMS+COMP*2] = DS[DS_SUMS+COMP*2+1] = 0;
        int flags = 0;
        for (int s = 0; s < 78; s++) {
            int piece = DS[b + 11 + s];
            flags |= DS[DS_PIECEFLAGS + piece];
            AddWord(DS_SUMS + piece * 2, (sbyte)DS[v + s]);
        }
        int compSum = (short)(DS[DS_SUMS+COMP*2] | DS[DS_SUMS+COMP*2+1] << 8);
        int humanSum = (short)(DS[DS_SUMS+HUMAN*2] | DS[DS_SUMS+HUMAN*2+1] << 8);
        int res = (friendly == COMP) ? compSum - humanSum : humanSum - compSum;
        // When the enemy has no disc left on the board, the position counts as a win.
        if ((((friendly == COMP) ? flags : flags >> 1) & 1) == 0) return WIN_SCORE;
        return res;
    }

    /// <summary>
    /// Reads board ply+1, the board that Node at this ply has just built.
    /// </summary>
    static int Final(int friendly, int ply) {
        // Each cell of the ply's board adds its piece's entry in the friendly side's table: 1 for a
        // friendly piece, 255 (-1) for an enemy one, 0 for edge and empty.
        int table = friendly == COMP ? DS_FINALCOMP : DS_FINALHUMAN, b = BoardBase(ply + 1), n = 0;
        for (int s = 11; s <= 88; s++) n = (n + DS[table + DS[b + s]]) & 0xFF;
        int res = (sbyte)n;
        // The disc difference is pushed past WIN_SCORE: 40 against 24 scores 32016 and 24 against
        // 40 scores -32016. A tie stays 0.
        if (res != 0) res += res > 0 ? WIN_SCORE : -WIN_SCORE;
        return res;
    }
    /// <summary>
    /// Because ply is 0, this reads board 1, the copy the last root search worked on.
    /// </summary>
    public static int ProbeFinal(int friendly) { return Final(friendly, 0); }

    /// <summary>
    /// Negamax: 'friendly' has just made 'move', and the return value is from friendly's view. Each
    /// child's value is the enemy's score, so the window is negated and swapped.
    /// </summary>
    static int Node(int move, int friendly, int enemy, int ply, int alpha, int beta) {
        NodesVisited++;
        int b = BoardBase(ply), c = BoardBase(ply + 1);
        // Eighty-eight bytes from square 11 cover 11..98. The ring cells outside that range keep
        // the EDGE values set at initialisation.
        Array.Copy(DS, b + 11, DS, c + 11, 88);
        int maxDepth = Depth;
        if (move == PASS) {
            // A pass at the leaf is final when the enemy cannot move either, because then both
            // sides have passed.
            if (ply == maxDepth) return HasMove(c, enemy) ? Score(c, friendly) : Final(friendly, ply);
        } else if (ply == 0) {
            Apply(c, move, friendly);
            // Only the root search updates the game board, so any deeper search leaves board 0
            // unchanged.
            Array.Copy(DS, c + 11, DS, B0 + 11, 88); // board 0 takes the move just made
        } else {
            Apply(c, move, friendly);
            if (ply == maxDepth) return Score(c, friendly);
        }
        // Stays PASS when the enemy has no legal move, or when no move beats alpha inside a
        // narrowed window.
        BestMove[ply] = PASS;
        bool any = false;
        foreach (int p in MoveOrder) {
            if (!IsLegal(c, p, enemy)) continue;
            any = true;
            int val = Node(p, enemy, friendly, ply + 1, -beta, -alpha);
            if (val > alpha) { alpha = val; BestMove[ply] = p; if (val >= beta) break; }
        }
        // If the enemy has no legal move, it passes, and the game ends if friendly passed as well.
        if (!any) {
            if (move == PASS) return Final(friendly, ply);
            int val = Node(PASS, enemy, friendly, ply + 1, -beta, -alpha);
            if (val > alpha) alpha = val;
        }
        return -alpha;
    }

    // The whole turn: human's move at 'sq' (or PASS), then the search for the computer's reply.
    // Returns the computer's move.
    public static int HumanTurnThenComputer(int sq) {
        // The human's square is marked on board 0 before Node copies board 0 into board 1 and
        // applies the move there.
        if (sq != PASS) DS[B0 + sq] = HUMAN;
        Node(sq, HUMAN, COMP, 0, -INF, INF);
        return BestMove[0];
    }

    // Suggested square for the human: on the lowest level the first legal square in MoveOrder,
    // otherwise the search's best reply after the computer's last move.
    public static int Hint() {
        // At the lowest level the hint skips the search and just returns the first legal square.
        if (Depth == SkillDepth[0]) {
            foreach (int sq in MoveOrder) if (IsLegal(B0, sq, HUMAN)) return sq;
            return PASS;
        }
        // Replays the computer's move from board 1 into board 2 and searches the human's replies
        // from ply 1, so this search overwrites BestMove[1] and deeper entries.
        Node(BestMove[0], COMP, HUMAN, 1, -INF, INF);
        return BestMove[1];
    }

    // Last legal square in MoveOrder for each side, PASS where a side has none; a square legal
    // for both counts for the human only.
    public static void ScanAfterComputer(out int humanLegal, out int compLegal) {
        // When both values stay PASS, neither side has a legal move.
        humanLegal = PASS; compLegal = PASS;
        foreach (int sq in MoveOrder) {
            if (IsLegal(B0, sq, HUMAN)) { humanLegal = sq; continue; }
            if (IsLegal(B0, sq, COMP)) compLegal = sq;
        }
    }
}

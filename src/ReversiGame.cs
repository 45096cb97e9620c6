/*
 * Runs a single-window Reversi game in which you, red, play against the computer, blue: it paints
 * the board, the menu bar, the message strip and modal boxes with IMGUI each frame, and it turns
 * mouse, keyboard and pad input into moves, menu choices and hints. Update and OnGUI share the
 * pointer position, the open menu or box and the busy flag. While busy is set, a Turn or
 * HintFlicker coroutine is running, and most input is ignored so that a second move cannot start.
 * ReversiEngine owns the real board, and the shown array is a copy that the flicker animation
 * steps through. With a command-line flag the game instead takes a screenshot, or drives itself
 * through a scripted self-test and writes a JSON report, and then quits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Reversi 3000: draws the board, the menu bar, the message strip and the
/// dialogs with IMGUI, and drives the game in ReversiEngine from the mouse, the
/// keyboard and the game pad (through Pad).  With --screenshot or --self-test
/// it runs unattended and quits.
/// </summary>
public class ReversiGame : MonoBehaviour
{
    /// <summary>
    /// Reads the flags, sizes the window and builds textures, menus, skill and the first board
    /// before any frame is drawn, so OnGUI and Update never see empty state.
    /// </summary>
    void Awake()
    {
        // Unattended runs keep working while the window is not focused.
        Application.runInBackground = true;
        Application.targetFrameRate = 60;
        // The loop stops one short of the end so that args[i + 1] always exists. A flag given as
        // the last argument, with no path after it, is ignored.
        var args = Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "--screenshot") screenshotPath = args[i + 1];
            if (args[i] == "--self-test") selfTestPath = args[i + 1];
        }
        // On a 1920x1080 screen this opens a 960x864 window, half the width and four fifths of the
        // height.
        Resolution res = Screen.currentResolution;
        if (res.width > 0 && res.height > 0)
            Screen.SetResolution(res.width / 2, res.height * 4 / 5, FullScreenMode.Windowed);
        // The textures and menus must exist before the first OnGUI, and SetSkill must set the
        // engine depth before NewGame.
        MakeTextures();
        BuildMenus();
        SetSkill(0);
        NewGame();
    }

    /// <summary>
    /// Runs after Awake. The window title and the unattended coroutines start here, once the object
    /// is fully set up.
    /// </summary>
    void Start()
    {
        // For screenshot or self-test runs, the window is sent behind other windows.
        if (screenshotPath != null || selfTestPath != null) WinWindow.SendBehind();
        UpdateTitle();
        if (screenshotPath != null) StartCoroutine(TakeScreenshot());
        if (selfTestPath != null) StartCoroutine(SelfTest());
    }

    /// <summary>
    /// Copies the engine board into the drawn board for all 100 cells that ReversiEngine.Cell
    /// indexes.
    /// </summary>
    void CopyShown()
    {
        for (int s = 0; s < 100; s++) shown[s] = ReversiEngine.Cell(s);
    }

    /// <summary>
    /// Ignored during a turn or a hint flicker, because resetting the board under a running
    /// coroutine would mix two games.
    /// </summary>
    public void NewGame()
    {
        // Practice mode, which Hint turns on, lasts until the next new game.
        if (busy) return;
        practice = false;
        UpdateTitle();
        noMovesYet = true;
        ClearMessage();
        // With humanLegal at PASS, Pass is allowed, so on the first move you may pass and let the
        // computer open. AfterComputer sets it from the scan after each turn.
        humanLegal = ReversiEngine.PASS;
        // The engine boards are reset first, and then CopyShown makes the drawn board match them.
        ReversiEngine.InitBoards();
        CopyShown();
    }

    /// <summary>
    /// A null message hides the strip in OnGUI.
    /// </summary>
    void ClearMessage() { message = null; }

    /// <summary>
    /// Called for a click, Enter, Space or pad A. Nothing happens while a turn runs or a box is
    /// open.
    /// </summary>
    public void PlaySquare(int sq)
    {
        if (busy || dialogText != null || boxKind != null) return;
        // An illegal square opens a box explaining the cross pointer instead of starting a turn.
        if (!ReversiEngine.IsLegal(sq, ReversiEngine.HUMAN))
        {
            dialogText = "You may only move to a space where the cursor is a cross.";
            return;
        }
        // The turn runs as a coroutine, so the flicker can span several frames.
        StartCoroutine(Turn(sq));
    }

    /// <summary>
    /// Pass is accepted only when the last scan left humanLegal at PASS, which is also the case
    /// before the first move.
    /// </summary>
    public void Pass()
    {
        if (busy || dialogText != null || boxKind != null) return;
        if (humanLegal != ReversiEngine.PASS)
        {
            dialogText = "You may not pass.  Move where the cursor is a cross.";
            return;
        }
        StartCoroutine(Turn(ReversiEngine.PASS));
    }

    /// One turn: your move and the computer's reply, each shown as it is made.
    IEnumerator Turn(int sq)
    {
        // busy blocks new moves, hints, tab jumps and pointer keys until the whole animation is
        // over.
        busy = true;
        ClearMessage();
        noMovesYet = false;
        // shown still holds the position from before this turn, and the human flicker starts from
        // it.
        int[] before = (int[])shown.Clone();
        // The engine is read right after this call and again after Apply below, so afterHuman
        // holds the position before the computer's piece is placed.
        int reply = ReversiEngine.HumanTurnThenComputer(sq);
        int[] afterHuman = new int[100];
        for (int s = 0; s < 100; s++) afterHuman[s] = ReversiEngine.Cell(s);
        // A pass places no piece, so there is nothing to flicker.
        if (sq != ReversiEngine.PASS) yield return ShowMove(sq, ReversiEngine.HUMAN, before, afterHuman);
        // The computer's reply is applied here, after afterHuman was captured. A PASS reply is
        // still passed to Apply.
        ReversiEngine.Apply(ReversiEngine.B0, reply, ReversiEngine.COMP);
        if (reply != ReversiEngine.PASS)
        {
            int[] afterComp = new int[100];
            for (int s = 0; s < 100; s++) afterComp[s] = ReversiEngine.Cell(s);
            yield return ShowMove(reply, ReversiEngine.COMP, afterHuman, afterComp);
        }
        // This syncs the drawn board with the engine, even when neither side placed a piece.
        CopyShown();
        // The end-of-turn messages and the next humanLegal come from a fresh scan of the board.
        AfterComputer(reply);
        busy = false;
    }

    /// The flicker: the square just played blinks four times before the new
    /// position is shown.
    IEnumerator ShowMove(int sq, int side, int[] from, int[] to)
    {
        // The mover's square flickers over the position from before the move. Only after the
        // fourth step does the target position, with its flips, appear.
        System.Array.Copy(from, shown, 100);
        // col starts on the mover's opposite code, because each step flips it before drawing. For
        // HUMAN the steps go COMP, HUMAN, COMP, HUMAN.
        int col = side == ReversiEngine.COMP ? 1 : 2;
        // Four steps alternate the two colours and end on the mover's. For COMP they go HUMAN,
        // COMP, HUMAN, COMP, so the square shows blue for the last 0.06 s of the 0.24 s.
        for (int i = 0; i < 4; i++)
        {
            col = col == 1 ? 2 : 1;
            flickSq = sq;
            flickColor = col == 1 ? ReversiEngine.COMP : ReversiEngine.HUMAN;
            yield return new WaitForSecondsRealtime(FlickerStep);
        }
        // -1 means no square is flickering, so DrawBoard uses shown for every cell.
        flickSq = -1;
        System.Array.Copy(to, shown, 100);
    }

    /// <summary>
    /// Decides which message the strip shows after the computer's reply, based on what each side
    /// can still play.
    /// </summary>
    void AfterComputer(int compMove)
    {
        // humanLegal is kept for Pass, Hint and TabJump. The computer's result is only needed
        // here.
        ReversiEngine.ScanAfterComputer(out humanLegal, out int compLegal);
        if (humanLegal == ReversiEngine.PASS)
        {
            // The game ends when you have no move and the computer either passed this turn or has
            // no move either. The larger piece count wins.
            if (compMove == ReversiEngine.PASS || compLegal == ReversiEngine.PASS)
            {
                int red = ReversiEngine.Count(ReversiEngine.HUMAN), blue = ReversiEngine.Count(ReversiEngine.COMP);
                if (red > blue) ShowMessage("You Won by ", red - blue);
                else if (red < blue) ShowMessage("You Lost by ", blue - red);
                else ShowMessage("Tie Game", 0);
            }
            else ShowMessage("You must Pass", 0);
        }
        else if (compMove == ReversiEngine.PASS)
            ShowMessage("Pass", 0);
    }

    /// <summary>
    /// Builds the strip text and restarts the flash timer. A non-zero n is written as at most two
    /// digits: 7 gives "7", 12 gives '1' then '2', and 0 adds nothing, as for "Tie Game".
    /// </summary>
    void ShowMessage(string text, int n)
    {
        StringBuilder b = new StringBuilder(text);
        if (n != 0)
        {
            // A tens digit is written only when n is 10 or more.
            if (n / 10 != 0) b.Append((char)('0' + n / 10));
            b.Append((char)('0' + n % 10));
        }
        message = b.ToString();
        // unscaledTime keeps the flash going at the same pace whatever Time.timeScale is.
        messageStart = Time.unscaledTime;
    }

    /// <summary>
    /// Moves the pointer to the suggested square and flickers it. Any use of a hint marks the game
    /// as practice.
    /// </summary>
    public void Hint()
    {
        if (busy || dialogText != null || boxKind != null) return;
        // nothing to hint when you must pass; before the first move it points
        // at an opening square
        if (humanLegal == ReversiEngine.PASS && !noMovesYet) return;
        // The title changes only the first time a hint is used in a game.
        if (!practice)
        {
            practice = true;
            UpdateTitle();
        }
        // Before the first move the hint is a fixed opening square, column 5 row 3, which the
        // self-test also plays. After that the engine chooses.
        int sq = noMovesYet ? ReversiEngine.Square(4, 2) : ReversiEngine.Hint();
        if (sq == ReversiEngine.PASS) return;
        // Screen coordinates are read back from the engine square, so keyboard moves then start
        // from the hinted square.
        px = ReversiEngine.ScreenX(sq);
        py = ReversiEngine.ScreenY(sq);
        pointerMode = true;
        StartCoroutine(HintFlicker(sq));
    }

    /// <summary>
    /// Holds busy for the whole blink, so a move cannot start mid-flicker.
    /// </summary>
    IEnumerator HintFlicker(int sq)
    {
        busy = true;
        // Any start value other than 1 makes the first step 1, which is blue.
        int col = 3;
        // Three steps give blue, red, blue (0.18 s). Then flickColor EMPTY draws the square as bare
        // board for one frame before it clears.
        for (int i = 0; i < 3; i++)
        {
            col = col == 1 ? 2 : 1;
            flickSq = sq;
            flickColor = col == 1 ? ReversiEngine.COMP : ReversiEngine.HUMAN;
            yield return new WaitForSecondsRealtime(FlickerStep);
        }
        // The last step shows bare board on the square for one frame, then the flicker clears.
        flickSq = sq;
        flickColor = ReversiEngine.EMPTY;
        yield return null;
        flickSq = -1;
        busy = false;
    }

    /// <summary>
    /// Out-of-range values from the trigger buttons are clamped to 0..3. For example, RT at Master
    /// stays at 3, and the search depth follows from SkillDepth.
    /// </summary>
    public void SetSkill(int s)
    {
        skill = Mathf.Clamp(s, 0, 3);
        ReversiEngine.Depth = ReversiEngine.SkillDepth[skill];
    }

    /// <summary>
    /// The title text depends only on practice mode.
    /// </summary>
    void UpdateTitle()
    {
        WinWindow.SetTitle(practice ? "Reversi 3000 Practice Game" : "Reversi 3000");
    }

    /// Tab / Shift+Tab - the pointer along the rows to the next or previous
    /// empty square you can play, wrapping round the board
    public void TabJump(bool forward)
    {
        if (busy) return;
        if (humanLegal == ReversiEngine.PASS && !noMovesYet) return;
        // The search starts from the pointer and moves along rows, wrapping from the last column
        // to the next row and from the bottom row to the top. After 64 steps it is back at the
        // start, so 65 steps cover every square, ending one past the start. If no square
        // qualifies, the pointer stays put.
        int x = px, y = py;
        for (int step = 0; step < 65; step++)
        {
            if (forward)
            {
                x++; if (x > 7) { x = 0; y++; if (y > 7) y = 0; }
            }
            else
            {
                x--; if (x < 0) { x = 7; y--; if (y < 0) y = 7; }
            }
            int dest = ReversiEngine.Square(x, y);
            if (ReversiEngine.Cell(dest) == ReversiEngine.EMPTY
                && ReversiEngine.IsLegal(dest, ReversiEngine.HUMAN))
            {
                px = x; py = y;
                pointerMode = true;
                return;
            }
        }
    }

    /// <summary>
    /// Moves the pointer by one square. Each axis wraps on its own, so from column 7 a step right
    /// goes to column 0 on the same row, and the diagonal keys combine both wraps.
    /// </summary>
    void MovePointer(int dx, int dy)
    {
        pointerMode = true;
        px += dx;
        py += dy;
        if (px > 7) px = 0;
        if (px < 0) px = 7;
        if (py > 7) py = 0;
        if (py < 0) py = 7;
    }

    /// <summary>
    /// Keyboard and pad input, checked in order of priority: an open box, then the menus, then the
    /// board. Each earlier stage returns so that one key press is not handled twice.
    /// </summary>
    void Update()
    {
        // The pad state is refreshed before any Pad.Down or Pad.Repeat call in this frame.
        Pad.Update();
        if (Pad.AnyActivity()) pointerMode = true;
        // While a box is open, only the close keys work. Returning here stops the same Enter or A
        // from also playing a move.
        if (dialogText != null || boxKind != null)
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)
                || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space)
                || Pad.Down(PadButton.A) || Pad.Down(PadButton.B) || Pad.Down(PadButton.Start))
            {
                dialogText = null;
                boxKind = null;
                helpTopic = null;
            }
            return;
        }
        // The Alt shortcuts work even while a menu is open, where they switch to another menu.
        bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        if (alt && Input.GetKeyDown(KeyCode.G)) OpenMenu(0);
        if (alt && Input.GetKeyDown(KeyCode.S)) OpenMenu(1);
        if (alt && Input.GetKeyDown(KeyCode.H)) OpenMenu(2);
        // F10 or Select opens the Game menu when none is open, and closes any open menu otherwise.
        if (Pad.Down(PadButton.Select) || Input.GetKeyDown(KeyCode.F10))
        {
            if (openMenu < 0) OpenMenu(0);
            else openMenu = -1;
        }
        // With a menu open, the arrow and confirm keys drive the menu and not the board.
        if (openMenu >= 0)
        {
            MenuKeys();
            return;
        }
        // Hint and help are handled before the busy check. Hint checks busy itself, and help can
        // open during an animation.
        if (Input.GetKeyDown(KeyCode.Backspace) || Pad.Down(PadButton.X)) Hint();
        if (Input.GetKeyDown(KeyCode.F1)) ShowHelp("Index");
        // Pointer movement, tab jumps, moves, passes, new games and skill changes all wait until
        // any turn or flicker ends.
        if (busy) return;
        if (Input.GetKeyDown(KeyCode.LeftArrow) || Pad.Repeat(PadButton.Left)) MovePointer(-1, 0);
        if (Input.GetKeyDown(KeyCode.RightArrow) || Pad.Repeat(PadButton.Right)) MovePointer(1, 0);
        if (Input.GetKeyDown(KeyCode.UpArrow) || Pad.Repeat(PadButton.Up)) MovePointer(0, -1);
        if (Input.GetKeyDown(KeyCode.DownArrow) || Pad.Repeat(PadButton.Down)) MovePointer(0, 1);
        if (Input.GetKeyDown(KeyCode.Home)) MovePointer(-1, -1);
        if (Input.GetKeyDown(KeyCode.PageUp)) MovePointer(1, -1);
        if (Input.GetKeyDown(KeyCode.End)) MovePointer(-1, 1);
        if (Input.GetKeyDown(KeyCode.PageDown)) MovePointer(1, 1);
        // Holding LB, or Shift, reverses the jump. LB's own press is also what triggers the jump.
        if (Input.GetKeyDown(KeyCode.Tab) || Pad.Down(PadButton.R) || Pad.Down(PadButton.L))
        {
            bool back = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)
                || Pad.Held(PadButton.L);
            TabJump(!back);
        }
        // Keyboard or pad play switches to the drawn pointer, so the cross appears where the move
        // was made.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)
            || Input.GetKeyDown(KeyCode.Space) || Pad.Down(PadButton.A))
        {
            pointerMode = true;
            PlaySquare(ReversiEngine.Square(px, py));
        }
        if (Pad.Down(PadButton.Y)) Pass();
        if (Pad.Down(PadButton.Start)) NewGame();
        if (Pad.Down(PadButton.LTrigger)) SetSkill(skill - 1);
        if (Pad.Down(PadButton.RTrigger)) SetSkill(skill + 1);
    }

    /// <summary>
    /// The selection goes to the menu's first item that is not a separator, since NextItem steps
    /// from -1 to 0 first.
    /// </summary>
    void OpenMenu(int m)
    {
        openMenu = m;
        menuSel = NextItem(m, -1, 1);
    }

    /// <summary>
    /// Steps through the items with wraparound and skips separators. Both modulos keep negative
    /// indices in range: with 5 items, stepping -1 from 0 gives ((-1 % 5) + 5) % 5 = 4.
    /// </summary>
    int NextItem(int m, int from, int step)
    {
        var items = menus[m];
        int i = from;
        for (int tries = 0; tries < items.Count; tries++)
        {
            // At most Count tries are made, so a list made only of separators cannot loop forever.
            i = ((i + step) % items.Count + items.Count) % items.Count;
            if (!items[i].sep) return i;
        }
        // An all-separator or empty list falls back to item 0.
        return 0;
    }

    /// <summary>
    /// Each branch returns, so one frame handles at most one menu key.
    /// </summary>
    void MenuKeys()
    {
        if (Input.GetKeyDown(KeyCode.Escape) || Pad.Down(PadButton.B))
        {
            openMenu = -1;
            return;
        }
        if (Input.GetKeyDown(KeyCode.LeftArrow) || Pad.Repeat(PadButton.Left))
        {
            // Adding 2 modulo 3 steps left with wraparound: Game goes to Help, and Skill goes to
            // Game.
            OpenMenu((openMenu + 2) % 3);
            return;
        }
        if (Input.GetKeyDown(KeyCode.RightArrow) || Pad.Repeat(PadButton.Right))
        {
            OpenMenu((openMenu + 1) % 3);
            return;
        }
        if (Input.GetKeyDown(KeyCode.UpArrow) || Pad.Repeat(PadButton.Up))
        {
            menuSel = NextItem(openMenu, menuSel, -1);
            return;
        }
        if (Input.GetKeyDown(KeyCode.DownArrow) || Pad.Repeat(PadButton.Down))
        {
            menuSel = NextItem(openMenu, menuSel, 1);
            return;
        }
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)
            || Input.GetKeyDown(KeyCode.Space) || Pad.Down(PadButton.A))
        {
            MenuItem item = menus[openMenu][menuSel];
            // The menu closes before the action runs, so an action that opens a box or a new menu
            // is not undone afterwards.
            openMenu = -1;
            if (!item.sep && item.act != null) item.act();
        }
    }

    // --- menus -------------------------------------------------------------------

    void BuildMenus()
    {
        // Builds three menus indexed 0 Game, 1 Skill, 2 Help. Those indices match menuNames, the
        // Alt shortcuts and the modulo-3 arithmetic in MenuKeys.
        menus = new List<MenuItem>[3];
        menus[0] = new List<MenuItem> {
            new MenuItem { label = "Hint", act = Hint },
            new MenuItem { label = "Pass", act = Pass },
            new MenuItem { label = "New", act = NewGame },
            new MenuItem { sep = true },
            new MenuItem { label = "Exit", act = Application.Quit },
        };
        menus[1] = new List<MenuItem>();
        for (int i = 0; i < 4; i++)
        {
            // Each lambda captures its own copy of the loop index. Capturing i directly would give
            // every item the final value 4, which SetSkill would clamp to Master, and no check
            // mark would ever show.
            int s = i;
            menus[1].Add(new MenuItem { label = ReversiEngine.SkillNames[i], act = () => SetSkill(s),
                                        check = () => skill == s });
        }
        menus[2] = new List<MenuItem> {
            new MenuItem { label = "Index", act = () => ShowHelp("Index") },
            new MenuItem { label = "Keyboard", act = () => ShowHelp("Keyboard") },
            new MenuItem { label = "Commands", act = () => ShowHelp("Commands") },
            new MenuItem { label = "Playing the Game", act = () => ShowHelp("Playing the Game") },
            new MenuItem { label = "Rules", act = () => ShowHelp("Rules") },
            new MenuItem { label = "Using Help", act = () => ShowHelp("Using Help") },
            new MenuItem { label = "Controller", act = () => ShowHelp("Controller") },
            new MenuItem { sep = true },
            new MenuItem { label = "About Reversi 3000...", act = () => boxKind = "about" },
        };
    }

    /// <summary>
    /// Opening help also closes any open menu, since F1 can be pressed while one is open.
    /// </summary>
    void ShowHelp(string topic)
    {
        boxKind = "help";
        helpTopic = topic;
        openMenu = -1;
    }

    // --- drawing -----------------------------------------------------------------

    void MakeTextures()
    {
        // A 1x1 white texture that Fill tints through GUI.color to paint solid rectangles of any
        // colour.
        white = new Texture2D(1, 1);
        white.SetPixel(0, 0, Color.white);
        white.Apply();

        // a 2x2 checker for dithered grey fills
        halftone = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        halftone.SetPixel(0, 0, Color.black);
        halftone.SetPixel(1, 1, Color.black);
        halftone.SetPixel(1, 0, Color.white);
        halftone.SetPixel(0, 1, Color.white);
        halftone.filterMode = FilterMode.Point;
        halftone.wrapMode = TextureWrapMode.Repeat;
        halftone.Apply();

        // The disc and ring are drawn once at 128x128 and scaled into every square. c = 63 is the
        // radius in pixels.
        int r = 128;
        disc = new Texture2D(r, r, TextureFormat.RGBA32, false);
        ring = new Texture2D(r, r, TextureFormat.RGBA32, false);
        float c = r / 2f - 1f;
        for (int y = 0; y < r; y++)
        {
            for (int x = 0; x < r; x++)
            {
                float dx = x + 0.5f - r / 2f, dy = y + 0.5f - r / 2f;
                float d = Mathf.Sqrt(dx * dx + dy * dy);
                // Alpha falls from 1 to 0 across one pixel at radius 63, which gives the disc a
                // smooth edge.
                disc.SetPixel(x, y, new Color(1, 1, 1, Mathf.Clamp01(c - d + 0.5f)));
                // The second factor is 0 inside radius 60, so only a band about 3 pixels wide near
                // the edge stays opaque. For example, d = 50 gives 0 and d = 61 gives 1.
                ring.SetPixel(x, y, new Color(1, 1, 1, Mathf.Clamp01(c - d + 0.5f)
                                                      * Mathf.Clamp01(d - (c - 3f) + 0.5f)));
            }
        }
        disc.Apply();
        ring.Apply();

        // the crosshair mouse pointer, hotspot mid-plus
        crossTex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
        // The plus is three pixels thick, with columns 30..32 and rows 31..33. It is fully opaque
        // or fully clear, and the hotspot at (31, 32) sits on its centre.
        for (int y = 0; y < 64; y++)
            for (int x = 0; x < 64; x++)
                crossTex.SetPixel(x, y, (Mathf.Abs(x - 31) <= 1 && y >= 8 && y <= 55)
                                     || (Mathf.Abs(y - 32) <= 1 && x >= 7 && x <= 54)
                                       ? Color.black : new Color(0, 0, 0, 0));
        crossTex.filterMode = FilterMode.Point;
        crossTex.Apply();

        // the arrow pointer, drawn with its tip at the pointer's square centre
        string[] ar = {
            "X...........", "XX..........", "XWX.........", "XWWX........", "XWWWX.......",
            "XWWWWX......", "XWWWWWX.....", "XWWWWWWX....", "XWWWWWWWX...", "XWWWWWWWWX..",
            "XWWWWWXXXXX.", "XWWXWWX.....", "XWX.XWWX....", "XX..XWWX....", "X....XWWX...",
            ".....XWWX...", "......XWWX..", "......XWWX..", ".......XX...",
        };
        // The pattern has 19 rows of 12 characters. X is black, W is white, and any other
        // character is transparent.
        arrowTex = new Texture2D(12, 19, TextureFormat.RGBA32, false);
        for (int y = 0; y < 19; y++)
            for (int x = 0; x < 12; x++)
            {
                // Texture rows count up from the bottom, so the first string, the arrow's tip,
                // becomes the top row.
                char ch = ar[18 - y][x];
                arrowTex.SetPixel(x, y, ch == 'X' ? Color.black
                                      : ch == 'W' ? Color.white : new Color(0, 0, 0, 0));
            }
        arrowTex.filterMode = FilterMode.Point;
        arrowTex.Apply();
    }

    /// <summary>
    /// Remembers the cursor last set, so SetPointer calls Cursor.SetCursor only when the choice
    /// changes and not on every repaint.
    /// </summary>
    bool cursorIsCross;

    /// <summary>
    /// Switches between the software cross cursor and the system default.
    /// </summary>
    void SetPointer(bool cross)
    {
        if (cross == cursorIsCross) return;
        cursorIsCross = cross;
        if (cross) Cursor.SetCursor(crossTex, new Vector2(31, 32), CursorMode.ForceSoftware);
        else Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    /// <summary>
    /// GUI.skin can only be read inside OnGUI, so the styles are built on the first OnGUI and
    /// reused after that.
    /// </summary>
    void Styles()
    {
        if (textStyle != null) return;
        textStyle = new GUIStyle(GUI.skin.label)
        { fontSize = 13, alignment = TextAnchor.MiddleCenter, wordWrap = true, padding = new RectOffset(0, 0, 0, 0) };
        textStyle.normal.textColor = Color.black;
        menuStyle = new GUIStyle(textStyle) { alignment = TextAnchor.MiddleLeft, wordWrap = false };
        smallStyle = new GUIStyle(textStyle) { fontSize = 12, alignment = TextAnchor.UpperLeft, wordWrap = true };
    }

    /// <summary>
    /// GUI.color is restored so that later draws keep their own tint.
    /// </summary>
    void Fill(Rect r, Color c)
    {
        Color was = GUI.color;
        GUI.color = c;
        GUI.DrawTexture(r, white);
        GUI.color = was;
    }

    /// A dithered grey fill
    void Halftone(Rect r)
    {
        // Corners are converted to whole screen pixels. A span that rounds to zero width or height
        // is widened to one pixel.
        float x = Mathf.Round(r.x * uiScale), y = Mathf.Round(r.y * uiScale);
        float xm = Mathf.Round(r.xMax * uiScale), ym = Mathf.Round(r.yMax * uiScale);
        if (xm <= x) xm = x + 1;
        if (ym <= y) ym = y + 1;
        // keep the dither grid on screen pixels inside the scaled GUI, or it
        // is interpolated into a uniform grey
        Matrix4x4 was = GUI.matrix;
        GUI.matrix = Matrix4x4.identity;
        // The texture coordinates are in units of the 2-pixel checker, so each screen pixel maps
        // to exactly one texel and the tiling repeats every two pixels.
        Rect uv = new Rect(x / 2f, -ym / 2f, (xm - x) / 2f, (ym - y) / 2f);
        GUI.DrawTextureWithTexCoords(new Rect(x, y, xm - x, ym - y), halftone, uv);
        GUI.matrix = was;
    }

    /// A line of one-pixel dots, steps + 1 of them, dx and dy apart
    void Diagonal(float x, float y, int steps, int dx, int dy, Color c)
    {
        // A line of 1x1 dots, one per step from x, y. DrawBoard uses it for the slanted edges of
        // the board.
        for (int i = 0; i <= steps; i++)
            Fill(new Rect(x + i * dx, y + i * dy, 1, 1), c);
    }

    /// <summary>
    /// The four edges are each t thick and lie inside r, so the framed area keeps the size of r.
    /// </summary>
    void Frame(Rect r, Color c, float t = 1)
    {
        Fill(new Rect(r.x, r.y, r.width, t), c);
        Fill(new Rect(r.x, r.yMax - t, r.width, t), c);
        Fill(new Rect(r.x, r.y, t, r.height), c);
        Fill(new Rect(r.xMax - t, r.y, t, r.height), c);
    }

    /// <summary>
    /// Styles are shared, so the colour is set just for this label and put back afterwards.
    /// </summary>
    void Text(Rect r, string s, GUIStyle st, Color c)
    {
        Color was = st.normal.textColor;
        st.normal.textColor = c;
        GUI.Label(r, s, st);
        st.normal.textColor = was;
    }

    // The square board takes eight tenths of the lesser of width and height
    // and is centred in the client area; the 3D edge is a thirtieth of it.
    void Layout(float W, float H)
    {
        // The cell is a tenth of the smaller side, with that side held to at least 45, so a cell
        // is at least 4. For W = 640 and H = 460: cell = 46, the board is 368, left = 136, top =
        // 46 and depth3d = 12.
        int w = (int)W, h = (int)H;
        if (h <= w) { if (h < 8 * 45 / 8) h = 8 * 45 / 8; cell = h / 10; }
        else        { if (w < 8 * 45 / 8) w = 8 * 45 / 8; cell = w / 10; }
        // When the window is smaller than the board in one direction, that offset is 0 and the
        // board is pinned to the edge.
        int side = cell * 8;
        left = side < (int)W ? ((int)W - side) / 2 : 0;
        top = side < (int)H ? ((int)H - side) / 2 : 0;
        depth3d = side / 30;
    }

    /// <summary>
    /// The piece area keeps a 2-unit margin inside each cell, so pieces do not cover the grid
    /// lines.
    /// </summary>
    Rect PieceRect(int x, int y)
    {
        return new Rect(left + x * cell + 2, clientY + top + y * cell + 2, cell - 4, cell - 4);
    }

    /// <summary>
    /// Maps a GUI point to an engine square, or returns -1 when the point is off the board.
    /// </summary>
    int SquareAt(Vector2 p)
    {
        float xx = p.x - left, yy = p.y - clientY - top;
        // A point exactly on the left or top border line counts as outside.
        if (xx <= 0 || yy <= 0 || xx >= cell * 8 || yy >= cell * 8) return -1;
        return ReversiEngine.Square((int)(xx / cell), (int)(yy / cell));
    }

    /// <summary>
    /// Draws the client area and then the overlays from back to front, and after that handles
    /// clicks. Board clicks are handled only after the menu bar and boxes have had a chance to use
    /// the event.
    /// </summary>
    void OnGUI()
    {
        Styles();
        // scale the GUI so that a 480 pixel high window is the base size
        uiScale = Mathf.Max(0.5f, Screen.height / 480f);
        // On a 960-pixel-high screen uiScale is 2, so every rectangle below is given in units of a
        // 480-high window. The scale never goes below 0.5.
        GUI.matrix = Matrix4x4.Scale(new Vector3(uiScale, uiScale, 1f));
        // W and H are the window size in GUI units after scaling.
        float W = Screen.width / uiScale, H = Screen.height / uiScale;
        Event e = Event.current;
        // The client area starts below the menu bar. Layout gets only the height under the bar.
        clientY = MenuH;
        float areaH = H - MenuH;
        Layout(W, areaH);

        Fill(new Rect(0, clientY, W, areaH), DarkBlue);
        DrawBoard();

        if (message != null)
        {
            // The flash index counts 0.2-second periods and stops at 5. An odd index draws black
            // with white text, so the strip flashes until one second has passed and then stays
            // black.
            bool lit = Mathf.Min((int)((Time.unscaledTime - messageStart) / FlashTimer),
                                 FlashLimit + 1) % 2 == 1;
            Rect r = new Rect(0, clientY, W, StripH);
            Fill(r, lit ? Color.black : Color.white);
            Text(r, message, textStyle, lit ? Color.white : Color.black);
            if (e.type == EventType.Repaint) StripDrawn = true;
        }

        // The cross can show only when nothing else has the input: no turn running, no menu and no
        // box.
        bool pointing = !busy && openMenu < 0 && dialogText == null && boxKind == null;
        int hover = SquareAt(e.mousePosition);
        // A built player sends MouseMove only to editor windows, so a repaint that finds the mouse
        // somewhere new counts as a move too.
        mouseMoved = e.type == EventType.MouseMove || e.type == EventType.MouseDrag
                     || (e.type == EventType.Repaint && mouseSeen != null && !mouseSeen.Equals(e.mousePosition));
        if (e.type == EventType.Repaint) mouseSeen = e.mousePosition;
        // Moving the mouse hands the pointer back to the mouse and moves the keyboard pointer to
        // the hovered square.
        if (mouseMoved)
        {
            pointerMode = false;
            if (hover > 0) { px = ReversiEngine.ScreenX(hover); py = ReversiEngine.ScreenY(hover); }
        }
        // the cross mouse pointer over a legal square; the drawn pointer shows
        // when it is moved with the keys or the pad
        if (e.type == EventType.Repaint)
            SetPointer(!pointerMode && pointing && hover > 0 && ReversiEngine.IsLegal(hover, ReversiEngine.HUMAN));
        // The drawn pointer replaces the mouse cursor while the last input came from keys or the
        // pad.
        if (pointerMode && openMenu < 0)
        {
            int sq = ReversiEngine.Square(px, py);
            Vector2 c = new Vector2(left + px * cell + cell / 2f, clientY + top + py * cell + cell / 2f);
            if (pointing && ReversiEngine.IsLegal(sq, ReversiEngine.HUMAN))
            {
                // Dividing by uiScale keeps the cross 48 by 3 screen pixels at any window size.
                float len = 24 / uiScale, wide = 3 / uiScale;           // a cross of fixed screen size
                Fill(new Rect(c.x - len, c.y - wide / 2, 2 * len, wide), Color.black);
                Fill(new Rect(c.x - wide / 2, c.y - len, wide, 2 * len), Color.black);
            }
            else GUI.DrawTexture(new Rect(c.x, c.y, 12, 19), arrowTex);
        }

        DrawMenuBar(W);

        // Only one box is drawn. A message box from dialogText takes priority over about and help.
        if (dialogText != null)
            DrawBox(W, H, "Reversi 3000", dialogText, 360, 130, false);
        else if (boxKind == "about")
            DrawBox(W, H, "About Reversi 3000", "Reversi 3000\nVersion " + Application.version +
                    "\n\nRed against blue, you against the computer.\nNow with game controller support.",
                    340, 170, false);
        else if (boxKind == "help")
            DrawBox(W, H, "Reversi 3000 Help - " + helpTopic, HelpText[helpTopic],
                    Mathf.Min(520, W - MenuH), 230, true);

        // the client area: click to move
        if (openMenu < 0 && dialogText == null && boxKind == null)
        {
            // A move needs the button to go down on the board and come up on a square. The square
            // under the release is the one played.
            if (e.type == EventType.MouseDown && e.button == 0 && hover > 0)
            {
                mouseDownInside = true;
                e.Use();
            }
            else if (e.type == EventType.MouseUp && e.button == 0 && mouseDownInside)
            {
                mouseDownInside = false;
                if (hover > 0)
                {
                    pointerMode = false;
                    px = ReversiEngine.ScreenX(hover); py = ReversiEngine.ScreenY(hover);
                    PlaySquare(hover);
                }
                e.Use();
            }
        }
        // A click anywhere while a menu is still open closes it. Clicks on titles and items were
        // already used by DrawMenuBar.
        if (e.type == EventType.MouseDown && openMenu >= 0)
        {
            openMenu = -1;
            e.Use();
        }
        // The Drawn flags are set only on repaint events and are read by the self-test's hud step.
        if (e.type == EventType.Repaint) BoardDrawn = true;
    }

    /// <summary>
    /// The board is drawn back to front: the shadow, the side faces, the top, the grid, the edge
    /// lines, and then the pieces.
    /// </summary>
    void DrawBoard()
    {
        // D is the board size, which is eight cells, and d is the 3D depth from Layout.
        float x0 = left, y0 = clientY + top, D = cell * 8; int d = depth3d;
        // the shadow, the two side faces, then the top of the board
        Fill(new Rect(x0 + 2 * d, y0 + 2 * d, D, D), Color.black);
        // Each strip is shifted one unit along and down, so the stack forms slanted faces on the
        // right and bottom sides.
        for (int i = 1; i < d; i++)
        {
            Fill(new Rect(x0 + D + i - 1, y0 + i, 1.6f, D), SideGrey);         // face to R
            Fill(new Rect(x0 + i, y0 + D + i - 1, D, 1.6f), SideGrey);         // face to B
        }
        Fill(new Rect(x0, y0, D, D), BoardGrey);
        // Nine lines each way frame the 8x8 grid, including the outer border.
        for (int i = 0; i <= 8; i++)
        {
            Fill(new Rect(x0 + i * cell, y0, 1, D), Color.black);
            Fill(new Rect(x0, y0 + i * cell, D, 1), Color.black);
        }
        // With depth 0, which happens only on very small boards, the edge lines are skipped.
        if (d > 0)
        {
            // the outer edges of the side faces and the seams between them
            Diagonal(x0 + D, y0, d, 1, 1, Color.black);                        // T R
            Fill(new Rect(x0 + D + d, y0 + d, 1, D), Color.black);             // the line to R
            Fill(new Rect(x0 + d, y0 + D + d, D + 1, 1), Color.black);         // the line to B
            Diagonal(x0, y0 + D, d, 1, 1, Color.black);                        // B L
            Diagonal(x0 + D, y0 + D, d, 1, 1, Color.black);                    // B R
        }
        for (int y = 0; y < 8; y++)
            for (int x = 0; x < 8; x++)
            {
                int sq = ReversiEngine.Square(x, y);
                // The flickering square takes its colour from flickColor, and every other square
                // from shown.
                int col = sq == flickSq ? flickColor : shown[sq];
                Rect r = PieceRect(x, y);
                // flickColor EMPTY draws the square as bare board, hiding any piece shown on it.
                if (sq == flickSq && col == ReversiEngine.EMPTY) { Fill(r, BoardGrey); continue; }
                if (col == ReversiEngine.HUMAN || col == ReversiEngine.COMP)
                {
                    Color was = GUI.color;
                    GUI.color = col == ReversiEngine.HUMAN ? Red : Blue;
                    GUI.DrawTexture(r, disc);
                    GUI.color = Color.black;
                    GUI.DrawTexture(r, ring);
                    GUI.color = was;
                }
            }
    }

    /// <summary>
    /// Draws the three menu titles and any open dropdown, and handles clicks on both. Title
    /// rectangles are stored so the dropdown can sit under its title.
    /// </summary>
    void DrawMenuBar(float W)
    {
        Fill(new Rect(0, 0, W, MenuH), Color.white);
        Fill(new Rect(0, MenuH - 1, W, 1), Color.black);
        Event e = Event.current;
        float x = 4;
        for (int i = 0; i < 3; i++)
        {
            // Each title's width comes from its measured text plus 14 units of padding.
            float w = menuStyle.CalcSize(new GUIContent(menuNames[i])).x + 14;
            Rect r = new Rect(x, 0, w, MenuH - 1);
            menuTitleRects[i] = r;
            bool open = openMenu == i;
            if (open) Fill(r, MenuHi);
            Text(new Rect(r.x + 7, r.y, r.width, r.height), menuNames[i], menuStyle,
                 open ? Color.white : Color.black);
            // Clicking a title toggles its menu. The event is used, so OnGUI's board and
            // close-menu code ignore it.
            if (e.type == EventType.MouseDown && r.Contains(e.mousePosition)
                && dialogText == null && boxKind == null)
            {
                if (open) openMenu = -1;
                else OpenMenu(i);
                e.Use();
            }
            x += w;
        }
        // The dropdown height is 4 plus 18 per item and 8 per separator. The Game menu comes to 4
        // + 4 x 18 + 8 = 84.
        if (openMenu >= 0)
        {
            var items = menus[openMenu];
            float w = 180, rowH = 18, sepH = 8;
            float h = 4;
            foreach (MenuItem it in items) h += it.sep ? sepH : rowH;
            Rect box = new Rect(menuTitleRects[openMenu].x, MenuH - 1, w, h);
            Fill(new Rect(box.x + 2, box.y + 2, box.width, box.height), Color.black);
            Fill(box, Color.white);
            Frame(box, Color.black);
            float y = box.y + 2;
            for (int i = 0; i < items.Count; i++)
            {
                MenuItem it = items[i];
                if (it.sep)
                {
                    Fill(new Rect(box.x + 1, y + sepH / 2, box.width - 2, 1), Color.black);
                    y += sepH;
                    continue;
                }
                Rect r = new Rect(box.x + 1, y, box.width - 2, rowH);
                // The mouse takes the selection only when it has moved, so a resting mouse does
                // not override selection made with the arrow keys.
                if (r.Contains(e.mousePosition) && mouseMoved)
                    menuSel = i;
                bool sel = i == menuSel;
                if (sel) Fill(r, MenuHi);
                Color ink = sel ? Color.white : Color.black;
                if (it.check != null && it.check()) Text(new Rect(r.x + 3, r.y, 14, rowH), "\u2713", menuStyle, ink);
                Text(new Rect(r.x + 18, r.y, r.width - 18, rowH), it.label, menuStyle, ink);
                // An item runs on press or release inside it, and the menu closes first.
                if (e.type == EventType.MouseUp || e.type == EventType.MouseDown)
                {
                    if (r.Contains(e.mousePosition))
                    {
                        openMenu = -1;
                        e.Use();
                        // Returning stops drawing the rest of a list whose menu has just closed.
                        it.act?.Invoke();
                        return;
                    }
                }
                y += rowH;
            }
        }
        if (e.type == EventType.Repaint) MenuDrawn = true;
    }

    /// <summary>
    /// Draws a centred modal box with a title bar, a body and an OK button. Keyboard closing is
    /// handled in Update.
    /// </summary>
    void DrawBox(float W, float H, string title, string body, float bw, float bh, bool leftAlign)
    {
        // Flooring keeps the box edges on whole GUI units.
        Rect r = new Rect(Mathf.Floor((W - bw) / 2), Mathf.Floor((H - bh) / 2), bw, bh);
        Fill(new Rect(r.x + 3, r.y + 3, r.width, r.height), Color.black);
        Fill(r, Color.white);
        Frame(r, Color.black, 2);
        Rect tb = new Rect(r.x, r.y, r.width, MenuH);
        Fill(tb, MenuHi);
        Text(tb, title, textStyle, Color.white);
        GUIStyle st = leftAlign ? smallStyle : textStyle;
        // The body fills the space between the 28-unit title area and the OK strip at the bottom.
        Text(new Rect(r.x + 12, r.y + 28, r.width - 24, r.height - 64), body, st, Color.black);
        Rect ok = new Rect(r.center.x - 36, r.yMax - 30, 72, 22);
        Fill(ok, new Color32(224, 224, 224, 255));
        Frame(ok, Color.black, 2);
        Text(ok, "OK", textStyle, Color.black);
        Event e = Event.current;
        // Clicking OK clears all three box fields, which closes whichever box was showing.
        if (e.type == EventType.MouseDown && ok.Contains(e.mousePosition))
        {
            dialogText = null;
            boxKind = null;
            helpTopic = null;
            e.Use();
        }
    }

    // --- screenshots and the self-test ----------------------------------------------

    IEnumerator TakeScreenshot()
    {
        // Waits 120 frames, about two seconds at the 60 fps target, so the window can settle. Then
        // it waits for the end of the frame so the capture holds the fully drawn frame.
        for (int i = 0; i < 120; i++) yield return null;
        yield return new WaitForEndOfFrame();
        Texture2D tex = ScreenCapture.CaptureScreenshotAsTexture();
        try
        {
            string dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(screenshotPath));
            // Missing folders on the path are created. A bare file name has no directory part and
            // is written to the working folder.
            if (!string.IsNullOrEmpty(dir)) System.IO.Directory.CreateDirectory(dir);
            System.IO.File.WriteAllBytes(screenshotPath, tex.EncodeToPNG());
        }
        catch (Exception e) { Debug.LogError("screenshot failed: " + e); }
        // The game quits whether the write worked or failed. A failure is only logged.
        Application.Quit();
    }

    /// <summary>
    /// One line of the self-test report, named by its step and giving the result and a readable
    /// detail.
    /// </summary>
    class Step
    {
        public string step;
        public bool passed;
        public string detail;
    }

    /// <summary>
    /// The steps are kept in the order they ran and written out together at the end of SelfTest.
    /// </summary>
    readonly List<Step> steps = new List<Step>();

    void Record(string name, bool ok, string detail)
    {
        steps.Add(new Step { step = name, passed = ok, detail = detail });
        // the report is written out once every step has run
    }

    /// <summary>
    /// Simulates one button press by holding the button in Pad.SimHeld for two frames and then
    /// clearing it for two frames before the caller continues.
    /// </summary>
    IEnumerator Press(PadButton b)
    {
        Pad.SimHeld[(int)b] = true;
        yield return null;
        yield return null;
        Pad.SimHeld[(int)b] = false;
        yield return null;
        yield return null;
    }

    /// <summary>
    /// Waits up to 600 frames, about ten seconds at 60 fps, for a turn or flicker to finish, plus
    /// one more frame so Update and OnGUI can catch up.
    /// </summary>
    IEnumerator WaitIdle()
    {
        for (int i = 0; i < 600 && busy; i++) yield return null;
        yield return null;
    }

    /// <summary>
    /// Plays through the controls and a full game using simulated pad input, records each check as
    /// a step, writes the JSON report to the self-test path and quits.
    /// </summary>
    IEnumerator SelfTest()
    {
        // From here on the pad reads its buttons from SimHeld.
        Pad.Simulated = true;
        // Thirty frames let the window and the first OnGUI finish before input starts.
        for (int i = 0; i < 30; i++) yield return null;
        NewGame();
        // From (0, 0), four presses right and two down should reach (4, 2), the opening square
        // that Hint also suggests.
        px = 0; py = 0;
        yield return null;
        for (int i = 0; i < 4; i++) yield return Press(PadButton.Right);
        for (int i = 0; i < 2; i++) yield return Press(PadButton.Down);
        int sq = ReversiEngine.Square(px, py);
        // The pointer must land on (4, 2), and that square must be a legal move.
        Record("move", px == 4 && py == 2 && ReversiEngine.IsLegal(sq, ReversiEngine.HUMAN),
               "controller moved the pointer to column " + (px + 1) + " row " + (py + 1) + " (a legal square)");
        // Each placed piece adds exactly one to the total, while flips only change colour. So
        // after one move and one reply, red plus blue must be exactly two higher.
        int redBefore = ReversiEngine.Count(ReversiEngine.HUMAN), blueBefore = ReversiEngine.Count(ReversiEngine.COMP);
        yield return Press(PadButton.A);
        yield return WaitIdle();
        int c = ReversiEngine.BestMove[0], red = ReversiEngine.Count(ReversiEngine.HUMAN),
            blue = ReversiEngine.Count(ReversiEngine.COMP);
        // BestMove[0] is read as the computer's reply. It must not be a pass, and the square just
        // played must now hold a piece.
        Record("act", ReversiEngine.Cell(sq) != ReversiEngine.EMPTY && c != ReversiEngine.PASS
                      && red + blue == redBefore + blueBefore + 2,
               "played column 5 row 3 (red " + redBefore + "->" + red + ", blue " + blueBefore + "->" + blue
               + "), computer replied at column " + (ReversiEngine.ScreenX(c) + 1) + " row " + (ReversiEngine.ScreenY(c) + 1));
        yield return Press(PadButton.Y);                      // you have a move, so Pass is refused
        bool refused = dialogText != null && dialogText.StartsWith("You may not pass");
        yield return Press(PadButton.A);
        // Closes the refusal box with A, then tests RB from the corner.
        px = 0; py = 0;
        yield return Press(PadButton.R);
        bool tabOk = ReversiEngine.IsLegal(ReversiEngine.Square(px, py), ReversiEngine.HUMAN);
        yield return Press(PadButton.X);                      // hint - puts the pointer on it
        yield return WaitIdle();
        bool hintOk = practice && ReversiEngine.IsLegal(ReversiEngine.Square(px, py), ReversiEngine.HUMAN);
        // Starting from Beginner, set by SetSkill(0) in Awake, two RT presses should give skill 2.
        yield return Press(PadButton.RTrigger);
        yield return Press(PadButton.RTrigger);
        Record("controls", refused && dialogText == null && tabOk && hintOk
               && skill == 2 && ReversiEngine.Depth == 4,
               "Pass refused with its message; RB jumped to a playable square; X hint pointed at column "
               + (px + 1) + " row " + (py + 1) + "; RT twice set " + ReversiEngine.SkillNames[skill]
               + " (search depth " + ReversiEngine.Depth + ")");
        // The probe is checked against 32003. The detail line reads this as 4 red less 1 blue,
        // plus 32000.
        Record("end scorer", ProbeFinalHuman() == 32003,
               "end-of-game score after a human move = " + ProbeFinalHuman() + " (4 red less 1 blue, + 32000)");
        // play the rest of the game out with hints and passes
        int turns = 0;
        float t0 = Time.realtimeSinceStartup;
        bool ended = false;
        // At most 80 rounds are played, so a game that never ends cannot keep the test running.
        // Each round either plays the hinted square or passes.
        while (turns < 80)
        {
            turns++;
            // With a move available, the hint puts the pointer on a legal square and A plays it
            // there.
            if (humanLegal != ReversiEngine.PASS || noMovesYet)
            {
                yield return Press(PadButton.X);
                yield return WaitIdle();
                yield return Press(PadButton.A);
                yield return WaitIdle();
            }
            else
            {
                // The game is over when the strip shows an end message. At that point there is no
                // point in passing again.
                if (message != null && (message.StartsWith("You Won") || message.StartsWith("You Lost") || message.StartsWith("Tie")))
                {
                    ended = true;
                    break;
                }
                yield return Press(PadButton.Y);
                yield return WaitIdle();
                // A refused pass leaves a box open. Pressing A closes it before the next round.
                if (dialogText != null) yield return Press(PadButton.A);
            }
        }
        int finalRed = ReversiEngine.Count(ReversiEngine.HUMAN), finalBlue = ReversiEngine.Count(ReversiEngine.COMP);
        // The full-game step passes only if an end message was seen and neither side has a move on
        // the engine board.
        Record("full game", ended && !ReversiEngine.HasMove(ReversiEngine.B0, ReversiEngine.HUMAN)
               && !ReversiEngine.HasMove(ReversiEngine.B0, ReversiEngine.COMP),
               "game ended after " + turns + " turns, red " + finalRed + " blue " + finalBlue
               + ", message strip \"" + message + "\" (" + (Time.realtimeSinceStartup - t0).ToString("0.0") + " s)");
        // the hud part of it: wait for a repaint and look at the flags
        BoardDrawn = MenuDrawn = StripDrawn = false;
        // The flags are cleared, and then five frames give OnGUI time to repaint the board, the
        // menu bar and the strip.
        for (int i = 0; i < 5; i++) yield return null;
        Record("hud", BoardDrawn && MenuDrawn && StripDrawn && message != null,
               "menu bar (Game, Skill, Help), the board and the message strip (\"" + message + "\") are drawn");
        // the report
        StringBuilder rep = new StringBuilder();
        // The JSON is built by hand. Names and details go through Esc.
        rep.Append("{\"version\": 1, \"steps\": [");
        for (int i = 0; i < steps.Count; i++)
        {
            if (i > 0) rep.Append(", ");
            rep.Append("{\"step\": \"").Append(Esc(steps[i].step)).Append("\", \"passed\": ")
               .Append(steps[i].passed ? "true" : "false").Append(", \"detail\": \"").Append(Esc(steps[i].detail)).Append("\"}");
        }
        rep.Append("]}");
        // The report goes next to the self-test path. Missing folders are created first.
        try
        {
            string dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(selfTestPath));
            if (!string.IsNullOrEmpty(dir)) System.IO.Directory.CreateDirectory(dir);
            System.IO.File.WriteAllText(selfTestPath, rep.ToString());
        }
        catch (Exception e) { Debug.LogError("self-test write failed: " + e); }
        // Simulation is turned off before quitting so the pad is left reading real input.
        Pad.Simulated = false;
        Application.Quit();
    }

    /// <summary>
    /// Asks the engine for its end-of-game score from the human side, for the self-test's end
    /// scorer check.
    /// </summary>
    static int ProbeFinalHuman()
    {
        return ReversiEngine.ProbeFinal(ReversiEngine.HUMAN);
    }

    static string Esc(string s)
    {
        // Backslashes are doubled before quotes are escaped, so the backslash added before each
        // quote is not doubled again. For example, a"b becomes a\"b.
        return s.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    // --- state ------------------------------------------------------------------

    int skill;
    /// <summary>
    /// Set by the first hint in a game and cleared by NewGame. It chooses the window title.
    /// </summary>
    bool practice;
    /// <summary>
    /// True while a Turn or HintFlicker coroutine runs.
    /// </summary>
    bool busy;
    // the pointer
    int humanLegal = ReversiEngine.PASS;
    /// <summary>
    /// True from NewGame until the first turn. It allows passing and a fixed hint before any move
    /// has been made.
    /// </summary>
    bool noMovesYet = true;
    /// <summary>
    /// The board as drawn. It can differ from the engine board during a move's flicker.
    /// </summary>
    int[] shown = new int[100];
    /// <summary>
    /// Pointer column and row, 0..7, shared by the mouse, keys, pad, Hint and TabJump.
    /// </summary>
    int px, py;
    /// <summary>
    /// True when the keys or pad last moved the pointer, so OnGUI draws the cross or arrow itself.
    /// False when the mouse moved last.
    /// </summary>
    bool pointerMode;
    /// <summary>
    /// Set in each OnGUI event, and read by DrawMenuBar's hover in the same event.
    /// </summary>
    bool mouseMoved;
    /// <summary>
    /// The mouse position at the last repaint. Null until the first repaint.
    /// </summary>
    Vector2? mouseSeen;
    /// <summary>
    /// Remembers that the left button went down on the board, so only a release that follows such a
    /// press plays a move.
    /// </summary>
    bool mouseDownInside;
    /// <summary>
    /// The square being flickered, or -1 when no square is.
    /// </summary>
    int flickSq = -1;
    // the message strip and when it was shown
    string message;
    /// <summary>
    /// The time ShowMessage was called, in unscaled seconds, which is when the flash starts.
    /// </summary>
    float messageStart;
    /// <summary>
    /// Length of one flash period of the strip, in seconds.
    /// </summary>
    const float FlashTimer = 0.2f;
    /// <summary>
    /// The flash index stops at FlashLimit + 1, which is 5 and odd, so the strip ends up lit.
    /// </summary>
    const int FlashLimit = 4;
    // dialog / menus / help
    string dialogText;
    /// <summary>
    /// "about" or "help" while one of those boxes is open. Null otherwise.
    /// </summary>
    string boxKind;
    string helpTopic;
    /// <summary>
    /// Real-time seconds for each step of the move and hint flickers.
    /// </summary>
    const float FlickerStep = 0.06f;
    /// <summary>
    /// The engine colour code drawn on flickSq. EMPTY draws bare board.
    /// </summary>
    int flickColor;
    // the menus
    List<MenuItem>[] menus;
    readonly string[] menuNames = { "Game", "Skill", "Help" };
    /// <summary>
    /// Index of the selected item in the open menu.
    /// </summary>
    int menuSel;
    /// <summary>
    /// Index of the open menu, or -1 when none is open.
    /// </summary>
    int openMenu = -1;
    /// <summary>
    /// Filled while the title bar is drawn, and used to place the dropdown under its title.
    /// </summary>
    readonly Rect[] menuTitleRects = new Rect[3];
    /// <summary>
    /// GUI scale from the last OnGUI. Halftone needs it to find screen pixels.
    /// </summary>
    float uiScale = 1;
    /// <summary>
    /// The keys must match the topics passed to ShowHelp, because OnGUI looks up the text with the
    /// indexer, which throws for a missing key.
    /// </summary>
    static readonly Dictionary<string, string> HelpText = new Dictionary<string, string> {
        { "Index", "Keyboard - playing without a mouse\nController - playing with an Xbox or other USB game pad\n"
                  + "Commands - the Game and Skill menus\nPlaying the Game - turns, hints and passing\nRules - capturing and winning" },
        { "Keyboard", "Arrow keys - move the pointer one square (it wraps round the edges).\n"
                    + "Home, PgUp, End, PgDn - move diagonally.\n"
                    + "Tab / Shift+Tab - jump to the next / previous square you can play.\n"
                    + "Enter or Spacebar - play where the pointer is.\n"
                    + "Backspace - Hint.   F1 - Help.   Alt+G / Alt+S / Alt+H or F10 - menus." },
        { "Controller", "D-pad or left stick - move the pointer.   A - play (and OK in boxes).\n"
                      + "RB / LB - jump to the next / previous square you can play.\n"
                      + "X - Hint.   Y - Pass.   LT / RT - lower / raise the skill.\n"
                      + "Start - New game.   View/Back - menus (B closes them).\n"
                      + "Wired Xbox controllers and most USB game pads work; plug in at any time." },
        { "Commands", "Hint - the pointer jumps to the square the computer would choose for you.\n"
                    + "Pass - give your turn to the computer: on your first move (so the\n"
                    + "computer starts), or when you have no move.   New - a new game.\n\n"
                    + "Skill: Beginner, Novice, Expert, Master - the higher the level, the\n"
                    + "further ahead the computer looks." },
        { "Playing the Game", "You are red, the computer is blue, and you move first.\n"
                            + "Where the pointer is a cross, you may move.\n"
                            + "If you have no move you are told to pass: choose Pass.\n"
                            + "Messages appear in the strip at the top of the window.\n"
                            + "Using Hint makes the game a practice game." },
        { "Rules", "Play so that blue pieces lie in a straight line (across, up and down\n"
                 + "or diagonally) between your new piece and another red piece; they\n"
                 + "turn red. The computer captures the same way. With no capturing move\n"
                 + "you must pass. When neither side can move, whoever has more pieces wins." },
        { "Using Help", "Choose a topic from the Help menu. Press Enter, Esc, A or B,\nor click OK to close this box." },
    };

    // --- colours -------------------------------------------------------------------

    static readonly Color DarkBlue = new Color32(0, 0, 170, 255);
    /// <summary>
    /// The board face and the empty-square colour, also used to blank a square during a hint
    /// flicker.
    /// </summary>
    static readonly Color BoardGrey = new Color32(192, 192, 192, 255);
    static readonly Color SideGrey = new Color32(128, 128, 128, 255);
    static readonly Color Red = new Color32(255, 0, 0, 255);
    static readonly Color Blue = new Color32(0, 0, 255, 255);
    static readonly Color MenuHi = new Color32(0, 0, 128, 255);

    /// <summary>
    /// Built once in MakeTextures during Awake.
    /// </summary>
    Texture2D white, halftone, disc, ring, crossTex, arrowTex;
    GUIStyle textStyle, menuStyle, smallStyle;

    // the menu bar and the message strip heights
    const float MenuH = 20, StripH = 16;
    /// <summary>
    /// Cell size, board offsets and 3D depth in GUI units, recomputed by Layout on every OnGUI.
    /// </summary>
    int cell, left, top, depth3d;
    /// <summary>
    /// Top of the client area, just below the menu bar.
    /// </summary>
    float clientY;

    // screenshot
    string screenshotPath;
    string selfTestPath;
    /// <summary>
    /// Set on repaint by OnGUI and DrawMenuBar, and by the strip drawing. The self-test clears them
    /// and checks them.
    /// </summary>
    public bool BoardDrawn, MenuDrawn, StripDrawn;

    /// <summary>
    /// One menu row. A separator only takes space. check, when present, decides whether a tick
    /// shows.
    /// </summary>
    class MenuItem
    {
        public string label;
        public Action act;
        public Func<bool> check;
        public bool sep;
    }
}

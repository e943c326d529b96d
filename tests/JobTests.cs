/*
 * Checks the example scene through xUnit. xUnit makes a new instance for each test, so the field
 * initializers build a fresh scene and the constructor captures console output and runs one frame.
 * Tests drive a Stage in two ways: directly through OnActionReceived, which uses no frame, or
 * through Host.RunFrames with held keys, which goes through the Academy and the heuristic. Helpers
 * turn tile transforms into (row, column) cells for comparison. Host, Academy and Console are
 * static, so parallel runs are turned off.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test for each job of ../shared/jobs.md on the example's scene, then the rules they rest on.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Discrete action values handed to Stage.OnActionReceived; no test here sends 0.
    /// </summary>
    private const int LEFT = 1, RIGHT = 2, DOWN = 3, SPACE = 4, ROTATE = 5;
    /// <summary>
    /// Holds everything written to standard output, including the episode lines that Agent.End
    /// prints, so tests can assert on them.
    /// </summary>
    private readonly StringWriter output = new StringWriter();
    private readonly EnvController env = Program.BuildScene();
    private Stage a { get { return env.Agent_A; } }
    private Stage b { get { return env.Agent_B; } }

    public JobTests()
    {
        System.Console.SetOut(output);
        // The first frame runs the pending Awake, OnEnable and Start of every behaviour, since the
        // stub holds them back until a frame begins.
        Host.RunFrames(1);
    }

    private static void Act(Stage stage, int action)
    {
        // Calls the action handler straight away, so no Academy step and no frame pass.
        stage.OnActionReceived(new ActionBuffers(new[] { action }));
    }

    private static Vector3 Piece(Stage stage)
    {
        return stage.tetrominoNode.position;
    }

    private static List<(int row, int col)> Cells(Stage stage)
    {
        // Rows are named by row index and tiles by column, so the names give the cell. Sorting
        // makes comparisons ignore child order.
        return (from Transform row in stage.boardNode from Transform tile in row
                select (int.Parse(row.name), int.Parse(tile.name))).OrderBy(cell => cell).ToList();
    }

    private static List<(int row, int col)> PieceCells(Stage stage)
    {
        // Turns a tile's world position into board cells, using the same offsets as Program.Board
        // for a 10 by 20 board. For example, a tile at world (distance - 2, 4) maps to row 13,
        // column 3.
        return (from Transform tile in stage.tetrominoNode
                select (Mathf.RoundToInt(tile.position.y + 9), Mathf.RoundToInt(tile.position.x + 5) - stage.distance)).ToList();
    }

    private static void Put(Stage stage, int row, int col)
    {
        // Instantiate runs the Tile's Awake at once. The tile is named by its column and placed
        // under the row child of that number, which matches the naming that Cells reads.
        Transform tile = Object.Instantiate(stage.tilePrefab).transform;
        tile.name = col.ToString();
        tile.parent = stage.boardNode.Find(row.ToString());
    }

    /// <summary>
    /// Puts a tile in rows fromRow..toRow-1 and columns 0..cols-1, except where the piece is.
    /// </summary>
    private static void FillAroundPiece(Stage stage, int fromRow, int toRow, int cols)
    {
        List<(int row, int col)> piece = PieceCells(stage);
        for (int row = fromRow; row < toRow; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                // Leaves the piece's own cells empty, so the filled board never overlaps the
                // falling piece.
                if (!piece.Contains((row, col))) Put(stage, row, col);
            }
        }
    }

    [Fact]
    public void StartBuildsBothBoards()
    {
        foreach (Stage stage in new[] { a, b })
        {
            Assert.Equal(10 * 20 + 2 * 20 + 12, stage.backgroundNode.childCount);
            // Row children are in top-down order, so their names run 19 down to 0.
            Assert.Equal(Enumerable.Range(0, 20).Reverse().Select(i => i.ToString()),
                from Transform row in stage.boardNode select row.name);
            Assert.Equal(new Vector3(stage.distance, 9), Piece(stage));
            Assert.Equal(4, stage.tetrominoNode.childCount);
            Assert.Equal(4, stage.previewNode.childCount);
            Assert.True(stage.previewNode.position.y < -10);
            Assert.All(stage.tileInfo, row => Assert.Equal(Enumerable.Repeat(-1, 10), row));
        }
        // The second player's board lies 14 units to the right of the first.
        Assert.Equal(14, b.backgroundNode.GetChild(0).position.x - a.backgroundNode.GetChild(0).position.x);
    }

    [Fact]
    public void ActionsMoveAndTurnThePieceUpToTheWall()
    {
        Vector3 start = Piece(a);
        Act(a, LEFT);
        Assert.Equal(start + new Vector3(-1, 0), Piece(a));
        Act(a, RIGHT);
        Act(a, DOWN);
        Assert.Equal(start + Vector3.down, Piece(a));
        Act(a, ROTATE);
        Assert.Equal(1, a.rotation);
        Assert.NotEqual(Quaternion.identity, a.tetrominoNode.rotation);
        for (int i = 0; i < 10; i++)
        {
            Act(a, LEFT);
        }
        // Ten moves left are more than the board allows, so the piece ends flush with column 0 and
        // the later moves are refused.
        Assert.Equal(0, PieceCells(a).Min(cell => cell.col));
    }

    [Fact]
    public void MovesAndTurnsIntoTilesAreRefused()
    {
        // Fills rows 14 to 19 across all ten columns, so any move or turn of the piece would hit a
        // tile.
        FillAroundPiece(a, 14, 20, 10);
        Vector3 start = Piece(a);
        Act(a, LEFT);
        Act(a, RIGHT);
        Act(a, ROTATE);
        Assert.Equal(start, Piece(a));
        Assert.Equal(Quaternion.identity, a.tetrominoNode.rotation);
        Assert.Equal(0, a.rotation);
    }

    [Fact]
    public void HardDropLandsThePieceAndThePreviewFallsNext()
    {
        List<(int row, int col)> piece = PieceCells(a);
        int bottom = piece.Min(cell => cell.row);
        int preview = a.nowTile;
        Act(a, SPACE);
        // A hard drop shifts every cell down by the piece's lowest row, so the lowest cell lands
        // on row 0. For example, with a bottom of 8, cell (9, 4) lands at (1, 4).
        Assert.Equal(piece.Select(cell => (cell.row - bottom, cell.col)).OrderBy(cell => cell), Cells(a));
        // The piece that nowTile held before the drop is the one that nextTile holds after it.
        Assert.Equal(preview, a.nextTile);
        Assert.Equal(new Vector3(0, 9), Piece(a));
        Assert.Equal(4, a.tetrominoNode.childCount);
    }

    [Fact]
    public void FirstPieceOfAGameIsRandom()
    {
        int repeats = 0;
        for (int i = 0; i < 20; i++)
        {
            int preview = a.nowTile;
            a.ResetScene();
            // A run of 20 identical pieces is accepted as non-random, so the check is by chance,
            // though very unlikely to fail.
            if (a.nextTile == preview) repeats++;
        }
        Assert.True(repeats < 20);
        HashSet<int> fresh = new HashSet<int>();
        for (int i = 0; i < 20; i++)
        {
            // BuildScene clears the Host, so from here on only the newest scene runs. The one
            // frame makes it Start and pick its first piece.
            Stage stage = Program.BuildScene().Agent_A;
            Host.RunFrames(1);
            fresh.Add(stage.nextTile);
        }
        Assert.True(fresh.Count > 1);
    }

    [Fact]
    public void GravityDropsThePieceEachCycleAndLocksIt()
    {
        Vector3 start = Piece(a);
        // With the constructor's frame, 51 frames pass with the piece still in place, and it is
        // one row lower by frame 53.
        Host.RunFrames(50);
        Assert.Equal(start, Piece(a));
        Host.RunFrames(2);
        Assert.Equal(start + Vector3.down, Piece(a));
        // The cap of 2000 frames keeps the loop finite if the piece never locks.
        for (int i = 0; i < 2000 && Cells(a).Count == 0; i++)
        {
            Host.RunFrames(1);
        }
        Assert.Equal(4, Cells(a).Count);
        Assert.Equal(new Vector3(0, 9), Piece(a));
    }

    [Fact]
    public void FullRowsClearAndTheRowsAboveDrop()
    {
        List<(int row, int col)> piece = PieceCells(a);
        int bottom = piece.Min(cell => cell.row);
        for (int col = 0; col < 10; col++)
        {
            // Fills row 0 except where the piece's bottom row will land, so the hard drop
            // completes that row.
            if (!piece.Contains((bottom, col))) Put(a, 0, col);
        }
        Put(a, 1, 0);
        Put(a, 2, 0);
        // Put does not update tileHeight, so it is set by hand to the top filled row.
        a.tileHeight = 2;
        Act(a, SPACE);
        Assert.Equal(1, a.isCleared);
        // After the clear, the piece's cells above its bottom row sit one row lower than in the
        // drop trace, and the tiles at (1,0) and (2,0) move to (0,0) and (1,0).
        Assert.Equal(piece.Where(cell => cell.row > bottom).Select(cell => (cell.row - bottom - 1, cell.col))
            .Append((0, 0)).Append((1, 0)).OrderBy(cell => cell), Cells(a));
        Assert.Equal(1, a.tileHeight);
        Assert.Equal(new[] { 1, -1, -1, -1, -1, -1, -1, -1, -1, -1 }, a.tileInfo[0]);
    }

    [Fact]
    public void ClearsSendGarbageRowsUnderTheRivalsStack()
    {
        Act(b, SPACE);
        List<(int row, int col)> stack = Cells(b);
        // isCleared is set directly instead of clearing rows. One frame is enough for it to be
        // scored and reset to 0.
        a.isCleared = 2;
        Host.RunFrames(1);
        Assert.Equal(0.2f, a.GetCumulativeReward());
        Assert.Equal(0, a.isCleared);
        a.isCleared = 1;
        Host.RunFrames(1);
        List<(int row, int col)> cells = Cells(b);
        // After both frames, b's earlier stack sits three rows higher. Rows 0 to 2 each have nine
        // tiles, one gap each, and rows 1 and 2 share the same gap column.
        Assert.Equal(stack.Select(cell => (cell.row + 3, cell.col)), cells.Where(cell => cell.row > 2));
        for (int row = 0; row < 3; row++)
        {
            Assert.Equal(9, cells.Count(cell => cell.row == row));
        }
        Assert.Equal(cells.Where(cell => cell.row == 1).Select(cell => cell.col), cells.Where(cell => cell.row == 2).Select(cell => cell.col));
        Assert.Equal((Color)new Color32(70, 70, 70, 255), b.boardNode.Find("0").GetChild(0).GetComponent<SpriteRenderer>().color);
    }

    [Fact]
    public void GarbageLiftsTheFallingPieceOutOfTheStack()
    {
        int bottom = PieceCells(b).Min(cell => cell.row);
        // Fills b's columns 0 to 8 up to just under its piece, so rising garbage would push the
        // stack into the piece unless the piece is lifted.
        FillAroundPiece(b, 0, bottom, 9);
        b.tileHeight = bottom - 1;
        a.isCleared = 1;
        Host.RunFrames(1);
        Assert.Empty(PieceCells(b).Intersect(Cells(b)));
    }

    [Fact]
    public void ToppingOutEndsBothEpisodesAndRebuildsTheBoards()
    {
        // The cap of 30 hard drops keeps the loop finite.
        for (int i = 0; i < 30 && !a.gameOver; i++)
        {
            Act(a, SPACE);
        }
        Assert.True(a.gameOver);
        Host.RunFrames(1);
        // These lines are printed by Agent.End, so the assertions depend on its exact wording and
        // on the invariant-culture number format.
        Assert.Contains("Player0: episode reward -1, interrupted False", output.ToString());
        Assert.Contains("Player1: episode reward 1, interrupted False", output.ToString());
        Assert.Empty(Cells(a));
        Assert.Equal(20, a.boardNode.childCount);
        Assert.Equal(-1, a.tileHeight);
        Assert.False(a.gameOver);
    }

    [Fact]
    public void GarbageOverflowAndDoubleTopOutsAreScored()
    {
        b.tileHeight = 18;
        a.isCleared = 2;
        Host.RunFrames(1);
        Assert.Contains("Player1: episode reward -1, interrupted False", output.ToString());
        // 1.2 is the 0.2 seen for two clears plus 1 for the win.
        Assert.Contains("Player0: episode reward 1.2, interrupted False", output.ToString());
        a.gameOver = true;
        b.gameOver = true;
        Host.RunFrames(1);
        Assert.Contains("Player0: episode reward 0, interrupted False", output.ToString());
        // When both players top out in the same frame, each ends with a reward of 0.
        Assert.Contains("Player1: episode reward 0, interrupted False", output.ToString());
    }

    [Fact]
    public void GravityInTheFrameOfAResetMovesOnlyTheNewPiece()
    {
        FillAroundPiece(a, 0, 18, 9);
        // After 50 frames a gravity step is due in the next frame, which is also the frame of the
        // reset. The assertions expect the board to be emptied and only the new piece to fall,
        // from y 9 to 8.
        Host.RunFrames(50);
        a.gameOver = true;
        Host.RunFrames(1);
        Assert.False(a.gameOver);
        Assert.Empty(Cells(a));
        Assert.Equal(new Vector3(0, 8), Piece(a));
    }

    [Fact]
    public void StepLimitInterruptsBothEpisodesUnlessZero()
    {
        env.maxEnvironmentSteps = 3;
        Act(a, SPACE);
        // With a limit of 3, two more frames print nothing and the third interrupts both episodes.
        Host.RunFrames(2);
        Assert.Equal("", output.ToString());
        Host.RunFrames(1);
        Assert.Contains("Player0: episode reward 0, interrupted True", output.ToString());
        Assert.Contains("Player1: episode reward 0, interrupted True", output.ToString());
        Assert.Empty(Cells(a));
        a.gameOver = true;
        // After a top-out frame, the next three frames print nothing.
        Host.RunFrames(1);
        output.GetStringBuilder().Clear();
        Host.RunFrames(3);
        Assert.Equal("", output.ToString());
        env.maxEnvironmentSteps = 0;
        output.GetStringBuilder().Clear();
        // A limit of 0 never interrupts, even after 200 frames.
        Host.RunFrames(200);
        Assert.Equal("", output.ToString());
    }

    [Fact]
    public void ObservationsDescribeBothPlayers()
    {
        Act(a, LEFT);
        Act(a, ROTATE);
        VectorSensor sensor = new VectorSensor();
        a.CollectObservations(sensor);
        IEnumerable<float> empty = Enumerable.Repeat(-1f, 40);
        // The acting player's six values and 40 cells come first, then the rival's. After LEFT and
        // ROTATE, a's first value is -1 and its fifth is 1.
        Assert.Equal(new float[] { -1, 9, a.nowTile, a.nextTile, 1, -1 }.Concat(empty)
            .Concat(new float[] { 0, 9, b.nowTile, b.nextTile, 0, -1 }).Concat(empty), sensor.observations);
        Act(a, SPACE);
        sensor = new VectorSensor();
        a.CollectObservations(sensor);
        // The fifth value returns to 0 once the new piece falls.
        Assert.Equal(0, sensor.observations[4]);
    }

    [Fact]
    public void KeysDriveEachPlayerFirstMatchFirst()
    {
        Vector3 startA = Piece(a), startB = Piece(b);
        // Without a trainer a decision comes every other frame, so two frames give one move. With
        // A and D both held, the first matching key, A, wins, and likewise for the arrow keys.
        Host.RunFrames(2, KeyCode.A, KeyCode.D, KeyCode.LeftArrow, KeyCode.RightArrow);
        Assert.Equal(startA + new Vector3(-1, 0), Piece(a));
        Assert.Equal(startB + new Vector3(-1, 0), Piece(b));
        Host.RunFrames(2, KeyCode.D, KeyCode.S, KeyCode.RightArrow, KeyCode.DownArrow);
        // S is matched before Space, so these frames move down instead of hard-dropping; the
        // assertions below expect one row down and one turn.
        Host.RunFrames(2, KeyCode.S, KeyCode.Space, KeyCode.DownArrow, KeyCode.Slash);
        Host.RunFrames(2, KeyCode.W, KeyCode.UpArrow);
        Host.RunFrames(2);
        Assert.Equal(startA + Vector3.down, Piece(a));
        Assert.Equal(startB + Vector3.down, Piece(b));
        Assert.Equal(1, a.rotation);
        Assert.Equal(1, b.rotation);
        // Here Space comes before W in matching, so both players hard-drop and lock four cells
        // each.
        Host.RunFrames(2, KeyCode.Space, KeyCode.W, KeyCode.Slash, KeyCode.UpArrow);
        Assert.Equal(4, Cells(a).Count);
        Assert.Equal(4, Cells(b).Count);
    }

    [Fact]
    public void DecisionsComeEveryOtherStepWithoutTrainerAndEveryStepWithOne()
    {
        Vector3 start = Piece(a);
        Host.RunFrames(2, KeyCode.A);
        Assert.Equal(start + new Vector3(-1, 0), Piece(a));
        // With a trainer connected, every frame decides, so two frames with D move the piece two
        // columns, from -1 to +1.
        Academy.Instance.IsCommunicatorOn = true;
        Host.RunFrames(2, KeyCode.D);
        Assert.Equal(start + new Vector3(1, 0), Piece(a));
    }

    [Fact]
    public void GetInfoGivesTheFallingThenThePreviewedPiece()
    {
        List<int> before = a.GetInfo();
        Act(a, SPACE);
        List<int> after = a.GetInfo();
        Assert.Equal(before[1], after[0]);
        // After a drop, GetInfo lists nextTile first and nowTile second.
        Assert.Equal(new List<int> { a.nextTile, a.nowTile }, after);
    }

    [Fact]
    public void TileColoursItsRendererOrLogsWithoutOne()
    {
        Tile tile = Object.Instantiate(a.tilePrefab).GetComponent<Tile>();
        tile.color = Color.gray;
        tile.sortingOrder = 3;
        Assert.Equal(Color.gray, tile.GetComponent<SpriteRenderer>().color);
        Assert.Equal(3, tile.GetComponent<SpriteRenderer>().sortingOrder);
        StringWriter errors = new StringWriter();
        // Standard error is redirected so the Tile's log can be read; it is not restored
        // afterwards.
        System.Console.SetError(errors);
        GameObject bare = new GameObject("Bare");
        bare.AddComponent<Tile>();
        // The clone's Awake runs inside Instantiate, and without a SpriteRenderer the Tile logs
        // the asserted message.
        Object.Instantiate(bare);
        Assert.Contains("You need to SpriteRenderer for Block", errors.ToString());
    }
}

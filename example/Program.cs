// The start: does what the Unity scene and player do. It builds the scene in code, runs frames with
// the keys read from standard input, then prints both boards.
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Builds the scene: a tile prefab, two players that are each other's enemy, and the referee.
    /// </summary>
    public static EnvController BuildScene()
    {
        Host.NewScene();
        GameObject tilePrefab = new GameObject("Tile");
        tilePrefab.AddComponent<SpriteRenderer>();
        tilePrefab.AddComponent<Tile>();

        Stage[] players = new Stage[2];
        for (int i = 0; i < 2; i++)
        {
            Stage stage = new GameObject("Player" + i).AddComponent<Stage>();
            stage.backgroundNode = Node("Background", stage.transform);
            stage.boardNode = Node("Board", stage.transform);
            stage.tetrominoNode = Node("Tetromino", stage.transform);
            stage.previewNode = Node("Preview", stage.transform);
            stage.playerIdx = i;
            stage.offset_x = 0;
            stage.offset_y = -1;
            stage.tilePrefab = tilePrefab;
            players[i] = stage;
        }
        players[0].enemy = players[1];
        players[1].enemy = players[0];

        EnvController env = new GameObject("EnvController").AddComponent<EnvController>();
        env.Agent_A = players[0];
        env.Agent_B = players[1];
        env.maxEnvironmentSteps = 5000;
        return env;
    }

    /// <summary>
    /// Each line of input is a number of frames and the keys held during them, by KeyCode name:
    /// "10 A", "2 Space", "60".
    /// </summary>
    public static void Main()
    {
        EnvController env = BuildScene();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0)
            {
                Host.RunFrames(int.Parse(words[0]), words.Skip(1).Select(Enum.Parse<KeyCode>).ToArray());
            }
        }
        foreach (Stage stage in new[] { env.Agent_A, env.Agent_B })
        {
            Console.WriteLine(stage.name);
            Console.Write(Board(stage));
            Console.WriteLine("pieces (falling, preview): " + string.Join(" ", stage.GetInfo()));
        }
    }

    /// <summary>
    /// Rows from the top down: '#' a board tile, '@' a tile of the falling piece, '.' empty.
    /// </summary>
    private static string Board(Stage stage)
    {
        char[,] cells = new char[stage.boardHeight, stage.boardWidth];
        foreach (Transform row in stage.boardNode)
        {
            foreach (Transform tile in row)
            {
                cells[int.Parse(row.name), int.Parse(tile.name)] = '#';
            }
        }
        foreach (Transform tile in stage.tetrominoNode)
        {
            int x = Mathf.RoundToInt(tile.position.x + Mathf.RoundToInt(stage.boardWidth * 0.5f)) - stage.distance;
            int y = Mathf.RoundToInt(tile.position.y + Mathf.RoundToInt(stage.boardHeight * 0.5f) - 1);
            if (x >= 0 && x < stage.boardWidth && y >= 0 && y < stage.boardHeight)
            {
                cells[y, x] = '@';
            }
        }
        StringBuilder text = new StringBuilder();
        for (int y = stage.boardHeight - 1; y >= 0; y--)
        {
            for (int x = 0; x < stage.boardWidth; x++)
            {
                text.Append(cells[y, x] == '\0' ? '.' : cells[y, x]);
            }
            text.AppendLine();
        }
        return text.ToString();
    }

    private static Transform Node(string name, Transform parent)
    {
        Transform node = new GameObject(name).transform;
        node.parent = parent;
        return node;
    }
}

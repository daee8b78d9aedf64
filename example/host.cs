// The engine's part and no more: builds the title and game scenes as the engine would load them,
// runs frames, reads typed commands and prints the view after each.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using HedgehogTeam.EasyTouch;

public static class host {
    public static start title;
    public static manager game;
    static string[] tags = { "dot", "i2", "i3", "i4", "c", "o", "l", "j", "t" };
    /// <summary>
    /// The cells of each piece in tags' order, x and y in turn, the first at the piece's pivot.
    /// </summary>
    static int[][] shapes = {
        new[] { 0, 0 }, new[] { 0, 0, 1, 0 }, new[] { 0, 0, 1, 0, 2, 0 }, new[] { 0, 0, 1, 0, 2, 0, 3, 0 },
        new[] { 0, 0, 1, 0, 0, 1 }, new[] { 0, 0, 1, 0, 0, 1, 1, 1 }, new[] { 0, 0, -1, 0, -1, 1, -1, 2 },
        new[] { 0, 0, 1, 0, 1, 1, 1, 2 }, new[] { 0, 0, -1, 1, 0, 1, 1, 1 },
    };

    static void Main() {
        open();
        Console.WriteLine(view());
        string line;
        while (!Engine.quit && (line = Console.ReadLine()) != null) {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            bool playing = game != null && manager.current != null;
            switch (words.FirstOrDefault()) {
                case "touch" when title != null: title.touch(); break;
                case "drop" when playing && words.Length == 3 && int.TryParse(words[1], out int x) && int.TryParse(words[2], out int y): drop(x, y); break;
                case "rotate" when playing: game.rotate(); break;
                case "mute" when game != null: game.mute(); break;
                case "hand" when playing: game.changeHand(); break;
                case "menu" when game != null: game.openMenu(); break;
                case "restart" when game != null: game.reStart(); break;
                case "quit" when game != null: game.close(); break;
                default: Console.WriteLine("commands: touch, drop X Y, rotate, mute, hand, menu, restart, quit"); break;
            }
            run();
            Console.WriteLine(Engine.quit ? "quit" : view());
        }
    }

    /// <summary>
    /// Launches as the engine does: the title scene first.
    /// </summary>
    public static void open() {
        Engine.scenes["title"] = buildTitle;
        Engine.scenes["game"] = buildGame;
        SceneManager.LoadScene("title");
        run();
    }

    /// <summary>
    /// A second of frames, long enough for every tween and wait under way to end.
    /// </summary>
    public static void run() {
        for (int n = 0; n < 20; ++n) {
            Engine.frame(0.05f);
        }
    }

    /// <summary>
    /// Drags the current piece through its QuickDrag so that its first cell lies over board cell
    /// x, y, and lets go.
    /// </summary>
    public static void drop(int x, int y) {
        Transform first = manager.current.GetComponentsInChildren<SpriteRenderer>()[0].transform;
        manager.current.GetComponent<QuickDrag>().drag(first.position, grid.origin + new Vector3(x, y, 0) * grid.size);
    }

    static void buildTitle() {
        GameObject o = new GameObject("title");
        Sprite[] pictures = { sprite("title"), sprite("how to play") };
        o.AddComponent<SpriteRenderer>().sprite = pictures[0];
        title = o.AddComponent<start>();
        title.sprites = pictures;
    }

    static void buildGame() {
        GameObject o = new GameObject("manager");
        o.AddComponent<AudioSource>();
        game = o.AddComponent<manager>();
        game.currentScore = ui<Text>("score");
        game.bestScore = ui<Text>("best");
        game.currentScore.text = game.bestScore.text = "0";
        game.gameOver = ui<Text>("game over");
        game.gameOver.text = "game over";
        game.gameOver.transform.localScale = Vector3.zero;
        game.musicControl = ui<Image>("music");
        game.handDirection = ui<Image>("hand");
        game.rect = ui<Image>("rect");
        game.menu = ui<Image>("menu");
        game.menu.transform.position = new Vector3(6, -3.1f, 90);
        game.targetMenu = ui<Image>("target menu");
        game.targetMenu.transform.position = new Vector3(3.9f, -3.1f, 90);
        game.leftHand = sprite("left hand");
        game.rightHand = sprite("right hand");
        game.music = sprite("music");
        game.noMusic = sprite("no music");
        game.color = new[] { sprite("red"), sprite("green"), sprite("blue"), sprite("yellow") };
        game.audioClip = new[] { "clear", "place", "game over", "error" }.Select(n => new AudioClip { name = n }).ToArray();
        game.type = tags.Select((tag, n) => piece(tag, shapes[n])).ToArray();
    }

    /// <summary>
    /// A piece prefab: a root with QuickDrag, QuickTouch and grid, and a child cell a square. The
    /// last, the rare one, keeps its own sprite.
    /// </summary>
    static GameObject piece(string tag, int[] cells) {
        GameObject o = new GameObject(tag) { tag = tag };
        o.AddComponent<QuickDrag>();
        o.AddComponent<QuickTouch>();
        o.AddComponent<grid>();
        Sprite own = sprite(tag == tags[8] ? "pink" : "blank");
        for (int n = 0; n < cells.Length; n += 2) {
            GameObject cell = new GameObject("cell");
            cell.AddComponent<SpriteRenderer>().sprite = own;
            cell.transform.parent = o.transform;
            cell.transform.localPosition = new Vector3(cells[n], cells[n + 1], 0) * grid.size;
        }
        return o;
    }

    static Sprite sprite(string name) => new Sprite { name = name };
    static T ui<T>(string name) where T : Component, new() => new GameObject(name).AddComponent<T>();

    public static string view() {
        if (title != null) {
            return "title: " + title.GetComponent<SpriteRenderer>().sprite.name;
        }
        string board = string.Join("\n", Enumerable.Range(0, 9).Select(y => string.Join(" ", Enumerable.Range(0, 9).Select(x => grid.Grid[x, 8 - y] == null ? "." : grid.Grid[x, 8 - y].GetComponent<SpriteRenderer>().sprite.name.Substring(0, 1)))));
        AudioSource audio = game.GetComponent<AudioSource>();
        return $"score {game.currentScore.text}   best {game.bestScore.text}\n{board}\n"
            + $"current: {describe(manager.current)}\nnext: {describe(manager.next)}\n"
            + $"music: {game.musicControl.sprite.name}   hand: {game.handDirection.sprite.name}   menu: {(game.menu.transform.position == game.targetMenu.transform.position ? "open" : "closed")}\n"
            + (game.gameOver.transform.localScale == Vector3.one ? "GAME OVER\n" : "")
            + $"sound: {audio.played?.name ?? "none"}   volume {AudioListener.volume}";
    }

    /// <summary>
    /// A piece's tag, colour, place, size and cells, each cell as its offset from the first.
    /// </summary>
    static string describe(GameObject piece) {
        if (piece == null) {
            return "none";
        }
        Transform[] cells = piece.GetComponentsInChildren<SpriteRenderer>().Select(c => c.transform).ToArray();
        float unit = grid.size * piece.transform.localScale.x;
        string place = piece.transform.position == manager.left ? "left" : "right";
        string size = piece.transform.localScale.x < 1 ? "small" : "full size";
        return $"{piece.tag} {cells[0].GetComponent<SpriteRenderer>().sprite.name} at {place}, {size}: "
            + string.Join(" ", cells.Select(c => (c.position - cells[0].position) / unit).Select(d => Mathf.RoundToInt(d.x) + "," + Mathf.RoundToInt(d.y)));
    }
}

/*
 * Each test starts from an empty saved-settings file and opens the game scene through host.open.
 * It then sets up the board by writing into grid.Grid with fill, and swaps pieces with use. Play
 * goes through host.drop and the manager's methods, and host.run lets tweens and waits finish
 * before the checks. The AudioSource's last played clip tells which sound was heard.
 */
using System.Linq;
using UnityEngine;
using HedgehogTeam.EasyTouch;
using Xunit;

/// <summary>
/// The jobs, through the scenes as the example builds them. The tests share the engine's static
/// state, so they stay in this one class and run one at a time.
/// </summary>
public class tests {
    public tests() {
        // Clearing the saved settings gives each test no best score, no music or hand setting, and
        // no record that the title was seen.
        PlayerPrefs.DeleteAll();
    }

    static manager open() {
        // With start already saved, host.open goes past the title, so the frames that open runs
        // leave the game scene built.
        PlayerPrefs.SetInt("start", 1);
        host.open();
        return host.game;
    }

    /// <summary>
    /// Puts the given pieces of type in place of the current and the next one.
    /// </summary>
    static void use(manager game, int current, int next) {
        // In this stub, Destroy takes effect at once, so the old pieces compare equal to null
        // before the copies replace them.
        Object.Destroy(manager.current);
        Object.Destroy(manager.next);
        // The copies come straight from the prefabs, so the next piece is full size with QuickDrag
        // on, unlike the game's own next piece, which is small and cannot be dragged.
        manager.current = Object.Instantiate(game.type[current], manager.currentPosition, Quaternion.identity);
        manager.next = Object.Instantiate(game.type[next], manager.nextPosition, Quaternion.identity);
    }

    static Transform fill(int x, int y, Sprite sprite) {
        // A loose cell with no piece around it. A null sprite still counts as taken, which makes
        // it a colourless blocker.
        GameObject cell = new GameObject("cell");
        cell.AddComponent<SpriteRenderer>().sprite = sprite;
        return grid.Grid[x, y] = cell.transform;
    }

    static Transform[] cells(GameObject piece) => piece.GetComponentsInChildren<SpriteRenderer>().Select(c => c.transform).ToArray();
    static string sound(manager game) => game.GetComponent<AudioSource>().played?.name;
    /// <summary>
    /// Cast flattens the 9 by 9 board into 81 entries; Unity's null check leaves out cells that a
    /// clear destroyed.
    /// </summary>
    static int taken() => grid.Grid.Cast<Transform>().Count(c => c != null);

    [Fact]
    public void title_swaps_its_picture_then_opens_the_game_and_is_skipped_later() {
        host.open();
        start title = host.title;
        title.touch();
        host.run();
        Assert.Same(title.sprites[1], title.GetComponent<SpriteRenderer>().sprite);
        title.touch();
        host.run();
        Assert.True(host.title == null && host.game != null);
        Assert.Equal(1, PlayerPrefs.GetInt("start", 0));
        host.open();
        Assert.True(host.title == null && host.game != null);
    }

    [Fact]
    public void game_opens_with_the_saved_settings_and_two_pieces() {
        PlayerPrefs.SetString("bestScore", "42");
        PlayerPrefs.SetInt("music", 1);
        PlayerPrefs.SetInt("hand", 1);
        manager game = open();
        Assert.Equal("42", game.bestScore.text);
        Assert.Same(game.noMusic, game.musicControl.sprite);
        Assert.Equal(0, AudioListener.volume);
        Assert.Same(game.rightHand, game.handDirection.sprite);
        Assert.True(manager.current.transform.position == manager.right && manager.current.transform.localScale == Vector3.one);
        Assert.True(manager.next.transform.position == manager.left && manager.next.transform.localScale == Vector3.one / 1.5f);
        Assert.False(manager.next.GetComponent<QuickDrag>().enabled);
    }

    [Fact]
    public void a_drop_on_free_cells_lands_and_the_next_piece_comes_up() {
        manager game = open();
        GameObject placed = manager.current, next = manager.next;
        host.drop(4, 4);
        host.run();
        Assert.Same(cells(placed)[0], grid.Grid[4, 4]);
        Assert.All(cells(placed), c => Assert.Contains(c, grid.Grid.Cast<Transform>()));
        Assert.Equal(cells(placed).Length, taken());
        Assert.Equal("place", sound(game));
        Assert.Same(next, manager.current);
        Assert.True(next.transform.position == manager.currentPosition && next.transform.localScale == Vector3.one);
        Assert.True(next.GetComponent<QuickDrag>().enabled);
        Assert.True(manager.next != null && manager.next != next);
    }

    [Fact]
    public void a_drop_off_the_board_or_on_a_taken_cell_goes_back_with_the_error_sound() {
        manager game = open();
        use(game, 3, 0);
        host.drop(6, 0);
        Assert.True(manager.current.transform.position == manager.currentPosition);
        Assert.Equal("error", sound(game));
        Assert.Equal(0, taken());
        Transform cell = fill(5, 4, null);
        game.GetComponent<AudioSource>().played = null;
        host.drop(2, 4);
        Assert.True(manager.current.transform.position == manager.currentPosition);
        Assert.Equal("error", sound(game));
        Assert.Same(cell, grid.Grid[5, 4]);
        Assert.Equal(1, taken());
    }

    [Fact]
    public void a_drop_that_fills_a_row_of_one_colour_clears_it_and_scores() {
        manager game = open();
        Sprite red = game.color[0];
        Transform[] row = Enumerable.Range(0, 8).Select(x => fill(x, 0, red)).ToArray();
        for (int n = 9; n < 81; ++n) {
            fill(n % 9, n / 9, game.color[1 + n % 2]);
        }
        // A dot now, and next an i2 that fits only once the row has cleared.
        use(game, 0, 1);
        cells(manager.current)[0].GetComponent<SpriteRenderer>().sprite = red;
        host.drop(8, 0);
        Assert.Equal("clear", sound(game));
        Assert.Equal(72, taken());
        host.run();
        Assert.All(row, c => Assert.True(c == null));
        Assert.True(manager.current != null);
        Assert.Equal("9", game.currentScore.text);
        Assert.Equal("9", game.bestScore.text);
        Assert.Equal("9", PlayerPrefs.GetString("bestScore", "0"));
    }

    [Fact]
    public void a_mixed_row_stays_while_a_column_and_an_unaligned_window_clear() {
        manager game = open();
        Sprite red = game.color[0], blue = game.color[2];
        for (int x = 0; x < 9; ++x) {
            fill(x, 8, x == 4 ? blue : red);
        }
        for (int y = 0; y < 8; ++y) {
            fill(0, y, red);
        }
        for (int n = 0; n < 9; ++n) {
            fill(3 + n % 3, 1 + n / 3, blue);
        }
        game.oneStep();
        Assert.Equal("18", game.currentScore.text);
        Assert.Equal(8, taken());
        Assert.True(Enumerable.Range(1, 8).All(x => grid.Grid[x, 8] != null));
    }

    [Fact]
    public void the_game_ends_when_the_new_piece_fits_nowhere() {
        manager game = open();
        for (int n = 1; n < 80; ++n) {
            fill(n % 9, n / 9, game.color[n % 2]);
        }
        use(game, 0, 1);
        GameObject next = manager.next;
        host.drop(0, 0);
        host.run();
        Assert.True(manager.current == null && next == null && manager.next == null);
        Assert.True(game.gameOver.transform.localScale == Vector3.one);
        Assert.Equal("game over", sound(game));
    }

    [Fact]
    public void pieces_fit_against_the_edges_and_an_empty_board_never_ends_the_game() {
        manager game = open();
        for (int t = 0; t < 9; ++t) {
            use(game, t, 0);
            Assert.False(game.isOver());
        }
        // A t turned to point left fits only at the left edge, an upright i4 only at the top right.
        foreach ((int type, int[] free) in new[] { (8, new[] { 0, 4, 1, 3, 1, 4, 1, 5 }), (3, new[] { 8, 5, 8, 6, 8, 7, 8, 8 }) }) {
            for (int n = 0; n < 81; ++n) {
                fill(n % 9, n / 9, null);
            }
            for (int n = 0; n < free.Length; n += 2) {
                grid.Grid[free[n], free[n + 1]] = null;
            }
            use(game, type, 0);
            Assert.False(game.isOver());
            fill(free[6], free[7], null);
            Assert.True(game.isOver());
        }
    }

    [Fact]
    public void rotate_turns_the_current_piece_a_quarter_clockwise_and_it_lands_so() {
        manager game = open();
        use(game, 1, 0);
        Transform[] turned = cells(manager.current);
        game.rotate();
        Assert.True(turned[1].position - turned[0].position == new Vector3(0, -grid.size, 0));
        host.drop(4, 4);
        Assert.Same(turned[1], grid.Grid[4, 3]);
    }

    [Fact]
    public void mute_turns_the_sound_off_and_on_and_saves_it() {
        manager game = open();
        game.mute();
        Assert.True(game.musicControl.sprite == game.noMusic && AudioListener.volume == 0 && PlayerPrefs.GetInt("music", 0) == 1);
        game.mute();
        Assert.True(game.musicControl.sprite == game.music && AudioListener.volume == 1 && PlayerPrefs.GetInt("music", 1) == 0);
    }

    [Fact]
    public void change_hand_swaps_the_pieces_and_saves_the_hand() {
        manager game = open();
        GameObject current = manager.current, next = manager.next;
        game.changeHand();
        Assert.True(current.transform.position == manager.right && next.transform.position == manager.left);
        Assert.True(manager.currentPosition == manager.right && manager.nextPosition == manager.left);
        Assert.Same(game.rightHand, game.handDirection.sprite);
        Assert.Equal(1, PlayerPrefs.GetInt("hand", 0));
    }

    [Fact]
    public void the_menu_slides_out_and_back() {
        manager game = open();
        Vector3 home = game.menu.transform.position;
        game.openMenu();
        host.run();
        Assert.True(game.menu.transform.position == game.targetMenu.transform.position);
        game.openMenu();
        host.run();
        Assert.True(game.menu.transform.position == home);
    }

    [Fact]
    public void restart_opens_a_fresh_game_and_keeps_the_best_score() {
        manager game = open();
        host.drop(4, 4);
        game.addScore(5);
        game.reStart();
        host.run();
        Assert.True(game == null && host.game != null);
        Assert.Equal("0", host.game.currentScore.text);
        Assert.Equal("5", host.game.bestScore.text);
        Assert.Equal(0, taken());
        Assert.True(manager.current != null && manager.next != null);
    }

    [Fact]
    public void quit_ends_the_program() {
        open().close();
        Assert.True(Engine.quit);
    }
}

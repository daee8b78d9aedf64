/*
 * Runs the game scene of a 9x9 block-placing game. It keeps two pieces: current, which the player
 * drags, and next, a shrunken preview with input turned off. It scores and clears rows, columns
 * and 3x3 squares whose cells all share one sprite, and ends the game when current fits nowhere.
 * Start restores the saved best score, mute and hand settings, sets the two slot positions, then
 * calls init. init promotes next to current, spawns a new preview and checks isOver against the
 * static grid.Grid board, which these methods read and set to null as cells clear.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using HedgehogTeam.EasyTouch;

public class manager : MonoBehaviour {
    /// <summary>
    /// 0 puts current in the left slot and next in the right; 1 swaps them. Saved under the "hand"
    /// key.
    /// </summary>
    public static int hand = 0;
    /// <summary>
    /// 1 means muted; saved under the "music" key and read back in Start.
    /// </summary>
    public static int isMuted = 0;
    public Text gameOver;
    private Vector3 menuOrigin;
    private Vector3 menuPosition = new Vector3(3.9f, -3.1f, 90);
    public Text currentScore;
    public Text bestScore;
    public static GameObject current;
    public static GameObject next;
    /// <summary>
    /// Piece prefabs. chooseType never returns the last index, and init draws index 8 separately
    /// with its own odds.
    /// </summary>
    public GameObject[] type;
    /// <summary>
    /// chooseColor returns 0 to 3, so only the first four sprites are ever used.
    /// </summary>
    public Sprite[] color;
    /// <summary>
    /// next's full-size localScale, saved before the preview is shrunk so init can restore it when
    /// that piece becomes current.
    /// </summary>
    private Vector3 scale;

    public Sprite leftHand;
    public Sprite rightHand;
    public Sprite music;
    public Sprite noMusic;

    public Image musicControl;
    public Image menu;
    public Image targetMenu;
    public Image handDirection;
    public Image rect;
    public static Vector3 left = new Vector3(1.12f, -1.5f, -1);
    public static Vector3 right = new Vector3(3.12f, -1.5f, -1);
    public static Vector3 currentPosition;
    public static Vector3 nextPosition;

    public AudioClip[] audioClip;
    /// <summary>
    /// Set by any clear in oneStep; it picks the sound and is reset at the end of that call.
    /// </summary>
    private bool isDeleted;

    public void close() {
        Application.Quit();
    }

    public void openMenu() {
        // Toggles by comparing against the position cached in Start. Mid-tween the menu is at
        // neither end, so a second tap sends it back to the origin.
        if (menu.transform.position == menuOrigin) {
            menu.transform.DOMove(targetMenu.transform.position, 0.5f);
        } else {
            menu.transform.DOMove(menuOrigin, 0.5f);
        }
    }

    /// <summary>
    /// Treats each empty cell as an anchor and tries every orientation of current's shape there. It
    /// returns false at the first fit and true only when no anchor fits; a tag not listed below
    /// never fits, so it also yields true.
    /// </summary>
    public bool isOver() {
        for (int i = 0; i < 9; ++i) {
            for (int j = 0; j < 9; ++j) {
                if (grid.Grid[i, j] == null) {
                    if (current.tag == "dot") {
                        return false;
                    }
                    if (current.tag == "i2") {
                        if (i + 1 < 9 && grid.Grid[i + 1, j] == null) {
                            return false;
                        } else if (j + 1 < 9 && grid.Grid[i, j + 1] == null) {
                            return false;
                        }
                    }
                    if (current.tag == "i3") {
                        // A straight piece is tried downward along i and then along j. For
                        // example, i3 at i = 7 fails i + 2 < 9, so only the j direction is
                        // checked.
                        if (i + 2 < 9 && grid.Grid[i + 1, j] == null && grid.Grid[i + 2, j] == null) {
                            return false;
                        } else if (j + 2 < 9 && grid.Grid[i, j + 1] == null && grid.Grid[i, j + 2] == null) {
                            return false;
                        }
                    }
                    if (current.tag == "i4") {
                        if (i + 3 < 9 && grid.Grid[i + 1, j] == null && grid.Grid[i + 2, j] == null && grid.Grid[i + 3, j] == null) {
                            return false;
                        } else if (j + 3 < 9 && grid.Grid[i, j + 1] == null && grid.Grid[i, j + 2] == null && grid.Grid[i, j + 3] == null) {
                            return false;
                        }
                    }
                    if (current.tag == "c") {
                        // Corner piece: the anchor plus one neighbor on each axis, in four
                        // orientations.
                        if (i + 1 < 9 && j + 1 < 9 && grid.Grid[i + 1, j] == null && grid.Grid[i, j + 1] == null) {
                            return false;
                        } else if (i + 1 < 9 && j - 1 > -1 && grid.Grid[i + 1, j] == null && grid.Grid[i, j - 1] == null) {
                            return false;
                        } else if (i - 1 > -1 && j - 1 > -1 && grid.Grid[i - 1, j] == null && grid.Grid[i, j - 1] == null) {
                            return false;
                        } else if (i - 1 > -1 && j + 1 < 9 && grid.Grid[i - 1, j] == null && grid.Grid[i, j + 1] == null) {
                            return false;
                        }
                    }
                    if (current.tag == "o") {
                        // 2x2 square, with the anchor tried as each of its four corners.
                        if (i + 1 < 9 && j + 1 < 9 && grid.Grid[i + 1, j] == null && grid.Grid[i, j + 1] == null && grid.Grid[i + 1, j + 1] == null) {
                            return false;
                        } else if (i + 1 < 9 && j - 1 > -1 && grid.Grid[i + 1, j] == null && grid.Grid[i, j - 1] == null && grid.Grid[i + 1, j - 1] == null) {
                            return false;
                        } else if (i - 1 > -1 && j + 1 < 9 && grid.Grid[i - 1, j] == null && grid.Grid[i, j + 1] == null && grid.Grid[i - 1, j + 1] == null) {
                            return false;
                        } else if (i - 1 > -1 && j - 1 > -1 && grid.Grid[i - 1, j] == null && grid.Grid[i, j - 1] == null && grid.Grid[i - 1, j - 1] == null) {
                            return false;
                        }
                    }
                    if (current.tag == "l") {
                        // The anchor plus three cells in a line offset by one row or column, tried
                        // in four rotations; j below is the mirrored set.
                        if (i - 1 > -1 && j + 2 < 9 && grid.Grid[i - 1, j] == null && grid.Grid[i - 1, j + 1] == null && grid.Grid[i - 1, j + 2] == null) {
                            return false;
                        } else if (i + 1 < 9 && j - 2 > -1 && grid.Grid[i + 1, j] == null && grid.Grid[i + 1, j - 1] == null && grid.Grid[i + 1, j - 2] == null) {
                            return false;
                        } else if (i - 2 > -1 && j - 1 > -1 && grid.Grid[i - 2, j - 1] == null && grid.Grid[i - 1, j - 1] == null && grid.Grid[i, j - 1] == null) {
                            return false;
                        } else if (i + 2 < 9 && j + 1 < 9 && grid.Grid[i + 2, j + 1] == null && grid.Grid[i + 1, j + 1] == null && grid.Grid[i, j + 1] == null) {
                            return false;
                        }
                    }
                    if (current.tag == "j") {
                        if (i + 1 < 9 && j + 2 < 9 && grid.Grid[i + 1, j] == null && grid.Grid[i + 1, j + 1] == null && grid.Grid[i + 1, j + 2] == null) {
                            return false;
                        } else if (i - 1 > -1 && j - 2 > -1 && grid.Grid[i - 1, j] == null && grid.Grid[i - 1, j - 1] == null && grid.Grid[i - 1, j - 2] == null) {
                            return false;
                        } else if (i - 2 > -1 && j + 1 < 9 && grid.Grid[i - 2, j + 1] == null && grid.Grid[i - 1, j + 1] == null && grid.Grid[i, j + 1] == null) {
                            return false;
                        } else if (i + 2 < 9 && j - 1 > -1 && grid.Grid[i + 2, j - 1] == null && grid.Grid[i + 1, j - 1] == null && grid.Grid[i, j - 1] == null) {
                            return false;
                        }
                    }
                    if (current.tag == "t") {
                        // The anchor plus a line of three cells centered beside it, on each of its
                        // four sides.
                        if (i + 1 < 9 && i - 1 > -1 && j + 1 < 9 && grid.Grid[i - 1, j + 1] == null && grid.Grid[i + 1, j + 1] == null && grid.Grid[i, j + 1] == null) {
                            return false;
                        } else if (i + 1 < 9 && i - 1 > -1 && j - 1 > -1 && grid.Grid[i - 1, j - 1] == null && grid.Grid[i + 1, j - 1] == null && grid.Grid[i, j - 1] == null) {
                            return false;
                        } else if (i + 1 < 9 && j - 1 > -1 && j + 1 < 9 && grid.Grid[i + 1, j] == null && grid.Grid[i + 1, j + 1] == null && grid.Grid[i + 1, j - 1] == null) {
                            return false;
                        } else if (i - 1 > -1 && j - 1 > -1 && j + 1 < 9 && grid.Grid[i - 1, j] == null && grid.Grid[i - 1, j + 1] == null && grid.Grid[i - 1, j - 1] == null) {
                            return false;
                        }
                    }
                }
            }
        }
        return true;
    }

    public void over() {
        // Both pieces are removed, which leaves nothing to drag; then the game-over text scales up
        // from whatever scale it starts at.
        Destroy(current);
        Destroy(next);
        gameOver.transform.DOScale(Vector3.one, 0.5f);
    }

    public void mute() {
        // Toggles the global AudioListener volume and saves the new state so Start can restore it
        // on the next load.
        if (isMuted == 0) {
            musicControl.sprite = noMusic;
            AudioListener.volume = 0;
            isMuted = 1;
            PlayerPrefs.SetInt("music", 1);
        } else {
            musicControl.sprite = music;
            AudioListener.volume = 1;
            isMuted = 0;
            PlayerPrefs.SetInt("music", 0);
        }
    }

    public void changeHand() {
        // The pieces are moved using the old slot positions before the statics are swapped, so
        // each piece lands in the other slot.
        current.transform.position = nextPosition;
        next.transform.position = currentPosition;
        if (hand == 1) {
            handDirection.sprite = leftHand;
            hand = 0;
            PlayerPrefs.SetInt("hand", 0);
            currentPosition = left;
            nextPosition = right;
        } else {
            handDirection.sprite = rightHand;
            hand = 1;
            PlayerPrefs.SetInt("hand", 1);
            currentPosition = right;
            nextPosition = left;
        }
    }

    public void reStart() {
        SceneManager.LoadScene("game");
    }

    private int chooseType() {
        // The int overload of Random.Range excludes its upper bound, so this yields 0 to
        // type.Length - 2.
        return Random.Range(0, type.Length - 1);
    }

    private int chooseColor() {
        return Random.Range(0, 4);
    }

    /// <summary>
    /// Must run after currentPosition and nextPosition are set. On the first call next is null, so
    /// a fresh colored piece is built for current; later calls promote the existing preview.
    /// </summary>
    public void init() {
        int index;
        if (next == null) {
            index = chooseColor();
            current = Instantiate(type[chooseType()], currentPosition, Quaternion.identity);
            foreach (SpriteRenderer cell in current.GetComponentsInChildren<SpriteRenderer>()) {
                cell.sprite = color[index];
            }
        } else {
            current = next;
            current.transform.DOMove(currentPosition, 0.5f);
            // Restores the size saved from this piece when it was created as next, before scale is
            // overwritten below.
            current.transform.DOScale(scale, 0.5f);
            current.GetComponent<QuickDrag>().enabled = true;
            foreach (QuickTouch q in current.GetComponents<QuickTouch>()) {
                q.enabled = true;
            }
        }

        // A 1-in-40 chance gives type[8]. That piece keeps its prefab sprites, since no color is
        // applied to it.
        if (Random.Range(0, 40) == 0) {
            next = Instantiate(type[8], nextPosition, Quaternion.identity);
        } else {
            next = Instantiate(type[chooseType()], nextPosition, Quaternion.identity);
            index = chooseColor();
            foreach (SpriteRenderer cell in next.GetComponentsInChildren<SpriteRenderer>()) {
                cell.sprite = color[index];
            }
        }
        scale = next.transform.localScale;
        // Shrinks the preview to two-thirds size, and input is turned off so only current can be
        // dragged or tapped.
        next.transform.localScale = scale / 1.5f;
        next.GetComponent<QuickDrag>().enabled = false;
        foreach (QuickTouch q in next.GetComponents<QuickTouch>()) {
            q.enabled = false;
        }
        // Checked right after the new current is set, so a piece that cannot be placed ends the
        // game at once.
        if (isOver()) {
            gameObject.GetComponent<AudioSource>().clip = audioClip[2];
            gameObject.GetComponent<AudioSource>().Play();
            over();
        }
    }

    public void addScore(int score) {
        // The score is kept only as UI text. For example, "12" plus 3 gives "15"; if best was
        // "14", it becomes "15" and is saved. int.Parse throws if either text is not a whole
        // number.
        currentScore.text = (int.Parse(currentScore.text) + score) + "";
        if (int.Parse(currentScore.text) > int.Parse(bestScore.text)) {
            bestScore.text = currentScore.text;
            PlayerPrefs.SetString("bestScore", bestScore.text);
        }
    }

    public void rotate() {
        current.transform.Rotate(new Vector3(0, 0, -90));
    }

    /// <summary>
    /// Waits for the 0.5 s shrink tween to finish before destroying the cell.
    /// </summary>
    public IEnumerator destroy(float t, GameObject Go) {
        yield return new WaitForSeconds(t);
        Destroy(Go);
    }

    /// <summary>
    /// Runs three passes in order: rows, 3x3 squares, then columns. Each cleared cell adds 1 to the
    /// score, so a full row or square adds 9. Cells are set to null as soon as they clear, so they
    /// cannot complete a line or square in a later pass.
    /// </summary>
    public void oneStep() {
        int x;
        int y;

        y = 0;
        while (y < 9) {
            x = 0;
            while (x < 9) {
                // Walks the row from x = 0, comparing each cell to the row's first sprite. It
                // stops at the first empty or different cell, and reaching x == 8 means all nine
                // match.
                if (grid.Grid[x, y] != null && grid.Grid[x, y].gameObject.GetComponent<SpriteRenderer>().sprite == grid.Grid[0, y].gameObject.GetComponent<SpriteRenderer>().sprite) {
                    if (x == 8) {
                        isDeleted = true;
                        for (int n = 0; n < 9; ++n) {
                            grid.Grid[n, y].DOScale(Vector3.zero, 0.5f);
                            StartCoroutine(destroy(0.5f, grid.Grid[n, y].gameObject));
                            addScore(1);
                            grid.Grid[n, y] = null;
                        }
                    }
                } else {
                    break;
                }
                ++x;
            }
            ++y;
        }

        // Anchors n and k run 0 to 6, so each 3x3 square stays inside the board. For example,
        // anchor (2,3) covers x 2 to 4 and y 3 to 5.
        for (int n = 0; n < 7; ++n) {
            for (int k = 0; k < 7; ++k) {
                x = n;
                while (x < n + 3) {
                    y = k;
                    while (y < k + 3) {
                        if (grid.Grid[x, y] == null) {
                            break;
                        }
                        if (grid.Grid[n, k] != null && grid.Grid[x, y].gameObject.GetComponent<SpriteRenderer>().sprite != grid.Grid[n, k].gameObject.GetComponent<SpriteRenderer>().sprite) {
                            break;
                        }
                        if (x == n + 2 && y == k + 2) {
                            isDeleted = true;
                            for (int m = n; m < n + 3; ++m) {
                                for (int l = k; l < k + 3; ++l) {
                                    grid.Grid[m, l].DOScale(Vector3.zero, 0.5f);
                                    StartCoroutine(destroy(0.5f, grid.Grid[m, l].gameObject));
                                    addScore(1);
                                    grid.Grid[m, l] = null;
                                }
                            }
                        }
                        ++y;
                    }
                    
                    // Stops scanning this square's columns when the inner loop ran off the end and
                    // the square was just cleared, or when it stopped on an empty or differently
                    // colored cell.
                    if (y == k + 3 && grid.Grid[x, y - 1] == null || y < k + 3 && grid.Grid[x, y] == null || y < k + 3 && grid.Grid[x, y] != null && grid.Grid[n, k] != null && grid.Grid[x, y].gameObject.GetComponent<SpriteRenderer>().sprite != grid.Grid[n, k].gameObject.GetComponent<SpriteRenderer>().sprite) {
                        break;
                    }
                    ++x;
                }
            }
        }

        x = 0;
        while (x < 9) {
            y = 0;
            while (y < 9) {
                // Same scan as the row pass, but down a column, compared with grid.Grid[x, 0].
                if (grid.Grid[x, y] != null && grid.Grid[x, y].gameObject.GetComponent<SpriteRenderer>().sprite == grid.Grid[x, 0].gameObject.GetComponent<SpriteRenderer>().sprite) {
                    if (y == 8) {
                        isDeleted = true;
                        for (int n = 0; n < 9; ++n) {
                            grid.Grid[x, n].DOScale(Vector3.zero, 0.5f);
                            StartCoroutine(destroy(0.5f, grid.Grid[x, n].gameObject));
                            addScore(1);
                            grid.Grid[x, n] = null;
                        }
                    }
                } else {
                    break;
                }
                ++y;
            }
            ++x;
        }
        // Clip 0 plays after a clear and clip 1 otherwise. init uses clip 2 for game over and
        // error uses clip 3.
        if (isDeleted) {
            gameObject.GetComponent<AudioSource>().clip = audioClip[0];
        } else {
            gameObject.GetComponent<AudioSource>().clip = audioClip[1];
        }
        gameObject.GetComponent<AudioSource>().Play();
        isDeleted = false;
    }

    public void error() {
        gameObject.GetComponent<AudioSource>().clip = audioClip[3];
        gameObject.GetComponent<AudioSource>().Play();
    }

    void Start() {
        // Cached before any tween so openMenu can tell whether the menu is at its origin.
        menuOrigin = menu.transform.position;
        bestScore.text = PlayerPrefs.GetString("bestScore", "0");
        isMuted = PlayerPrefs.GetInt("music", 0);
        hand = PlayerPrefs.GetInt("hand", 0);
        // The statics survive a scene reload, but they are reassigned here from PlayerPrefs each
        // time.
        if (hand == 0) {
            handDirection.sprite = leftHand;
            currentPosition = left;
            nextPosition = right;
        } else {
            handDirection.sprite = rightHand;
            currentPosition = right;
            nextPosition = left;
        }
        if (isMuted == 1) {
            musicControl.sprite = noMusic;
            AudioListener.volume = 0;
        } else {
            musicControl.sprite = music;
            AudioListener.volume = 1;
        }
        init();
    }
}

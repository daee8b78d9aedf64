using UnityEngine;
using HedgehogTeam.EasyTouch;

/// <summary>
/// The board, and the piece component that answers a drop. Grid holds the cells that have landed,
/// indexed [x, y] with x across and y up. Every piece prefab carries this component.
/// </summary>
public class grid : MonoBehaviour {
    public static Transform[,] Grid = new Transform[9, 9];
    /// <summary>
    /// The world position of board cell 0,0 and the size of a cell. The board lies above the two
    /// piece places, manager.left and manager.right.
    /// </summary>
    public static Vector3 origin = new Vector3(0.12f, 0.5f, -1);
    public static float size = 0.5f;

    /// <summary>
    /// Sent by the piece's QuickDrag when it is let go. The piece lands when every cell lies over an
    /// empty board cell, and otherwise goes back to currentPosition with the error sound.
    /// </summary>
    void OnDragEnd() {
        manager game = FindObjectOfType<manager>();
        SpriteRenderer[] cells = GetComponentsInChildren<SpriteRenderer>();
        int[] x = new int[cells.Length];
        int[] y = new int[cells.Length];
        for (int n = 0; n < cells.Length; ++n) {
            Vector3 p = (cells[n].transform.position - origin) / size;
            x[n] = Mathf.RoundToInt(p.x);
            y[n] = Mathf.RoundToInt(p.y);
            if (x[n] < 0 || x[n] > 8 || y[n] < 0 || y[n] > 8 || Grid[x[n], y[n]] != null) {
                transform.position = manager.currentPosition;
                game.error();
                return;
            }
        }
        // The piece snaps so that its cells sit on the board cells under them.
        transform.position += origin + new Vector3(x[0], y[0], 0) * size - cells[0].transform.position;
        for (int n = 0; n < cells.Length; ++n) {
            Grid[x[n], y[n]] = cells[n].transform;
        }
        GetComponent<QuickDrag>().enabled = false;
        foreach (QuickTouch q in GetComponents<QuickTouch>()) {
            q.enabled = false;
        }
        // The clears run before init, so that its game-over check sees the board after them.
        game.oneStep();
        game.init();
    }
}

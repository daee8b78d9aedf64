/*
 * Shows a first sprite, switches to a second on tap, and on the next tap starts the game and saves
 * a flag so Awake skips this screen on later launches.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class start : MonoBehaviour {
    public Sprite[] sprites;

    void Awake() {
        if (PlayerPrefs.GetInt("start", 0) == 1) {
            SceneManager.LoadScene("game");
        }
    }

    public void touch() {
        if (gameObject.GetComponent<SpriteRenderer>().sprite == sprites[0]) {
            gameObject.GetComponent<SpriteRenderer>().sprite = sprites[1];
        } else {
            SceneManager.LoadScene("game");
            PlayerPrefs.SetInt("start", 1);
        }
    }
}

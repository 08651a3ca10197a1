/*
 * Shows one buff's bonus percentage and time left, and animates in or out as the buff starts or
 * runs out. UpdateData takes the expiry from a BuffStatus and toggles visibility. Update then
 * counts down against the estimated server time each frame and hides the display once the expiry
 * passes.
 */
using UnityEngine;
using DG.Tweening;

public class BuffDisplay : MonoBehaviour {

    bool visible;
    int expiry;

    /// <summary>
    /// Awake resets this to false, so set it after Awake. True makes show and hide scale the
    /// display; false makes them slide it.
    /// </summary>
    public bool enemy;

    tk2dTextMesh multiplierText;
    tk2dTextMesh timerText;

	// Use this for initialization
	void Awake () {
        visible = false;
        enemy = false;
        expiry = 0;
        multiplierText = transform.Find("text").GetComponent<tk2dTextMesh>();
        timerText = transform.Find("timer_text").GetComponent<tk2dTextMesh>();
    }
	
	// Update is called once per frame
	void Update () {
        if (visible)
        {
            // update timer
            float delta = ((float)expiry - GameState.Instance.EstimatedServerTime);

            if (delta >= 0)
            {
                // Only the largest nonzero unit is shown: 3725 s gives "1h" and 125 s gives "2m".
                // Seconds are rounded, so 59.6 s shows "60s".
                int hours = Mathf.FloorToInt(delta / 3600);
                int minutes = Mathf.FloorToInt((delta - (hours * 3600)) / 60);
                int seconds = Mathf.RoundToInt(delta - (hours * 3600) - (minutes * 60));

                if (hours > 0)
                {                    
                    timerText.text = string.Format("{0}h", hours);
                }
                else if (minutes > 0)
                {                    
                    timerText.text = string.Format("{0}m", minutes);
                }
                else
                {                    
                    timerText.text = string.Format("{0}s", seconds);
                }
            }
            else
            {
                expiry = 0;
                Hide();
            }
        }
	}    

    public void UpdateData(BuffStatus data) {		
        if (data == null) {
            return;
        }

        int delta = data.expirationTime - GameState.Instance.EstimatedServerTime;

        expiry = data.expirationTime;

        if ((!visible) && (delta > 0)) {
            Show();
        } else if (visible && (delta <= 0)) {
            Hide();
        }
               
        // A multiplier of 1.25 shows "+25%".
        multiplierText.text = string.Format("+{0}%", Mathf.RoundToInt((data.value - 1.0f) * 100));
    }

    void Hide() {
        if (visible) {
            visible = false;
            if (enemy) {
                transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.OutExpo);
            } else {
                // Slides to a local x of 5 to hide and back to 0 to show, keeping y.
                transform.DOLocalMove(new Vector3(5.0f, transform.localPosition.y), 0.5f).SetEase(Ease.OutExpo);
            }
        }
    }

    void Show() {
        if (!visible) {
            visible = true;
            if (enemy) {
                transform.DOScale(new Vector3(0.7f, 0.7f), 0.5f).SetEase(Ease.OutExpo);
            } else {
                transform.DOLocalMove(new Vector3(0, transform.localPosition.y), 0.5f).SetEase(Ease.OutExpo);
            }
        }
    }

}

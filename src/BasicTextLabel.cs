/*
 * Shows a string on a required "Front" text mesh and, when present, on a "Back" text mesh, keeping
 * both in step for text, alignment, alpha, scale and visibility. Numbers can be counted toward a
 * target with HOTween, which drives the public `value` field and rewrites the text on each update.
 * Update also runs an optional per-frame alpha blink.
 */
using UnityEngine;
using Holoville.HOTween;

public class BasicTextLabel : MonoBehaviour {
    public tk2dTextMesh FrontText;
    public tk2dTextMesh BackText;

    /// <summary>
    /// Used only by the blink in Update; a delta of zero turns blinking off.
    /// </summary>
    public float blinkAlpha;
    public float blinkAlphaDelta;

    /// <summary>
    /// Last target passed to TweenToValue; starts at 0.
    /// </summary>
    int targetValue;
    public int value;

    void Awake() {
        FrontText = transform.Find("Front").GetComponent<tk2dTextMesh>();
        if (transform.Find("Back")) {
            BackText = transform.Find("Back").GetComponent<tk2dTextMesh>();
        }
    }

    public void UpdateText(string value, string frontFormat = null) {
        if (frontFormat != null) {
            // Turns each literal backslash-n pair into a real newline. The format prefix goes only
            // on the front mesh, and the back mesh gets the bare value. A mesh is committed only
            // when its text changes.
            var newFrontText = (frontFormat + value).Replace(@"\n", "\n");
            if (FrontText.text != newFrontText) {
                FrontText.text = newFrontText;
                FrontText.Commit();
            }
        }
        else {
            var newFrontText = value.Replace(@"\n", "\n");
            if (newFrontText != FrontText.text) {
                FrontText.text = newFrontText;
                FrontText.Commit();
            }
        }

        if (BackText) {
            var newBackText = value.Replace(@"\n", "\n");
            if (BackText.text != newBackText) {
                BackText.text = newBackText;
                BackText.Commit();
            }
        }
    }

    /// <summary>
    /// Tween event callback: the first of the event's parameters becomes the text.
    /// </summary>
    public void UpdateText(TweenEvent data) {
        this.UpdateText(((object[])data.parms)[0].ToString());
    }

    public void UpdateTextToTargetValue() {
        this.UpdateText(this.value.ToString());
    }

    public void ChangeAlignment(TextAnchor alignment) {
        this.FrontText.anchor = alignment;
        if (BackText) {
            this.BackText.anchor = alignment;
        }
    }

    public void TweenToValue(int targetValue, float duration, float delay = 0) {
        // A repeat call with the same target does nothing, and so does a first call with 0. The
        // start value is parsed from the front text and falls back to 0 when it is not an integer,
        // so text "120" with target 200 counts from 120 up to 200 over `duration`.
        if (this.targetValue != targetValue) {
            int parsedValue;
            int.TryParse(this.FrontText.text, out parsedValue);
            this.value = parsedValue;
            this.targetValue = targetValue;
            // HOTween finds the field by the name "value", so renaming that field stops the count.
            HOTween.To(this, duration, new TweenParms().Prop("value", targetValue).Delay(delay).OnUpdate(this.UpdateTextToTargetValue));
        }
    }

    public void FadeIn(float time, float Delay) {
        var frontColor = FrontText.color;
        // Alpha is zeroed first so the fade always starts from invisible. Both fades run on
        // unscaled time and still play while Time.timeScale is 0.
        frontColor.a = 0;
        FrontText.color = frontColor;

        HOTween.To(FrontText, time, new TweenParms().Prop("color", new Color(frontColor.r, frontColor.g, frontColor.b, 1)).Delay(Delay).UpdateType(UpdateType.TimeScaleIndependentUpdate));
        if (BackText) {
            var backColor = BackText.color;
            backColor.a = 0;
            BackText.color = backColor;

            HOTween.To(BackText, time, new TweenParms().Prop("color", new Color(backColor.r, backColor.g, backColor.b, 1)).Delay(Delay).UpdateType(UpdateType.TimeScaleIndependentUpdate));
        }
    }

    public void FadeOut(float time, float Delay) {
        // Fades from the current alpha.
        HOTween.To(FrontText, time, new TweenParms().Prop("color", new Color(FrontText.color.r, FrontText.color.g, FrontText.color.b, 0)).Delay(Delay).UpdateType(UpdateType.TimeScaleIndependentUpdate));
        if (BackText) {
            HOTween.To(BackText, time, new TweenParms().Prop("color", new Color(BackText.color.r, BackText.color.g, BackText.color.b, 0)).Delay(Delay).UpdateType(UpdateType.TimeScaleIndependentUpdate));
        }
    }

    public void SetAlpha(float alpha) {
        FrontText.color = new Color(FrontText.color.r, FrontText.color.g, FrontText.color.b, alpha);
        if (BackText) {
            BackText.color = new Color(BackText.color.r, BackText.color.g, BackText.color.b, alpha);
        }
    }

    public void SetColor(Color? frontColor, Color? backColor = null, Color? frontColorGradientBottom = null) {
        if (frontColor != null) {
            FrontText.color = frontColor.Value;
            // The second colour is the gradient's bottom; without one it matches the top, so the
            // text is flat. A null front colour leaves the front unchanged, and the back colour
            // applies only when a back mesh exists.
            if (frontColorGradientBottom != null) {
                FrontText.color2 = frontColorGradientBottom.Value;
            }
            else {
                FrontText.color2 = frontColor.Value;
            }
        }
        if (BackText != null && backColor != null) {
            BackText.color = backColor.Value;
        }
    }

    public void SetScale(float scale) {
        FrontText.scale = scale * Vector3.one;
        if (BackText != null) {
            BackText.scale = scale * Vector3.one;
        }
    }

    void Update() {
        // Alpha moves by the delta each frame and reverses at or past 0 and 1, so a speed of 0.005
        // takes 200 frames per sweep. It can overshoot either bound by up to one step.
        if (blinkAlphaDelta != 0) {
            blinkAlpha += blinkAlphaDelta;
            if (blinkAlpha >= 1 || blinkAlpha <= 0) {
                blinkAlphaDelta *= -1;
            }
            SetAlpha(blinkAlpha);
        }
    }

    public void Hide() {
        // Only the renderers are switched off; the text and any running tweens carry on.
        FrontText.GetComponent<Renderer>().enabled = false;
        if (BackText) {
            BackText.GetComponent<Renderer>().enabled = false;
        }
    }

    public void Show() {
        FrontText.GetComponent<Renderer>().enabled = true;
        if (BackText) {
            BackText.GetComponent<Renderer>().enabled = true;
        }
    }

    public void Blink(float speed = 0.005f) {
        // Blink(0) stops the blink and leaves the alpha where it was.
        blinkAlphaDelta = speed;
    }
}

using UnityEngine;
using TMPro;

// Uses LeanTween - requires callback, fire off of event
public class TextRoll : MonoBehaviour
{
    public TextMeshProUGUI ResourceValue;       // TMP for showing totals
    public string Suffix = string.Empty;
    public string Prefix = string.Empty;
    /// <summary>
    /// -1 marks "no value yet"; a real roll value of -1 is indistinguishable from unset.
    /// </summary>
    private float mPreviousValue = -1.0f;
    /// <summary>
    /// Only ever -1 here, so the "value/limit" formats are never taken by the code shown.
    /// </summary>
    private float mPreviousLimit = -1.0f;
    private float mRollSpeed = 1.0f;
    private int mTweenId = -1;

    // Start/End of our roll
    public int StartRollValue;                  // The value that we're starting to roll from
    public int TargetRollValue;                 // The value that we'll complete the roll at
    /// <summary>
    /// -1 means no target; UpdateValue treats it as "always start a roll" even when the new value
    /// matches.
    /// </summary>
    private float mTargetValue = -1.0f;         // The value where we currently want to be &
    private bool mStarted;                      //  have we started the roll?
    public bool Finished;                       // Did the roll finish out naturally?
    private bool mAllowInteraction = true;

    // For external access 
    public bool AllowInteraction { get { return mAllowInteraction; } set { mAllowInteraction = value; } }

    private System.Action mCompleteCallback;

    // Set up our reference values
    private void Start()
    {
        // Falls back to a TMP on the same object; text writes elsewhere still check or assume this
        // is set.
        if(ResourceValue == null)
        {
            ResourceValue = this.GetComponent<TextMeshProUGUI>();
        }
    }

    // Just here to update the text roll input
    private void Update()
    {
        // Writes the last tweened value every frame until the target is reached, duplicating
        // UpdateTween's text.
        if(mStarted && mPreviousValue != mTargetValue && ResourceValue != null)
        {
            ResourceValue.text = Prefix + ((int)mPreviousValue) + Suffix;
        }
    }

    // Reset our roll, putting us back to 0
    public void Reset()
    {
        mStarted = false;
        Finished = false;
        mTargetValue = -1.0f;
        // Clears the text but leaves mPreviousValue, so the next StartRoll() still overwrites it
        // from StartRollValue.
        ResourceValue.SetText(string.Empty);
    }

    // Finish out our tween
    private void FinishTween()
    {
        // Snaps to the target so a roll cut short still ends on the exact value.
        mPreviousValue = mTargetValue;
        if(mPreviousLimit != -1.0f)
        {
            // Limit format drops Prefix and Suffix, unlike the same branch in UpdateTween.
            ResourceValue.text = ((int)mPreviousValue) + "/" + ((int)mPreviousLimit);
        }
        else
        {
            ResourceValue.text = Prefix + ((int)mPreviousValue) + Suffix;
        }

        Finished = true;

        // The callback stays set after firing, so a later roll without one (StartRoll()) calls it
        // again.
        if (mCompleteCallback != null)
        {
            mCompleteCallback();
        }
    }

    // We can set ourselves as finished at any point, giving the target value
    // This is useful for when we're loading our data, but we still want to do a roll
    // when everything has already cached and is available to us
    public void SetFinished(int value)
    {
        // Skips the tween entirely; the text jumps straight to value and Finished becomes true.
        mTargetValue = value;
        FinishTween();
    }

    // On each tween update, update our visual feed of the tween update
    private void UpdateTween(float value)
    {
        mPreviousValue = value;
        if (mPreviousLimit != -1.0f)
        {
            ResourceValue.text = Prefix + ((int)mPreviousValue) + "/" + ((int)mPreviousLimit);
        }
        else
        {
            ResourceValue.text = Prefix + ((int)mPreviousValue) + Suffix;
        }
    }

    // Using the start/end, start our tween, first setting the latest roll value
    public void StartRoll()
    {
        mStarted = true;
        // Tween starts from StartRollValue, not from whatever is currently displayed.
        mPreviousValue = StartRollValue;
        UpdateValue(TargetRollValue);
    }

    // Sometimes we just want to set a totals roll
    // Auto-start the roll, this is always what we want
    public void StartRoll(int start, int end, System.Action completeCallback = null)
    {
        StartRollValue = start;
        TargetRollValue = end;
        mStarted = true;
        // Replaces any earlier callback, including with null.
        mCompleteCallback = completeCallback;
        mPreviousValue = StartRollValue;
        UpdateValue(TargetRollValue);
    }

    // Update our current value, starting a tween if needed
    private void UpdateValue(int newValue, bool force_ = false)
    {
        // Same target as last time finishes immediately instead of re-rolling; e.g. rolling 0 to
        // 50 twice only animates the first time.
        if  ((newValue != mTargetValue) || (mTargetValue == -1))
        {
            // If we're forcing a new value, don't roll 
            if(force_)
            {
                mPreviousValue = newValue;
            }
            else
            {
                // Each call cancels the previous roll tween before adding a new one.
                if (mTweenId != -1)
                {
                    LeanTween.cancel(gameObject, mTweenId);
                }
                LTDescr tween = LeanTween.value(gameObject, mPreviousValue, newValue, mRollSpeed).setOnUpdate(UpdateTween);
                tween.onComplete += FinishTween;
                mTweenId = tween.id;
            }
            
            mTargetValue = newValue;    // We're rolling to this target

            if (ResourceValue != null && force_)
            {
                // Forced values only show when forced; the tween path writes text from UpdateTween
                // instead.
                ResourceValue.text = Prefix + newValue + Suffix;
            }
        }
        else
        {
            FinishTween();
        } 
    }

}

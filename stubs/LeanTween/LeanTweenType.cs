// Stand-in for LeanTween's LeanTweenType: the easing curves the game's tweens name.

/// <summary>
/// The easing curve of a tween; notUsed and linear both run at constant speed.
/// </summary>
public enum LeanTweenType
{
    notUsed,
    linear,
    easeInQuad,
    easeOutQuad,
    easeInOutQuad,
    easeOutCubic,
    easeInQuart,
    easeOutQuart,
    easeInOutQuart,
    easeOutQuint,
    easeInSine,
    easeOutSine,
    easeInOutExpo,
    easeInCirc,
    easeOutCirc,
    easeInOutCirc,
    easeInBounce,
    easeOutBounce,
    easeInBack,
    easeOutBack,
    easeInOutBack,
    easeInOutElastic,
    easeSpring,
}

/// <summary>
/// Defines which children or clips an audio item spawns.
/// </summary>
public enum AudioPickSubItemMode
{
    // Do not use this when in the editor, only in code
    Disabled,

    // Use one of the children or clips, full random
    Random,
    // Use one of the children or clips, remember last spawned one and reject that one if needed (thus never same one twice)
    RandomNotSameTwice,
    // Use one of the children or clips, run sequentially from start to finish
    Sequence,
    // Use one of the children or clips, run sequentially from a random start point
    SequenceWithRandomStart,
    // Use ALL children or clips at the same time
    AllSimultaneously,
    // Use TWO of the children or clips at the same time
    TwoSimultaneously,
    // Use 1-N children or clips, sequentially and play the last one on a loop
    StartLoopSequenceWithFirst,
    // Behaves like RandomNotSameTwice, 50% of the time it selects the child with an even index, 50% of the time an odd index
    RandomNotSameTwiceOddsEvens,
}

/// <summary>
/// AudioSubItem can contain BFAudioClips or BFAudioItems
/// </summary>
public enum AudioSubItemType
{
    // This sub-item has a list of BFAudioClips
    Clip,
    // This sub-item has a list of BFAudioItems
    Item,
}

using System;

/// <summary>
/// The phonemes a lip-sync event reacts to, combined as flags. No file names a phoneme, so none is
/// listed here.
/// </summary>
[Flags]
public enum PhonemeFlag
{
}

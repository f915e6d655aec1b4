// Stand-in for RimWorld's Verse.Sound namespace so the mod builds and runs here: sounds are recorded, not played.
using System.Collections.Generic;

namespace Verse.Sound;

public static class SoundStarter
{
    public static List<(SoundDef sound, TargetInfo where)> played = new();

    public static void PlayOneShot(this SoundDef soundDef, TargetInfo info) => played.Add((soundDef, info));
}

/*
 * Lists def references that RimWorld's DefOf system binds by field name: eleven ball mote colours
 * and the ballpit building. The static constructor runs DefOfHelper's check against use before
 * binding.
 */
using RimWorld;
using Verse;

namespace RecreationalBallpit
{
    [DefOf]
    public class MyBalls
    {
        public static ThingDef Mote_BallBlue;
        public static ThingDef Mote_BallCyan;
        public static ThingDef Mote_BallDark;
        public static ThingDef Mote_BallOrange;
        public static ThingDef Mote_BallGreen;
        public static ThingDef Mote_BallMagenta;
        public static ThingDef Mote_BallPink;
        public static ThingDef Mote_BallPurple;
        public static ThingDef Mote_BallRed;
        public static ThingDef Mote_BallWhite;
        public static ThingDef Mote_BallYellow;
        public static ThingDef BuildingRecBallpit;

        static MyBalls()
        {
            DefOfHelper.EnsureInitializedInCtor(typeof(MyBalls));
        }
    }
}

/*
 * Identifies a slide by its tray and slide numbers. Equality needs both numbers to match, and the
 * ordering operators compare trays first and look at slides only when the trays are equal. Empty
 * stands for no slide.
 */
namespace RENVATRA.Controls
{
    public struct SlideIndex
    {
        /// <summary>
        /// Holds tray -1 and slide -1 once the static constructor runs, unlike default(SlideIndex),
        /// which is tray 0 and slide 0.
        /// </summary>
        public static SlideIndex Empty;
        public int tray, slide;

        static SlideIndex()
        {
            Empty = new SlideIndex();
            Empty.tray = Empty.slide = -1;
        }
        public SlideIndex(int tray, int slide)
        {
            this.tray = tray;
            this.slide = slide;
        }
        public override bool Equals(object that)
        {
            return that is SlideIndex && Equals((SlideIndex)that);
        }
        public bool Equals(SlideIndex that)
        {
            return (tray == that.tray && slide == that.slide);
        }
        public override int GetHashCode()
        {
            // Swapped pairs such as 1,2 and 2,1 both hash to 3; Equals still tells them apart.
            return tray.GetHashCode() ^ slide.GetHashCode();
        }
        public override string ToString()
        {
            // Tray 2, slide 5 gives "2_5"; Empty gives "-1_-1".
            return tray + "_" + slide;
        }
        public static bool operator <  (SlideIndex index1, SlideIndex index2)
        {
            // The tray decides first: 1,9 < 2,0 is true because 1 < 2, whatever the slides are.
            if (index1.tray  < index2.tray) return true;
            if (index1.tray == index2.tray && index1.slide  < index2.slide) return true;
            return false;
        }
        public static bool operator >  (SlideIndex index1, SlideIndex index2)
        {
            if (index1.tray  > index2.tray) return true;
            if (index1.tray == index2.tray && index1.slide  > index2.slide) return true;
            return false;
        }
        public static bool operator <= (SlideIndex index1, SlideIndex index2)
        {
            if (index1.tray  < index2.tray) return true;
            // Unlike <, two equal indexes return true here through the slide test.
            if (index1.tray == index2.tray && index1.slide <= index2.slide) return true;
            return false;
        }
        public static bool operator >= (SlideIndex index1, SlideIndex index2)
        {
            if (index1.tray  > index2.tray) return true;
            if (index1.tray == index2.tray && index1.slide >= index2.slide) return true;
            return false;
        }
        public static bool operator == (SlideIndex index1, SlideIndex index2)
        {
            return (index1.tray == index2.tray && index1.slide == index2.slide);
        }
        public static bool operator != (SlideIndex index1, SlideIndex index2)
        {
            return (index1.tray != index2.tray || index1.slide != index2.slide);
        }
    }
}

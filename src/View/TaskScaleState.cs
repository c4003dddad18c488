/*
 * Holds one scale setting for task display: area, sticker and font sizes fixed at construction,
 * plus two public flags, CanMin and CanMax, that start true and can be changed later.
 */
namespace ScrumBoard.View
{
    public class TaskScaleState
    {
        public TaskScaleState(int areaSize, int stickerSize, int fontSize)
        {
            AreaSize = areaSize;
            StickerSize = stickerSize;
            FontSize = fontSize;

            // Both flags begin as true, and only their public setters can clear them after
            // construction.
            CanMin = true;
            CanMax = true;
        }

        public int AreaSize
        {
            get;
            private set;        // nur setzbar im Konstruktor
        }

        public int StickerSize
        {
            get;
            private set;        // nur setzbar im Konstruktor
        }

        public int FontSize
        {
            get;
            private set;        // nur setzbar im Konstruktor
        }

        public bool CanMin
        {
            get ;
            set ;
        }

        public bool CanMax
        {
            get;
            set;
        }

    }
}

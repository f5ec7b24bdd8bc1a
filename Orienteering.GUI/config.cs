/*
 * Holds program-wide drawing settings as static state: sizes, zoom, mode, and the pen, font and
 * brush chosen by the current styles. Lengths are stored raw, and each getter scales them by Dpi
 * divided by 10000 (FontSize by Dpi over 72), so changing Dpi rescales all of them at once.
 */
using System.Drawing;

namespace Orienteering.GUI {
    public static class Config {
        public static double MapScale {
            get { return mapScale; }
            set { mapScale = value; }
        }
        /// <summary>
        /// Returns a new brush on each call, in the color of the current style's pen.
        /// </summary>
        public static SolidBrush Brush{
            get { return new SolidBrush(pen[(int) style].Color); }
        }

        public static Font Font {
            get { return font[(int) fstyle]; }
        }

        static double lineWidth = 200.0;
        static double radius = 900.0;
        static double numberOffset = 1200.0;
        static double offset = 600.0;
        static double start = 500.0;

        static double zoom = 1.0;
        static double zoomFactor = 1.5;

        /// <summary>
        /// Computed once from the initial radius, 900 * 0.75 = 675, and it must be declared after
        /// radius for that; later Radius changes do not alter it.
        /// </summary>
        static double finishRadius = radius * 0.75;

        static double mapScale = 1.0;

        /// <summary>
        /// Indexed by PenStyle: Dark selects black and Light selects white.
        /// </summary>
        static Pen[] pen = {new Pen(Color.Black),new Pen(Color.White)}; // Course colors

        /// <summary>
        /// Indexed by FontStyle: Big selects size 20 and Small selects size 15.
        /// </summary>
        static Font[] font = {new Font("Arial",20),new Font("Arial",15)}; // Used for numbering control points

        static GUIMode mode = GUIMode.Start;
        static bool draw_map = false;
        static double dpi = 160;
        

        static double fontSize = 20;

        static PenStyle style = 0;
        static FontStyle fstyle = 0;

        static SolidBrush brush = new SolidBrush(Color.Green);

        public static bool DrawMap {
            get { return draw_map; }
            set { draw_map = value; }
        }

        public static GUIMode Mode {
            get { return mode; }
            set { mode = value; }
        }

        public static PenStyle Style {
            get { return style; }
            set { style = value;}
        }

        public static FontStyle FStyle {
            get { return fstyle; }
            set { fstyle = value;}
        }
        
        public static double Dpi{
            get { return dpi; }
            set { dpi = value; }
        }

        public static double LineWidth{
            // Example: the default 200 at Dpi 160 gives 160 * 200 / 10000 = 3.2.
            get { return dpi * lineWidth / 10000; }
            set { lineWidth = value; }
        }

        public static double Radius {
            // Example: the default 900 at Dpi 160 gives 14.4.
            get { return dpi * radius / 10000; }
            set { radius = value; }
        }

        public static double NumberOffset{
            get { return dpi * numberOffset / 10000; }
            set { numberOffset = value; }
        }

        public static double Offset {
            get { return dpi * offset / 10000; }
            set { offset = value; }
        }

        public static double Start {
            get { return dpi * start / 10000; }
            set { start = value; }
        }

        public static double FinishRadius {
            get { return dpi * finishRadius / 10000; }
            set { finishRadius = value; }
        }

        public static double FontSize {
            // Example: the default 20 at Dpi 160 gives 160 * 20 / 72, about 44.4.
            get { return dpi * fontSize / 72; }
            set { fontSize = value; }
        }

        public static double Zoom {
            get { return zoom; }
            // Clamped to the range 0.1 to 10, so 25 becomes 10 and 0.05 becomes 0.1.
            set { zoom = System.Math.Max(0.1,System.Math.Min(value,10));}
        }

        public static double ZoomFactor {
            get { return zoomFactor; }
            set { zoomFactor = value; }
        }

        public static Pen Pen {
            get {
                // Sets the width of the shared pen to the current LineWidth before returning it,
                // so callers get the same Pen object every time.
                pen[(int) style].Width = (float) Config.LineWidth;
                return pen[(int)style];
            }
        }
        static Cairo.Color courseColor = new Cairo.Color(0.9,0.7,0.7);
        public static Cairo.Color CourseColor {
            get { return courseColor; }
            set { courseColor = value; }
        }
        public enum GUIMode {
            Control = 1,
            Start = 0,
            Finish = 2,
            None = 3
        };

        public enum PenStyle {
            Dark, // Dark colors for non-photographed maps
            Light
        };

        public enum FontStyle {
            Big, // Bigger things for non-photographed maps
            Small
        };
    }
}

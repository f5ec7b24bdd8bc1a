/*
 * Draws orienteering course symbols and legs with either System.Drawing or Cairo on top of the
 * competition's data objects. Object wraps a data object and forwards position and number to it.
 * It places control numbers with a bisection search that keeps the text clear of the symbol, and
 * Control, Start and Finish each draw their own shape. Course turns its data objects into these
 * wrappers, draws the legs between consecutive objects trimmed at both ends, numbers each control
 * by its position in the list, and can export the Cairo drawing to PNG, PS, PDF or SVG.
 */
using System;
using System.Drawing;
using Orienteering.Competition;

namespace Orienteering.GUI {

    using Num = Int32;

    /// <summary>
    /// Angles use sine on X and cosine on Y throughout, matching Atan2(dx, dy) in Course, so angle
    /// 0 points toward increasing Y.
    /// </summary>
    public abstract class Object {
        internal Orienteering.Competition.Object data;
        public abstract void Draw(Graphics gr, double pos);
        public abstract void Draw(Cairo.Context gr, double pos);
        public Object(){}
        public Object(Orienteering.Competition.Object _data){
            data = _data;
        }       
        public Object(double _x , double _y  , int _number ) {
            X = _x;
            Y = _y;
            Number = _number;
        }
        public double X {
            set { data.X = value; }
            get { return data.X; }
        }
        public double Y {
            set { data.Y = value; }
            get { return data.Y; }
        }
        public int Number {
            set { data.Number = value; }
            get { return data.Number; }
        }

        /// <summary>
        /// Bisection on the label distance: a box of size w by h is centered med away along ang and
        /// its nearest point to the symbol center is measured. If that point is closer than
        /// NumberOffset + Radius the search moves outward, otherwise inward, and after 30 halvings
        /// the lower bound is returned. Example at Dpi 160: the search starts at 33.6 with an upper
        /// bound of 33.6 * 10 + 47 = 383.6.
        /// </summary>
        private double ComputeOffset(double ang, double w, double h){
            double offset = Config.NumberOffset + Config.Radius;
            double accuracy = offset;
            double high = offset*10+47; /* Maximum is offset length and that is around 10 millimeters 
                                                   because it will not be bigger anyway */
            for (int iter = 0 ; iter < 30; iter++){
                double med = (offset + high)/2;  
                PointF[] corners = new PointF[4];
                // The box corner with the largest X and Y; the loop below gets the other three
                // corners by subtracting w and h.
                PointF fixed_point = new PointF((float)(X + Math.Sin(ang)*med+w/2),
                                                (float)(Y + Math.Cos(ang)*med+h/2));
                double distance = med;
                for (int i = 0; i < 4; i++){
                    corners[i] = fixed_point;
                    if (i%2 == 1){
                        corners[i].X -= (float) w;
                    }
                    if (i / 2 == 1){
                        corners[i].Y -= (float) h;
                    }
                    distance = Math.Min(distance,Standard.hypot(corners[i].X-X,corners[i].Y-Y));
                }
                
                // Corners alone miss the case where the center lies between the box's left and
                // right sides, or between its top and bottom, where the nearest point is on an
                // edge; these checks add those edge distances.
                if ((fixed_point.X > (X+0.1)) && (fixed_point.X - w < X - 0.1)){ // Mid-length
                    distance = Math.Min(distance,Math.Min(Math.Abs(Y-fixed_point.Y), Math.Abs(Y-fixed_point.Y+h)));
                }
                if ((fixed_point.Y > Y+0.1) && (fixed_point.Y - h < Y -0.1)){ 
                    distance = Math.Min(distance,Math.Min(Math.Abs(X-fixed_point.X), Math.Abs(X-fixed_point.X+w)));
                }

                // Too close means the answer lies farther out, so the lower bound rises; otherwise
                // the upper bound falls.
                if (distance < accuracy){
                    offset =med;
                } else {
                    high = med;
                }
            }
            return offset;
        }

        public void DrawNumber(Graphics gr, Num num, double ang) {
            /* math to compute the offset */
            SizeF font_dim = gr.MeasureString(Convert.ToString(num),Config.Font);

            double offset = ComputeOffset(ang,font_dim.Width, font_dim.Height);
           
            // DrawString takes the top-left corner, so half the measured size is subtracted to
            // center the text on the computed point.
            double[] point = {X+Math.Sin(ang)*offset-font_dim.Width/2,Y+Math.Cos(ang)*offset-font_dim.Height/2};
            
            gr.DrawString(Convert.ToString(num),Config.Font,Config.Brush,new PointF((float)point[0],(float) point[1]));
        }

        public void DrawNumber(Cairo.Context gr, Num num, double ang){ 
            gr.SetFontSize(Config.FontSize);
            
            Cairo.TextExtents dim = gr.TextExtents(Convert.ToString(num));

            double offset = ComputeOffset(ang,dim.Width,dim.Height);

            // Cairo places text by its baseline, so half the height is added to y here instead of
            // subtracted.
            double[] point = {X+Math.Sin(ang)*offset - dim.Width/2 , Y + Math.Cos(ang)*offset + dim.Height/2};

            gr.MoveTo(point[0],point[1]);
            gr.ShowText(Convert.ToString(num));
        }
    }

    public class Control : Object {

        public Control (double _x, double _y, int _number, Stage _stage){
            data = new Orienteering.Competition.Control(_x,_y,_number,_stage.data);
        }

        public Control(Orienteering.Competition.Control data):base(data) {}

        public override void Draw(Graphics gr, double pos){
            RectangleF rec = new RectangleF((float)(X -Config.Radius),(float)(Y -Config.Radius), (float)(2*Config.Radius), (float)(2*Config.Radius));
            gr.DrawEllipse(Config.Pen,rec);
        }

        public override void Draw(Cairo.Context gr, double pos) {
            // Moving to the arc's start point first keeps Cairo from joining the circle to the
            // previous point with a line.
            gr.MoveTo(X+Config.Radius,Y);
            gr.Arc(X,Y,Config.Radius,0,2*Math.PI);
        }
    }

    public class Start : Object {
        public Start (double _x, double _y, int _number, Stage _stage){
            data = new Orienteering.Competition.Start(_x,_y,_number,_stage.data);
        }

        public Start(Orienteering.Competition.Start data):base(data) {}

        /// <summary>
        /// Equilateral triangle with vertices Config.Start from the center; the first vertex points
        /// along pos, the direction of the next leg.
        /// </summary>
        public override void Draw(Graphics gr, double pos){
            PointF[] corners = new PointF[3];
            for (int i = 0; i < 3; i++){
                double ang = pos + i*2*Math.PI/3;
                corners[i] = new PointF((float)(X + Config.Start*Math.Sin(ang)),(float)(Y + Config.Start*Math.Cos(ang)));
            }
            gr.DrawPolygon(Config.Pen,corners);
        }

        public override void Draw(Cairo.Context gr, double pos) {
            gr.MoveTo(X + Config.Start*Math.Sin(pos),Y + Config.Start*Math.Cos(pos));
            for (int i = 1; i < 3; i++){
                double ang = pos + i*2*Math.PI/3;
                gr.LineTo(X + Config.Start*Math.Sin(ang),Y + Config.Start*Math.Cos(ang));
            }
            gr.ClosePath();
        }
    }

    public class Finish : Object {

        public Finish (double _x, double _y, int _number, Stage _stage){
            data = new Orienteering.Competition.Finish(_x,_y,_number,_stage.data);
        }

        public Finish(Orienteering.Competition.Finish data):base(data){}

        /// <summary>
        /// Two concentric circles with radii FinishRadius and Start, which are 10.8 and 8 at Dpi
        /// 160.
        /// </summary>
        public override void Draw(Graphics gr, double pos){
            RectangleF rec = new RectangleF((float)(X -Config.FinishRadius),(float)(Y -Config.FinishRadius), (float)(2*Config.FinishRadius), (float)(2*Config.FinishRadius));
            gr.DrawEllipse(Config.Pen,rec);
            rec = new RectangleF((float)(X -Config.Start),(float)(Y -Config.Start), (float)(2*Config.Start), (float)(2*Config.Start));
            gr.DrawEllipse(Config.Pen,rec);
        }

        public override void Draw(Cairo.Context gr, double pos) {
            gr.MoveTo(X+Config.FinishRadius,Y);
            gr.Arc(X,Y,Config.FinishRadius,0,2*Math.PI);
            gr.MoveTo(X+Config.Start,Y);
            gr.Arc(X,Y,Config.Start,0,2*Math.PI);
        }
    }

    public class Course {
        private Orienteering.Competition.Course data;
        
        public Course (Orienteering.Competition.Course _data){
            data = _data;
        }
        public Course(string _name,Stage _stage){
            data = new Orienteering.Competition.Course(_name,_stage.data);
        }

        /// <summary>
        /// Builds a new wrapper list on each read, keeping the data order; objects of none of the
        /// three types are left out.
        /// </summary>
        public System.Collections.Generic.List<Object> Objects{
            get {
                System.Collections.Generic.List<Orienteering.Competition.Object> objects = data.Objects;
                System.Collections.Generic.List<Object> output = new System.Collections.Generic.List<Object>();
                foreach (Orienteering.Competition.Object obj in objects){
                    if (obj is Orienteering.Competition.Start){
                        output.Add(new Start((Orienteering.Competition.Start) obj));
                    }
                    if (obj is Orienteering.Competition.Control){
                        output.Add(new Control((Orienteering.Competition.Control) obj));
                    }
                    if (obj is Orienteering.Competition.Finish){
                        output.Add(new Finish((Orienteering.Competition.Finish) obj));
                    }
                }
                return output;
            }
        }

        public void AddObject(Object x){
            data.AddObject(x.data);
        }

        /// <summary>
        /// Gives the direction for a control number, pointing away from both legs. a and b are leg
        /// directions from Atan2; after sorting, if they differ by more than pi their plain average
        /// already lies in the wider gap, otherwise pi is added. Example: legs at 0 and pi/2 give
        /// pi/4 + pi = 5pi/4, and legs at -3pi/4 and 3pi/4 give 0.
        /// </summary>
        private static double NumberAngle(double a , double b){ // compute average

            if (a > b){ // Order is important 
                double tmp = a;
                a = b;
                b = tmp;
            }

            if ( (b -a ) > Math.PI ){  // It means that things are different
                return (a + b) /2 ; 
            }else {
                return (a + b)/2 + Math.PI;
            }
        }

        /// <summary>
        /// Collects all legs and symbols into one path and strokes it once at the end; numbers are
        /// drawn as text as each control is reached.
        /// </summary>
        public void Draw(Cairo.Context gr) {
            gr.Color = Config.CourseColor;
            gr.LineWidth = Config.LineWidth;
           
            System.Collections.Generic.List<Object> objects = Objects;

            for ( int i = 0; i < objects.Count ; i++){
                // The last object keeps angle 0, which orients a final start triangle and is used
                // for its number angle.
                double ang = 0; 

                if ((i + 1)< objects.Count)  { // Not the last object in course 
                    ang = Math.Atan2(objects[i+1].X - objects[i].X,objects[i+1].Y - objects[i].Y);
                    double offset = Config.Offset;
                    // A leg starts Offset from this object's center toward the next and ends
                    // Offset short of the next; if the centers are no more than 2 * Offset apart,
                    // only the move is made and no line is drawn.
                    gr.MoveTo(new Cairo.PointD(objects[i].X + offset * Math.Sin(ang),objects[i].Y + offset* Math.Cos(ang)));
                    if (2*offset < Standard.hypot(objects[i].X - objects[i+1].X, objects[i].Y - objects[i+1].Y)){
                        gr.LineTo(new Cairo.PointD(objects[i+1].X - offset * Math.Sin(ang),objects[i+1].Y - offset* Math.Cos(ang)));
                    }
                } 
                if (objects[i] is Control){
                    // The first object has no incoming leg, so its number goes perpendicular to
                    // the outgoing one.
                    double number_ang = ang + Math.PI / 2;
                    if (i >= 1) {
                        number_ang = NumberAngle (ang,Math.Atan2(objects[i-1].X-objects[i].X, objects[i-1].Y-objects[i].Y));
                    }
                    // The number shown is the list index, so with a start at index 0 the first
                    // control is numbered 1.
                    objects[i].DrawNumber(gr,i,number_ang);
                }
                objects[i].Draw(gr,ang); 
            }
            gr.Stroke(); // Don't forgot it
        }

         /// <summary>
         /// Same layout as the Cairo version, except each leg and symbol is drawn at once with the
         /// shared pen.
         /// </summary>
         public void Draw(Graphics gr )  {
         
            System.Collections.Generic.List<Object> objects = Objects;

            for ( int i = 0; i < objects.Count ; i++){
                double ang = 0; 

                if ((i + 1)< objects.Count)  { // Not the last object in course 
                    ang = Math.Atan2(objects[i+1].X - objects[i].X,objects[i+1].Y - objects[i].Y);
                    double offset = Config.Offset;
                    if (2*offset < Standard.hypot(objects[i].X - objects[i+1].X, objects[i].Y - objects[i+1].Y)){
                        gr.DrawLine(Config.Pen,
                                    new PointF ((float)(objects[i].X + offset * Math.Sin(ang)), (float)(objects[i].Y + offset* Math.Cos(ang))),
                                    new PointF ((float)(objects[i+1].X - offset * Math.Sin(ang)),(float)(objects[i+1].Y - offset* Math.Cos(ang)))
                                    );
                    }
                } 
                if (objects[i] is Control){
                    double number_ang = ang + Math.PI / 2;
                    if (i >= 1) {
                        number_ang = NumberAngle (ang,Math.Atan2(objects[i-1].X-objects[i].X, objects[i-1].Y-objects[i].Y));
                    }
                    objects[i].DrawNumber(gr,i,number_ang);
                }
                objects[i].Draw(gr,ang); 
            }
        }

        /// <summary>
        /// For PNG, drawing goes to an in-memory image that is written to path afterwards; the PS,
        /// PDF and SVG surfaces write to path themselves, and Finish flushes and closes the
        /// surface.
        /// </summary>
        public void Export (string path, ExportFormat format, int w , int h){
            Cairo.Surface surface = null;
            switch (format){
            case ExportFormat.PNG:
                surface = new Cairo.ImageSurface(Cairo.Format.Argb32,w,h);
                break;
            case ExportFormat.PS:
                surface = new Cairo.PSSurface(path,w,h);
                break;
            case ExportFormat.PDF:
                surface = new Cairo.PdfSurface(path,w,h);
                break;
            case ExportFormat.SVG:
                surface = new Cairo.SvgSurface(path,w,h);
                break;
            }
            Cairo.Context gr = new Cairo.Context(surface);
            Draw(gr);
            gr.ShowPage();
            switch (format){
            case ExportFormat.PNG:
                surface.WriteToPng(path);
                break;
            }
            surface.Finish();
        }

    }
}

/*
 * Tests of the GUI course drawing. A course through four corners of a square is built from
 * competition records, wrapped in the GUI Course and drawn on a 400 by 400 bitmap, then checked
 * pixel by pixel. A theory checks that Export writes PNG and PDF files, judged by their leading
 * bytes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Orienteering.GUI;
using Compet = Orienteering.Competition;
using Xunit;

public class DrawTests
{
    // start (100, 100), controls (300, 100) and (300, 300), finish (100, 300)
    static readonly PointF[] points = { new PointF(100, 100), new PointF(300, 100), new PointF(300, 300), new PointF(100, 300) };
    Course course;

    public DrawTests()
    {
        // Config is static and sets the dpi and pen style for the drawing; the expected circle
        // radius of 13.5 pixels rests on this dpi.
        Config.Dpi = 150;
        Config.Style = Config.PenStyle.Dark;
        Compet.DataBase db = new Compet.DataBase();
        Compet.Stage stage = new Compet.Stage(1, "", new Compet.Competition("Preteky", db), db);
        Compet.Course data = new Compet.Course("A", stage);
        data.AddObject(new Compet.Start(points[0].X, points[0].Y, 1, stage));
        data.AddObject(new Compet.Control(points[1].X, points[1].Y, 31, stage));
        data.AddObject(new Compet.Control(points[2].X, points[2].Y, 32, stage));
        data.AddObject(new Compet.Finish(points[3].X, points[3].Y, 1, stage));
        course = new Course(data);
    }

    static double SegmentDistance(PointF p, PointF a, PointF b)
    {
        double dx = b.X - a.X, dy = b.Y - a.Y;
        // t is p's projection onto the segment as a fraction of its length, clamped to 0..1 so
        // that points beyond an end measure to that end. For example, p (300, 200) with a (300,
        // 100) and b (300, 300) gives t = 20000 / 40000 = 0.5 and distance 0.
        double t = Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / (dx * dx + dy * dy)));
        return Standard.hypot(p.X - a.X - t * dx, p.Y - a.Y - t * dy);
    }

    [Fact]
    public void CourseIsDrawnAtMapScale()
    {
        Bitmap map = new Bitmap(400, 400);
        Graphics gr = Graphics.FromImage(map);
        gr.Clear(Color.White);
        course.Draw(gr);
        gr.Flush();
        Func<int, int, bool> dark = (x, y) => map.GetPixel(x, y).GetBrightness() < 0.5;

        // Pixels 13 away from a control's centre lie on its circle.
        Assert.True(dark(313, 100) && dark(300, 87), "first control's circle, radius 13.5");
        Assert.True(dark(300, 313) && dark(287, 300), "second control's circle");
        // The triangle points toward the first control, so its corner reaches x 107 while the
        // opposite side passes x 96.
        Assert.True(dark(107, 100) && dark(96, 100), "start triangle: its corner towards the first control and the side opposite");
        Assert.True(dark(300, 200), "line between the controls");
        // Only outlines are drawn, so the centres and the middle of the square stay light.
        Assert.False(dark(300, 100) || dark(100, 100) || dark(200, 200), "inside the circle, inside the triangle and inside the course");
        // Every dark pixel must lie within 60 pixels of one of the three legs, so nothing is drawn
        // elsewhere.
        for (int x = 0; x < map.Width; x++)
            for (int y = 0; y < map.Height; y++)
                if (dark(x, y))
                    Assert.True(SegmentDistance(new PointF(x, y), points[0], points[1]) < 60
                        || SegmentDistance(new PointF(x, y), points[1], points[2]) < 60
                        || SegmentDistance(new PointF(x, y), points[2], points[3]) < 60, "dark pixel far from the course at " + x + "," + y);
    }

    [Theory]
    [InlineData(ExportFormat.PNG, "\x89PNG")]
    [InlineData(ExportFormat.PDF, "%PDF")]
    public void ExportWritesTheFormat(ExportFormat format, string magic)
    {
        string path = Path.GetTempFileName();
        course.Export(path, format, 400, 400);
        byte[] head = new byte[4];
        using (FileStream file = File.OpenRead(path))
            file.Read(head, 0, 4);
        File.Delete(path);
        // ISO-8859-1 maps each byte to one char, so the PNG signature's 0x89 byte compares equal
        // to the char \x89.
        Assert.Equal(magic, Encoding.GetEncoding("ISO-8859-1").GetString(head));
    }
}

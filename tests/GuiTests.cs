using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Xml;
using Orienteering.GUI;
using Compet = Orienteering.Competition;
using Xunit;

// Stage.Draw sets the static Config styles that the drawing tests use too.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Everything that needs GTK stays in this one class, so that its tests never run at once.
public class GuiTests
{
    public GuiTests()
    {
        Gtk.Application.Init();
    }

    [Fact]
    public void MainWindowLoadsAndEveryHandlerIsMainApps()
    {
        Assembly exe = typeof(MainApp).Assembly;
        Glade.XML gxml = new Glade.XML(exe, "bakalar.glade", "window1", null);
        Assert.IsType<Gtk.Window>(gxml.GetWidget("window1"));
        Assert.IsType<Gtk.DrawingArea>(gxml.GetWidget("drawingarea1"));
        Assert.IsType<Gtk.ScrolledWindow>(gxml.GetWidget("scrolledwindow1"));
        Assert.IsType<Gtk.Entry>(gxml.GetWidget("entry1"));

        XmlDocument glade = new XmlDocument();
        glade.XmlResolver = null;
        glade.Load(exe.GetManifestResourceStream("bakalar.glade"));
        XmlNodeList signals = glade.GetElementsByTagName("signal");
        Assert.Equal(23, signals.Count);
        foreach (XmlElement signal in signals)
            Assert.NotNull(typeof(MainApp).GetMethod(signal.GetAttribute("handler"), BindingFlags.Instance | BindingFlags.NonPublic));
    }

    [Fact]
    public void NewCourseDialogOffersTheStagesFinishes()
    {
        Compet.DataBase data = new Compet.DataBase();
        Compet.Competition competition = new Compet.Competition("Preteky", data);
        new Compet.Stage(1, "", competition, data);
        DataBase db = new DataBase(data);
        Stage stage = new Competition(competition).Stage(1, db);
        stage.AddObject(new Start(0, 0, 1, stage), db);
        stage.AddObject(new Finish(50, 0, 7, stage), db);
        stage.AddObject(new Finish(90, 0, 8, stage), db);

        Gtk.ListStore finishes = (Gtk.ListStore)stage.Finishes(db).Model;
        Assert.Equal(new[] { "7", "8" }, finishes.Cast<object[]>().Select(row => (string)row[0]));
    }

    // Stage 1 without a map: start 1 (100, 100), controls 31 (300, 100) and 32 (300, 300), finish 1 (100, 300),
    // course A through them chosen as "Vykreslená trať" in the courses dialog, whose tree is handed out.
    static Stage StageDrawingCourseA(out DataBase db, out Gtk.TreeView tree)
    {
        Compet.DataBase records = new Compet.DataBase();
        Compet.Competition competition = new Compet.Competition("Preteky", records);
        Compet.Stage data = new Compet.Stage(1, "", competition, records);
        Compet.Course course = new Compet.Course("A", data);
        foreach (Compet.Object obj in new Compet.Object[] { new Compet.Start(100, 100, 1, data),
            new Compet.Control(300, 100, 31, data), new Compet.Control(300, 300, 32, data), new Compet.Finish(100, 300, 1, data) })
        {
            data.AddObject(obj, records);
            course.AddObject(obj);
        }
        course.Save(records);
        db = new DataBase(records);
        Stage stage = new Competition(competition).Stage(1, db);
        tree = (Gtk.TreeView)((Gtk.Viewport)((Gtk.ScrolledWindow)stage.Courses(db).Children[0]).Child).Child;
        GLib.Signal.Emit(tree.Columns[2].CellRenderers[0], "toggled", "0");
        return stage;
    }

    static Bitmap Draw(Stage stage, DataBase db)
    {
        Config.Dpi = 150;
        Bitmap map = new Bitmap(400, 400);
        Graphics gr = Graphics.FromImage(map);
        gr.Clear(Color.Red);
        stage.Draw(gr, db);
        gr.Flush();
        return map;
    }

    static bool Dark(Bitmap map, int x, int y) => map.GetPixel(x, y).GetBrightness() < 0.3;

    [Fact]
    public void RenamedDrawnCourseStaysDrawn()
    {
        Stage stage = StageDrawingCourseA(out DataBase db, out Gtk.TreeView tree);
        GLib.Signal.Emit(tree.Columns[0].CellRenderers[0], "edited", "0", "Dlha");
        Config.DrawMap = false;

        Bitmap map = Draw(stage, db);
        Assert.True(Dark(map, 300, 200) && Dark(map, 313, 100), "the line between the controls and the first control's circle");
    }

    [Fact]
    public void StageWithoutMapIsDrawnOnWhite()
    {
        Stage stage = StageDrawingCourseA(out DataBase db, out Gtk.TreeView tree);
        Config.DrawMap = true;

        Bitmap map = Draw(stage, db);
        Config.DrawMap = false;
        Assert.Equal(Color.White.ToArgb(), map.GetPixel(200, 390).ToArgb());
        Assert.True(Dark(map, 300, 200) && Dark(map, 313, 100), "the course over the white");
    }
}

using System.Linq;
using System.Reflection;
using System.Xml;
using Orienteering.GUI;
using Compet = Orienteering.Competition;
using Xunit;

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
}

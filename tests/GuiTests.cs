using System.Reflection;
using System.Xml;
using Orienteering.GUI;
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
}

/*
 * GTK tests of the GUI layer. They check the Glade window description against MainApp's handlers,
 * read the widgets of dialogs the GUI builds, and draw a stage through the GUI wrapper. They also
 * drive MainApp's menu handlers with a timer that answers their modal dialogs. MainApp is made
 * without its constructor and given its comp and dataBase fields by reflection. The records are
 * built with the Compet types and then wrapped in the GUI DataBase and Competition.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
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
        // GTK must be initialised before any widget is made, so each test instance does it.
        Gtk.Application.Init();
    }

    [Fact]
    public void MainWindowLoadsAndEveryHandlerIsMainApps()
    {
        Assembly exe = typeof(MainApp).Assembly;
        // Loads window1 from the glade resource embedded in the program's assembly.
        Glade.XML gxml = new Glade.XML(exe, "bakalar.glade", "window1", null);
        Assert.IsType<Gtk.Window>(gxml.GetWidget("window1"));
        Assert.IsType<Gtk.DrawingArea>(gxml.GetWidget("drawingarea1"));
        Assert.IsType<Gtk.ScrolledWindow>(gxml.GetWidget("scrolledwindow1"));
        Assert.IsType<Gtk.Entry>(gxml.GetWidget("entry1"));

        XmlDocument glade = new XmlDocument();
        // With no resolver, a DTD reference in the glade file is not fetched while loading.
        glade.XmlResolver = null;
        glade.Load(exe.GetManifestResourceStream("bakalar.glade"));
        XmlNodeList signals = glade.GetElementsByTagName("signal");
        // The count fixes the number of signal bindings, and each handler name must name a
        // non-public instance method of MainApp.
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

        // The model lists finish numbers as strings in the order they were added; the start is
        // left out.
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
        // The courses dialog's first child is a scrolled window holding a viewport that holds the
        // tree; these casts depend on that layout.
        tree = (Gtk.TreeView)((Gtk.Viewport)((Gtk.ScrolledWindow)stage.Courses(db).Children[0]).Child).Child;
        // Emitting toggled for row 0 on the third column's renderer acts as a click on course A's
        // check box.
        GLib.Signal.Emit(tree.Columns[2].CellRenderers[0], "toggled", "0");
        return stage;
    }

    static Bitmap Draw(Stage stage, DataBase db)
    {
        Config.Dpi = 150;
        Bitmap map = new Bitmap(400, 400);
        Graphics gr = Graphics.FromImage(map);
        // The red background shows which areas the drawing paints itself.
        gr.Clear(Color.Red);
        stage.Draw(gr, db);
        gr.Flush();
        return map;
    }

    /// <summary>
    /// The threshold 0.3 lies below the red background's brightness of 0.5, so red never counts as
    /// dark.
    /// </summary>
    static bool Dark(Bitmap map, int x, int y) => map.GetPixel(x, y).GetBrightness() < 0.3;

    [Fact]
    public void RenamedDrawnCourseStaysDrawn()
    {
        Stage stage = StageDrawingCourseA(out DataBase db, out Gtk.TreeView tree);
        // Renames course A through the name column's edited signal; the course must still be drawn
        // afterwards.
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
        // DrawMap is static, so it is reset at once to keep later tests from inheriting it.
        Config.DrawMap = false;
        // With no map path, an area far from the course is painted white rather than left red.
        Assert.Equal(Color.White.ToArgb(), map.GetPixel(200, 390).ToArgb());
        Assert.True(Dark(map, 300, 200) && Dark(map, 313, 100), "the course over the white");
    }

    // Stage 1 of "Preteky" with start 1, finish 1, course A through them, category H21 on it and runner Anna in H21.
    static Competition AnnasCompetition(out Compet.DataBase records, out Compet.Stage data, out DataBase db)
    {
        records = new Compet.DataBase();
        Compet.Competition competition = new Compet.Competition("Preteky", records);
        data = new Compet.Stage(1, "", competition, records);
        Compet.Course course = new Compet.Course("A", data);
        foreach (Compet.Object obj in new Compet.Object[] { new Compet.Start(0, 0, 1, data), new Compet.Finish(50, 0, 1, data) })
        {
            data.AddObject(obj, records);
            course.AddObject(obj);
        }
        course.Save(records);
        Compet.Category h21 = new Compet.Category("H21", course, records);
        Compet.Club club = new Compet.Club(competition);
        club.Name = club.Abbreviation = club.Country = "";
        club.Save(records);
        Compet.Runner anna = new Compet.Runner(club);
        anna.Name = "Anna";
        anna.Save(records);
        new Compet.Result(h21, anna, records);
        db = new DataBase(records);
        Competition comp = new Competition(competition);
        // Sets DrawStage so that handlers working on the drawn stage have one.
        comp.DrawStage = comp.Stage(1, db);
        return comp;
    }

    static FieldInfo Field(string name) => typeof(MainApp).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);

    // MainApp as its menu reaches it, on this competition (or none), without its window.
    static MainApp App(Competition comp, DataBase db)
    {
        // GetUninitializedObject skips MainApp's constructor, so no window is built; only the
        // fields set below hold values, and the rest are null or zero.
        MainApp app = (MainApp)FormatterServices.GetUninitializedObject(typeof(MainApp));
        Field("comp").SetValue(app, comp);
        Field("dataBase").SetValue(app, db);
        return app;
    }

    // Calls the menu handler and answers its dialogs as a user does: a message with Close, the file chooser
    // with the file, any other dialog as fill sets it, then OK. Hands out the messages shown.
    static List<string> Run(MainApp app, string handler, Action<Gtk.Dialog> fill = null, string file = null)
    {
        List<string> messages = new List<string>();
        // Modal dialogs block the handler call, so this 100 ms timer runs inside their loop and
        // answers each visible top-level window. Returning true keeps it firing for later dialogs.
        uint timer = GLib.Timeout.Add(100, () =>
        {
            foreach (Gtk.Window window in Gtk.Window.ListToplevels())
            {
                if (!window.Visible) continue;
                if (window is Gtk.MessageDialog message)
                {
                    messages.Add(message.Text);
                    message.Respond(Gtk.ResponseType.Close);
                }
                else if (window is Gtk.FileChooserDialog chooser)
                {
                    // One tick sets the file name, and a later tick accepts once the chooser
                    // reports that name.
                    if (chooser.Filename == file) chooser.Respond(Gtk.ResponseType.Accept);
                    else chooser.SetFilename(file);
                }
                else if (window is Gtk.Dialog dialog)
                {
                    fill?.Invoke(dialog);
                    dialog.Respond(Gtk.ResponseType.Ok);
                }
            }
            return true;
        });
        try
        {
            // Handlers are non-public event methods taking a sender and EventArgs; null stands in
            // for the sender.
            typeof(MainApp).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app, new object[] { null, EventArgs.Empty });
        }
        finally
        {
            // Removing the timer in finally stops it from answering the next call's dialogs, even
            // when the handler throws.
            GLib.Source.Remove(timer);
        }
        return messages;
    }

    // Answers Standard's input dialogs by their titles.
    static Action<Gtk.Dialog> Type(Dictionary<string, string> answers) => dialog =>
    {
        // Dialogs whose titles are not in the map are left unchanged, and Run still confirms them
        // with OK.
        if (answers.ContainsKey(dialog.Title)) dialog.VBox.Children.OfType<Gtk.Entry>().First().Text = answers[dialog.Title];
    };

    [Fact]
    public void MenuWithoutCompetitionOpensNothing()
    {
        MainApp app = App(null, null);
        // With comp null, each of these handlers must return without showing any message.
        foreach (string handler in new[] { "OnCourseActivate", "OnCategoriesActivate", "OnRunnersActivate", "OnDrawTimesActivate", "OnAddResultActivate" })
            Assert.Empty(Run(app, handler));
    }

    [Fact]
    public void NewCompetitionNeedsAStage()
    {
        MainApp app = App(null, null);
        // A stage count of 0 is rejected with one message and leaves comp null.
        Assert.Equal(new[] { "Zlý počet etáp" }, Run(app, "OnNewActivate", Type(new Dictionary<string, string> { { "Zadajte názov nových pretekov", "Preteky" }, { "Zadajte počet etáp", "0" } })));
        Assert.Null(Field("comp").GetValue(app));

        Assert.Empty(Run(app, "OnNewActivate", Type(new Dictionary<string, string> { { "Zadajte názov nových pretekov", "Preteky" }, { "Zadajte počet etáp", "2" } })));
        Competition comp = (Competition)Field("comp").GetValue(app);
        Assert.Equal("Preteky", comp.Name);
        // With 2 stages the new competition is stored, and it has a stage set for drawing.
        Assert.NotNull(comp.DrawStage);
    }

    [Fact]
    public void AddCourseNeedsItsStartAndFinish()
    {
        Competition comp = AnnasCompetition(out Compet.DataBase records, out Compet.Stage stage, out DataBase db);
        MainApp app = App(comp, db);
        Action<Gtk.Dialog> course(int chosen) => dialog =>
        {
            Type(new Dictionary<string, string> { { "Zadajte názov novej trate", "B" } })(dialog);
            if (dialog.Title == "Nová trať")
                foreach (Gtk.ComboBox combo in ((Gtk.HBox)dialog.VBox.Children[0]).Children.OfType<Gtk.ComboBox>()) combo.Active = chosen;
        };

        // With no start or finish chosen, no course B is saved.
        Assert.Equal(new[] { "Vyberte štart a cieľ" }, Run(app, "OnAddCourseActivate", course(-1)));
        Assert.Throws<Orienteering.Standard.DoesntExist>(() => stage.Course("B", records));

        Assert.Empty(Run(app, "OnAddCourseActivate", course(0)));
        // Course B holds the chosen start and finish, which makes two points.
        Assert.Equal(2, stage.Course("B", records).Objects.Count);
    }

    [Fact]
    public void AddResultTakesTheRunnersTime()
    {
        Competition comp = AnnasCompetition(out Compet.DataBase records, out Compet.Stage stage, out DataBase db);
        MainApp app = App(comp, db);
        Action<Gtk.Dialog> result(int runner, string minutes, string seconds) => dialog =>
        {
            Gtk.Table table = dialog.VBox.Children.OfType<Gtk.Table>().First();
            // Row 1 of the table holds the inputs: runner combo, minutes, seconds and result type
            // in columns 0 to 3.
            foreach (Gtk.Widget cell in table.Children.Where(cell => ((Gtk.Table.TableChild)table[cell]).TopAttach == 1))
            {
                uint column = ((Gtk.Table.TableChild)table[cell]).LeftAttach;
                if (column == 0) ((Gtk.ComboBox)cell).Active = runner;
                if (column == 1) ((Gtk.Entry)cell).Text = minutes;
                if (column == 2) ((Gtk.Entry)cell).Text = seconds;
                // The test expects index 1 of the result type combo to give ResultType.Ok.
                if (column == 3) ((Gtk.ComboBox)cell).Active = 1;
            }
        };
        Compet.Result anna() => stage.Result("Anna", records);

        // Empty minutes and seconds are rejected, and Anna's result keeps ResultType.None.
        Assert.Equal(new[] { "Zlý formát čísla" }, Run(app, "OnAddResultActivate", result(0, "", "")));
        Assert.Equal(Orienteering.Standard.ResultType.None, anna().ResultType);
        Assert.Equal(new[] { "Vyberte pretekára" }, Run(app, "OnAddResultActivate", result(-1, "30", "15")));

        Assert.Empty(Run(app, "OnAddResultActivate", result(0, "30", "15")));
        Assert.Equal(Orienteering.Standard.ResultType.Ok, anna().ResultType);
        // The entries 30 and 15 count as minutes and seconds after the stage's StartTime.
        Assert.Equal(stage.StartTime.AddMinutes(30).AddSeconds(15), anna().Finish);
    }

    [Fact]
    public void FailedOpenKeepsTheOpenCompetition()
    {
        Competition comp = AnnasCompetition(out Compet.DataBase records, out Compet.Stage stage, out DataBase db);
        MainApp app = App(comp, db);
        string saved = Path.GetTempFileName(), bad = Path.GetTempFileName();
        File.WriteAllText(bad, "no competition");
        // Makes the later save write to the file named by saved.
        Field("opened_file").SetValue(app, saved);

        // Opening a file with no competition shows an error. The save that follows must still
        // write Anna's competition, which shows that comp and dataBase were left in place.
        Assert.Equal(new[] { "Zlyhalo otvorenie suboru" }, Run(app, "OnOpenActivate", file: bad));
        Run(app, "OnSaveActivate");
        Compet.DataBase back = new Compet.DataBase();
        Compet.Competition opened = Compet.Competition.Open(saved, back);
        File.Delete(saved);
        File.Delete(bad);
        Assert.Equal("Anna", opened.Clubs(back)[0].Runners(back)[0].Name);
    }
}

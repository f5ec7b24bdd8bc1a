using System;
using System.Collections.Generic;
using Compet=Orienteering.Competition;
using Draw=System.Drawing;

namespace Orienteering.GUI {
  public class Stage {
    /// <summary>
    /// The wrapped competition stage. Every read and save goes through it, paired with the
    /// database's own data object.
    /// </summary>
    internal Compet.Stage data;
    // nazov kurzu, ktory ma byt vykresleny v mape
    string drawCourse;
    /// <summary>
    /// Stays null when the constructor fails to load the image. A failed MapPath assignment leaves
    /// the previous image in place.
    /// </summary>
    internal Draw.Image map;
    /// <summary>
    /// Holds Compet.Course rows after Courses runs and course-name strings after Categories runs.
    /// EditName and EditDrawn read its rows as Compet.Course, so they depend on Courses having
    /// filled it.
    /// </summary>
    Gtk.ListStore CourseListStore;
    /// <summary>
    /// The last table built by Courses or Categories. RemoveCategory reads its selection.
    /// </summary>
    Gtk.TreeView tree;
    List<Compet.Course> courses;
    /// <summary>
    /// Set by Courses and Categories. Every edit handler saves through it, so one of those builders
    /// must run before any handler fires.
    /// </summary>
    DataBase db;
    Gtk.ListStore CategoryListStore;
    List<Compet.Category> categories;

    public Stage(Compet.Stage _data) {
      data = _data;
      drawCourse=null;
      try {
        // If MapPath is unset, FromFile throws and map stays null, so Draw falls back to a white
        // background.
        map = System.Drawing.Image.FromFile(MapPath);
      } catch {
        // A missing path is treated as "no map" without a message. Only a path that is set but
        // cannot be opened is reported.
        if (MapPath!=null) Standard.Error("Chyba pri otváraní súboru s mapou");
      }
    }
    
    public string MapPath {
      get {
        return data.MapPath;
      } set {
        try {
          // The image is loaded first and the path is stored only after that succeeds. A bad path
          // therefore leaves both the old path and the old image unchanged.
          map = System.Drawing.Image.FromFile(value);
          data.MapPath = value;
        } catch {
          if (value!=null) Standard.Error("Chyba pri otváraní súboru s mapou");
        }
      }
    }

    public void AddObject(Object obj, DataBase dataBase) {
      data.AddObject(obj.data, dataBase.data);
    }

    /// <summary>
    /// Wraps each competition object in the GUI class of its kind. An object that is none of Start,
    /// Control or Finish is left out of the result.
    /// </summary>
    public List<Object> Objects(DataBase dataBase) {
      List<Object> rv = new List<Object>();
      foreach (Compet.Object obj in data.Objects(dataBase.data)) {
        if (obj is Compet.Start) rv.Add(new Start(obj as Compet.Start));
        if (obj is Compet.Control) rv.Add(new Control(obj as Compet.Control));
        if (obj is Compet.Finish) rv.Add(new Finish(obj as Compet.Finish));
      }
      return rv; 
    }
    
    public void Save(DataBase dataBase) {
      data.Save(dataBase.data);
    }

    /// <summary>
    /// Paints the map, or clears to white when the map is disabled or absent. It then draws the
    /// highlighted course in dark, big style, and afterwards every other object in light, small
    /// style. Objects already drawn as part of the course are skipped.
    /// </summary>
    public void Draw(Draw.Graphics gr, DataBase dataBase) {
      if (Config.DrawMap && map!=null) gr.DrawImage(map,0,0);
      else gr.Clear(System.Drawing.Color.White);
      // Keys are 3*Number plus 0 for a start, 1 for a control and 2 for a finish. This keeps
      // objects of different kinds that share a number apart. For example, start 5 is 15, control
      // 5 is 16 and finish 5 is 17.
      Dictionary<int,bool> drawn = new Dictionary<int,bool>();
      if (drawCourse!=null) {
        // The styles are shared Config state and must be set before drawing each group. After Draw
        // returns they are left at Light and Small.
        Config.Style = Config.PenStyle.Dark;
        Config.FStyle = Config.FontStyle.Big;
        Course course = Course(drawCourse, dataBase);
        course.Draw(gr);
        foreach (Object obj in course.Objects) {
          int num = 3*obj.Number;
          if (obj is Control) num += 1;
          if (obj is Finish) num += 2;
          drawn[num] = true;
        }
      }
      Config.Style = Config.PenStyle.Light;
      Config.FStyle = Config.FontStyle.Small;
      // Any object whose key was recorded while drawing the course is skipped, so course objects
      // are not painted a second time in the light style.
      foreach (Object obj in Objects(dataBase)) {
        int num = obj.Number*3;
        if (obj is Control) num += 1;
        if (obj is Finish) num += 2;
        if (!drawn.ContainsKey(num)){
          obj.Draw(gr, Math.PI);
          obj.DrawNumber(gr, obj.Number, Math.PI/4);
        }
      }
    }

    public Gtk.ComboBox Starts(DataBase dataBase) {
      // Entries are the start numbers as text, in the order data.Starts returns them.
      Gtk.ComboBox comb = Gtk.ComboBox.NewText();
      List<Compet.Start> starts = data.Starts(dataBase.data);
      foreach (Compet.Start start in starts) 
        comb.AppendText(start.Number.ToString());
      return comb;  
    }

    public Gtk.ComboBox Finishes(DataBase dataBase) {
      Gtk.ComboBox comb = Gtk.ComboBox.NewText();
      List<Compet.Finish> finishes = data.Finishes(dataBase.data);
      foreach (Compet.Finish finish in finishes) 
        comb.AppendText(finish.Number.ToString());
      return comb;      
    }

    public Course Course(string name, DataBase dataBase) {
      return new Course(data.Course(name, dataBase.data));
    }

    /// <summary>
    /// Stores the database and course list that the edit handlers use, then builds a scrollable
    /// table. It has an editable name column, a read-only length column and a radio column choosing
    /// the course Draw highlights.
    /// </summary>
    public Gtk.VBox Courses(DataBase dataBase) {
      db = dataBase;
      courses = data.Courses(dataBase.data);
      // naplnim celkove zoznam kurzov
      CourseListStore = new Gtk.ListStore(typeof(Compet.Course));
      foreach (Compet.Course course in courses) {
        CourseListStore.AppendValues(course);
      }
      // TreeView pre zoznam kurzov
      tree = new Gtk.TreeView(CourseListStore);
      tree.EnableGridLines = Gtk.TreeViewGridLines.Both;
      // definicia stlpceckov
      tree.AppendColumn(Standard.treeColText("Meno", new Gtk.TreeCellDataFunc(RenderName),
        new Gtk.EditedHandler(EditName)));
      tree.AppendColumn(Standard.treeColText("Dĺžka (km)", new Gtk.TreeCellDataFunc(RenderLength),
        null));
      tree.AppendColumn(Standard.treeColRadio("Vykreslená trať", new Gtk.TreeCellDataFunc(RenderDrawn),
        new Gtk.ToggledHandler(EditDrawn)));
      // kniznicny umoznuje zvyrazni riadky
      tree.RulesHint=true;
      // scrollbar pre zoznam kurzov
      Gtk.Viewport view = new Gtk.Viewport();
      view.Add(tree);
      Gtk.ScrolledWindow scrollTree = new Gtk.ScrolledWindow();
      scrollTree.Add(view);

      Gtk.VBox rv = new Gtk.VBox();
      rv.PackStart(scrollTree, true, true, 2);
      
      return rv;
    }

    void RenderLength(Gtk.TreeViewColumn column, Gtk.CellRenderer cell,
      Gtk.TreeModel model, Gtk.TreeIter iter) {
      Compet.Course course = (Compet.Course)model.GetValue(iter,0);
      (cell as Gtk.CellRendererText).Text = 
        (course.Length/1500d*2.54).ToString();
    }

    void RenderName(Gtk.TreeViewColumn column, Gtk.CellRenderer cell,
      Gtk.TreeModel model, Gtk.TreeIter iter) {
      Compet.Course course = (Compet.Course)model.GetValue(iter,0);
      (cell as Gtk.CellRendererText).Text = course.Name;
    }

    void EditName(object o, Gtk.EditedArgs args) {
      Gtk.TreeIter iter;
      CourseListStore.GetIter(out iter, new Gtk.TreePath(args.Path));
      Compet.Course course = (Compet.Course)CourseListStore.GetValue(iter, 0);
      // drawCourse matches courses by name. It is renamed along with the course so that the
      // highlight follows the edited course.
      if (drawCourse==course.Name) drawCourse = args.NewText;
      course.Name = args.NewText;
      course.Save(db.data);
    }

    void RenderDrawn(Gtk.TreeViewColumn column, Gtk.CellRenderer cell,
      Gtk.TreeModel model, Gtk.TreeIter iter) {
      Compet.Course course = (Compet.Course)model.GetValue(iter,0);
      (cell as Gtk.CellRendererToggle).Active = 
        (drawCourse!=null && drawCourse==course.Name);
    }

    /// <summary>
    /// Clicking a row always makes that course the drawn one; there is no path here that clears the
    /// selection.
    /// </summary>
    void EditDrawn(object o, Gtk.ToggledArgs args) {
      Gtk.TreeIter iter;
      CourseListStore.GetIter(out iter, new Gtk.TreePath(args.Path));
      Compet.Course course = (Compet.Course)CourseListStore.GetValue(iter, 0);
      drawCourse = course.Name;
      data.Save(db.data);
    }

    /// <summary>
    /// Builds the category table. The course names are loaded into CourseListStore first because
    /// the "Trať" combo column offers them as its choices.
    /// </summary>
    public Gtk.VBox Categories(DataBase dataBase) {
      db = dataBase;
      // nacitanie kurzov
      courses = data.Courses(dataBase.data);
      // naplnim celkove zoznam kurzov
      CourseListStore = new Gtk.ListStore(typeof(string));
      foreach (Compet.Course course in courses) {
        CourseListStore.AppendValues(course.Name);
      }
      // nacitam zoznam kategorii
      categories = data.Categories(dataBase.data);
      // naplnim celkove zoznam kategorii
      CategoryListStore = new Gtk.ListStore(typeof(Compet.Category));
      foreach (Compet.Category category in categories) {
        CategoryListStore.AppendValues(category);
      }
      tree = new Gtk.TreeView(CategoryListStore);
      tree.EnableGridLines = Gtk.TreeViewGridLines.Both;

      tree.AppendColumn(Standard.treeColText("Meno", new Gtk.TreeCellDataFunc(RenderCatName),
        new Gtk.EditedHandler(EditCatName)));
      tree.AppendColumn(Standard.treeColComb("Trať", CourseListStore, new
        Gtk.TreeCellDataFunc(RenderCourse), new Gtk.EditedHandler(EditCourse)));
      tree.AppendColumn(Standard.treeColText("Prvý štart", new Gtk.TreeCellDataFunc(RenderFirstTime),
        new Gtk.EditedHandler(EditFirstTime))); 
      tree.AppendColumn(Standard.treeColText("Interval", new Gtk.TreeCellDataFunc(RenderInterval),
        new Gtk.EditedHandler(EditInterval))); 
      tree.RulesHint=true;
      
      Gtk.Viewport view = new Gtk.Viewport();
      view.Add(tree);
      Gtk.ScrolledWindow scrollTree = new Gtk.ScrolledWindow();
      scrollTree.Add(view);

      Gtk.HBox buttons = new Gtk.HBox();
      Gtk.Button add = new Gtk.Button("Pridať kategóriu");
      Gtk.Button rem = new Gtk.Button("Zmazať kategóriu");
      add.Clicked += new EventHandler(AddCategory);
      rem.Clicked += new EventHandler(RemoveCategory);
      buttons.Add(add);
      buttons.Add(rem);

      Gtk.VBox rv = new Gtk.VBox();
      rv.PackStart(buttons, false, false, 2);
      rv.PackStart(scrollTree, true, true, 2);
      
      return rv;
    }

    void AddCategory(object o, EventArgs args) {
      // The new category gets an empty name and the first course. With no courses, indexing
      // courses[0] throws.
      CategoryListStore.AppendValues(new Compet.Category("",courses[0],db.data));
    }

    void RemoveCategory(object o, EventArgs args) {
      Gtk.TreeIter iter;
      // Does nothing without a selected row. The category is deleted from the database before its
      // row is removed from the list.
      if (tree.Selection.GetSelected(out iter)) {
        ((Compet.Category)CategoryListStore.GetValue(iter, 0)).Delete(db.data);
        CategoryListStore.Remove(ref iter);
      }
    }

    void RenderCatName(Gtk.TreeViewColumn column, Gtk.CellRenderer cell,
      Gtk.TreeModel model, Gtk.TreeIter iter) {
      Compet.Category category = (Compet.Category)model.GetValue(iter,0);
      (cell as Gtk.CellRendererText).Text = category.Name;
    }

    void EditCatName(object o, Gtk.EditedArgs args) {
      Gtk.TreeIter iter;
      CategoryListStore.GetIter(out iter, new Gtk.TreePath(args.Path));
      Compet.Category category = (Compet.Category)CategoryListStore.GetValue(iter, 0);
      category.Name = args.NewText;
      category.Save(db.data);
    }

    void RenderFirstTime(Gtk.TreeViewColumn column, Gtk.CellRenderer cell,
      Gtk.TreeModel model, Gtk.TreeIter iter) {
      Compet.Category category = (Compet.Category)model.GetValue(iter,0);
      (cell as Gtk.CellRendererText).Text = category.FirstTime.ToString();
    }

    void EditFirstTime(object o, Gtk.EditedArgs args) {
      Gtk.TreeIter iter;
      CategoryListStore.GetIter(out iter, new Gtk.TreePath(args.Path));
      Compet.Category category = (Compet.Category)CategoryListStore.GetValue(iter, 0);
      try {
        // On bad input String2Int32 shows its own error dialog and throws. The empty catch then
        // keeps the old value and skips the save.
        category.FirstTime = Standard.String2Int32(args.NewText);
        category.Save(db.data);
      } catch { }
    }

    void RenderInterval(Gtk.TreeViewColumn column, Gtk.CellRenderer cell,
      Gtk.TreeModel model, Gtk.TreeIter iter) {
      Compet.Category category = (Compet.Category)model.GetValue(iter,0);
      (cell as Gtk.CellRendererText).Text = category.Interval.ToString();
    }

    void EditInterval(object o, Gtk.EditedArgs args) {
      Gtk.TreeIter iter;
      CategoryListStore.GetIter(out iter, new Gtk.TreePath(args.Path));
      Compet.Category category = (Compet.Category)CategoryListStore.GetValue(iter, 0);
      try {
        // Same as EditFirstTime: an invalid number leaves Interval unchanged and unsaved, after
        // the error dialog has been shown.
        category.Interval = Standard.String2Int32(args.NewText);
        category.Save(db.data);
      } catch { }
    }

    void RenderCourse(Gtk.TreeViewColumn column, Gtk.CellRenderer cell,
      Gtk.TreeModel model, Gtk.TreeIter iter) {
      Compet.Category category = (Compet.Category)model.GetValue(iter,0);
      (cell as Gtk.CellRendererCombo).Text = category.Course.Name;
    }

    void EditCourse(object o, Gtk.EditedArgs args) {
      Gtk.TreeIter iter;
      CategoryListStore.GetIter(out iter, new Gtk.TreePath(args.Path));
      Compet.Category category = (Compet.Category)CategoryListStore.GetValue(iter, 0);
      // The combo column has no free-text entry, so args.NewText is one of the course names listed
      // in CourseListStore. The course is looked up by that name.
      category.Course = data.Course(args.NewText,db.data);
      category.Save(db.data);
    }
  }

  public static class Standard {

    // konverzie stringu na cislo 
    public static double String2Double(string s) {
      double rv;
      try {
        rv = Convert.ToDouble(s);
      } catch (FormatException) {
        Standard.Error("Zlý formát čísla");
        throw new Exception();
      } catch (OverflowException) {
        Standard.Error("Príliš veľké alebo príliš malé číslo");
        throw new Exception();
      }
      return rv;
    }

    public static int String2Int32(string s) {
      int rv;
      try {
        // Behaves like String2Double. Text outside the Int32 range takes the overflow branch and
        // shows the "too large or too small" message.
        rv = Convert.ToInt32(s);
      } catch (FormatException) {
        Standard.Error("Zlý formát čísla");
        throw new Exception();
      } catch (OverflowException) {
        Standard.Error("Príliš veľké alebo príliš malé číslo");
        throw new Exception();
      }
      return rv;
    }

    // dlzka prepony
    public static double hypot(double x, double y) {
      return Math.Sqrt(x*x+y*y);
    }

    static string Dialog(Gtk.Window win, string title) {
      // Modal prompt with a text entry. It returns the typed text on OK; on Cancel or on closing
      // the window it throws None. The dialog is destroyed on both paths before returning or
      // throwing.
      Gtk.Dialog dialog = new Gtk.Dialog(title,win,Gtk.DialogFlags.DestroyWithParent);
      dialog.AddButton("OK",Gtk.ResponseType.Ok);
      dialog.AddButton("Cancel",Gtk.ResponseType.Cancel);
      dialog.VBox.Add(new Gtk.Label(title));
      Gtk.Entry text = new Gtk.Entry();
      dialog.VBox.Add(text);
      dialog.ShowAll();
      if (dialog.Run()==(int)Gtk.ResponseType.Ok) {
        string rv = text.Text;
        dialog.Destroy();
        return rv;
      } else {
        dialog.Destroy();
        throw new Orienteering.Standard.None();
      }
    }

    // funckcia na vratenie hodnoty typu int zadanej uzivatelom
    public static int Code(Gtk.Window win, string title) {
      int rv;
      try {
        // A cancelled dialog and an invalid number both end up as None. For an invalid number,
        // String2Int32 has already shown its error dialog.
        rv = String2Int32(Dialog(win, title));
      } catch {
        throw new Orienteering.Standard.None();
      }
      return rv;
    }

    // funckcia na vratenie hodnoty typu string zadanej uzivatelom
    public static string Name(Gtk.Window win, string title) {
      // Passes the entered text through unchanged, including an empty string. A cancel propagates
      // as None.
      return Dialog(win, title);
    }

    // konstruktory na definicie stlpceckov tabulky (textovy)
    public static Gtk.TreeViewColumn treeColText(string title, Gtk.TreeCellDataFunc func,
      Gtk.EditedHandler edited) {
      // Defaults the wrap width to 400.
      return treeColText(title, func, edited, 400);
    }
      public static Gtk.TreeViewColumn treeColText(string title, Gtk.TreeCellDataFunc func,
        Gtk.EditedHandler edited, int width) {
      Gtk.CellRendererText renderText = new Gtk.CellRendererText();
      // The cell is editable only when an edit handler is given. A null handler gives a read-only
      // column, as used for the course length.
      if (edited!=null) {
        renderText.Editable = true;
        renderText.Edited += edited;
      } else {
        renderText.Editable = false;
      }
      renderText.WrapWidth = width;      
      Gtk.TreeViewColumn column = new Gtk.TreeViewColumn();
      column.Title = title;
      column.PackStart(renderText, true);
      column.SetCellDataFunc(renderText, func);
      return column;
    }

    // konstruktory na definicie stlpceckov tabulky (combo)
    public static Gtk.TreeViewColumn treeColComb(string title, Gtk.ListStore tmpListStore,
        Gtk.TreeCellDataFunc func, Gtk.EditedHandler edited) {
      // Without a handler, Editable is left at the renderer's default rather than being set
      // explicitly.
      Gtk.CellRendererCombo renderCombo = new Gtk.CellRendererCombo();
      if (edited!=null) {
        renderCombo.Editable = true;
        renderCombo.Edited += edited;
      }
      renderCombo.Model = tmpListStore;
      // HasEntry false limits the choice to rows of the model. TextColumn 0 shows the model's
      // first column, so that column must hold strings.
      renderCombo.HasEntry = false;
      renderCombo.TextColumn = 0;
      Gtk.TreeViewColumn column = new Gtk.TreeViewColumn();
      column.Title = title;
      column.PackStart(renderCombo, true);
      column.SetCellDataFunc(renderCombo, func);
      return column;
    }

    public static Gtk.TreeViewColumn treeColRadio(string title, Gtk.TreeCellDataFunc func,
      Gtk.ToggledHandler edited) {
      Gtk.CellRendererToggle renderToggle = new Gtk.CellRendererToggle();
      // The renderer does not change its own state when clicked. The Toggled handler must update
      // the data, and the cell data function then redraws the cell from it.
      renderToggle.Activatable = true;
      renderToggle.Toggled += edited;
      // Radio only changes how the toggle is drawn; keeping a single row active is left to the
      // handler and render function.
      renderToggle.Radio = true;
      Gtk.TreeViewColumn column = new Gtk.TreeViewColumn();
      column.Title = title;
      column.PackStart(renderToggle, true);
      column.SetCellDataFunc(renderToggle, func);
      return column;
    }

    public static Gtk.TreeViewColumn treeColTogg(string title, Gtk.TreeCellDataFunc func,
      Gtk.ToggledHandler edited) {
      Gtk.CellRendererToggle renderToggle = new Gtk.CellRendererToggle();
      renderToggle.Activatable = true;
      renderToggle.Toggled += edited;
      // Identical to treeColRadio except that the toggle is drawn as a checkbox.
      renderToggle.Radio = false;
      Gtk.TreeViewColumn column = new Gtk.TreeViewColumn();
      column.Title = title;
      column.PackStart(renderToggle, true);
      column.SetCellDataFunc(renderToggle, func);
      return column;
    }

    public static void Error(string s)
    {
      // Has no parent window. Run blocks until the user closes the dialog, and then it is
      // destroyed.
      Gtk.MessageDialog dialog = new Gtk.MessageDialog(null, Gtk.DialogFlags.DestroyWithParent,
        Gtk.MessageType.Error, Gtk.ButtonsType.Close, s);
      dialog.Run();
      dialog.Destroy();
    }

    public static void Info(string s)
    {
      Gtk.MessageDialog dialog = new Gtk.MessageDialog(null, Gtk.DialogFlags.DestroyWithParent,
        Gtk.MessageType.Info, Gtk.ButtonsType.Close, s);
      dialog.Run();
      dialog.Destroy();
    } 
    
    // prepocitanie suradnic na mape
    public static void MapPoint(double a, double b, Gtk.ScrolledWindow scr, out double x,
      out double y) {
      // Converts a point in the visible area to map coordinates. It adds the scroll offset,
      // subtracts 2 and divides by the zoom. For example, an offset of 100 with a = 52 and a zoom
      // of 2 gives (100+52-2)/2 = 75.
      x = (scr.Hadjustment.Value+a-2)/Config.Zoom;
      y = (scr.Vadjustment.Value+b-2)/Config.Zoom;
    }

  }

  public enum ExportFormat {
    PS, PDF, SVG, PNG
  }
}

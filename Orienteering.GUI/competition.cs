/*
 * Shows a competition's clubs and their runners in a two-level Gtk tree and lets the user rename,
 * add, delete and edit them, writing changes back through the competition data and a database
 * handle. Competition wraps the data object. Runners fills a TreeStore whose single object column
 * holds the Club and Runner objects themselves. Runners must run before anything else here,
 * because it sets the store and database that the renderers, edit handlers and nested view all
 * use. The nested RunnersTreeView adds a right-click menu whose handlers act on the row remembered
 * at click time, opening modal dialogs for club details, runner details and a runner's stages and
 * categories.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Orienteering.Standard;
using Orienteering.Competition;

namespace Orienteering.GUI {

    public class Competition {

        /// <summary>
        /// Underlying competition model; the properties and methods here delegate to it, passing
        /// the database's own data object where one is needed.
        /// </summary>
        internal Orienteering.Competition.Competition data;

        /// <summary>
        /// Held for callers through DrawStage; nothing in this class reads it.
        /// </summary>
        private Stage drawStage;
        /// <summary>
        /// Set by Runners and used by EditName and the nested view for every save, delete and
        /// lookup, so it is null until Runners has run.
        /// </summary>
        private DataBase db;
        private RunnersTreeView tree;
        /// <summary>
        /// Depth 0 rows hold a Club and depth 1 rows hold a Runner under its club; the nested view
        /// reaches this store through its static competition reference.
        /// </summary>
        private Gtk.TreeStore RunnersTreeStore;

        public Competition(Orienteering.Competition.Competition _data) {
           data = _data;
        }

        public string Name {
            get { return data.Name; }
            set { data.Name = value; }
        }

        public Stage DrawStage {
            set { drawStage = value; }
            get { return drawStage; }
        }

        public void Save(string path, DataBase dataBase) {
            data.Save(path, dataBase.data);
        }

        /// <summary>
        /// Wraps a new GUI Stage around the data stage with that number on each call, so two calls
        /// give two distinct wrapper objects.
        /// </summary>
        public Stage Stage(int number, DataBase dataBase) {
            return new Stage(data.Stage(number,dataBase.data));
        }

        /// <summary>
        /// Loads the data competition from path using the database's data and wraps it; Save is the
        /// matching writer.
        /// </summary>
        public static Competition Open(string path, DataBase dataBase) {
            return new Competition(Orienteering.Competition.Competition.Open(path, dataBase.data));
        }

        /// <summary>
        /// Builds the runners panel: one top-level row per club from the database, each with that
        /// club's runners appended as children, then a tree view in a viewport and scroller below
        /// an add-club button. Calling it again replaces the store, view and database that the
        /// handlers use.
        /// </summary>
        public Gtk.VBox Runners (DataBase dataBase) {
            db = dataBase;
            // A single column of type object, so rows keep the model objects and RenderName turns
            // them into text on each draw.
            RunnersTreeStore = new TreeStore(typeof(object));
            foreach (Club club in data.Clubs(dataBase.data)){
                TreeIter iter = RunnersTreeStore.AppendValues(club);
                List<Runner> runners = club.Runners(dataBase.data);
                foreach (Runner runner in runners){
                    RunnersTreeStore.AppendValues(iter,runner);
                }
            }
      
            // The view gets this object so its menu handlers can reach the store, the competition
            // data and the database.
            tree = new RunnersTreeView(RunnersTreeStore,this);
            tree.EnableGridLines = TreeViewGridLines.Both;
              /* Add a column to the list */
            tree.AppendColumn(Standard.treeColText("Klub/Bežec", new Gtk.TreeCellDataFunc(RenderName), new EditedHandler(EditName)));
            // The name column is editable: RenderName supplies the text and EditName saves
            // renames.
            Viewport viewport = new Viewport ();
            tree.RulesHint = true;
            viewport.Add(tree);
            ScrolledWindow scroller = new ScrolledWindow();
            scroller.Add(viewport);
            VBox vbox = new VBox();
            Button addClub = new Button("Pridať klub");
            addClub.Clicked += new EventHandler(AddClub);
            // The button is packed without expansion, so the scroller takes all remaining height.
            vbox.PackStart(addClub,false,false,2); 
            vbox.PackStart(scroller, true, true, 2);
            return vbox;
        }

        /// <summary>
        /// Adds a Club built from the competition data as a top-level row; it reaches the database
        /// only when renamed in the tree or confirmed in the club dialog.
        /// </summary>
        private void AddClub (object o, EventArgs args){
            RunnersTreeStore.AppendValues(new Club(data));
        }

        /// <summary>
        /// Depth picks the cast: depth 0 rows show the club name and depth 1 rows show the runner
        /// name, since the store never nests deeper.
        /// </summary>
        private void RenderName (TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter ){
            int depth = RunnersTreeStore.IterDepth(iter);
            switch (depth){
            case 0:
                (cell as CellRendererText).Text = (model.GetValue(iter,0) as Orienteering.Competition.Club).Name;
                break;
            case 1:
                (cell as CellRendererText).Text = (model.GetValue(iter,0) as Orienteering.Competition.Runner).Name; 
                break;
            }
        }

        /// <summary>
        /// Commit handler for the name cell: it turns the edited path string back into a row, sets
        /// the name on the club or runner according to depth, and saves it to the database at once.
        /// </summary>
        private void EditName(object o, EditedArgs args){
            TreeIter iter;
            RunnersTreeStore.GetIter(out iter,new TreePath(args.Path));
            int depth = RunnersTreeStore.IterDepth(iter);
            switch (depth){

            case 0:
                (RunnersTreeStore.GetValue(iter,0) as Orienteering.Competition.Club).Name = args.NewText;
                       (RunnersTreeStore.GetValue(iter,0) as Orienteering.Competition.Club).Save(db.data);
                break;
            case 1:
                (RunnersTreeStore.GetValue(iter,0) as Orienteering.Competition.Runner).Name = args.NewText;
                (RunnersTreeStore.GetValue(iter,0) as Orienteering.Competition.Runner).Save(db.data);
                break;
            }
        }

        /// <summary>
        /// Tree view with a right-click context menu; the menu handlers share the club, runner, row
        /// and depth captured when the menu opened.
        /// </summary>
        class RunnersTreeView: TreeView{

            /// <summary>
            /// One row of the stages dialog: a stage, the category chosen for the runner in it
            /// (null when none), and whether the row is ticked, which starts true.
            /// </summary>
            class CategoryStage{
                public Orienteering.Competition.Stage Stage;
                public Orienteering.Competition.Category Category;
                public bool ActiveStage;
                public CategoryStage (Orienteering.Competition.Stage stage, Orienteering.Competition.Category category){
                    ActiveStage = true;
                    Stage = stage;
                    Category = category; 
                }
            }

            /// <summary>
            /// Depth of the right-clicked row, 0 for a club and 1 for a runner; Edit and Editing
            /// branch on it.
            /// </summary>
            private int typ;
            /// <summary>
            /// Static, so it is shared by every instance and refers to the competition of the most
            /// recently constructed view.
            /// </summary>
            private static Competition competition;
            /// <summary>
            /// Maps each entry in the open edit dialog to its column index, which Editing uses to
            /// pick the field to update; each dialog rebuilds it.
            /// </summary>
            private static Dictionary<Widget,int> map;
            
            /*Club tmp.*/
            private Orienteering.Competition.Club club;
            /// <summary>
            /// Set only when a runner row is right-clicked, just as club is set only for club rows,
            /// so each keeps its earlier value after a click on the other kind.
            /// </summary>
            private Orienteering.Competition.Runner runner;

            /// <summary>
            /// Row under the pointer at the last right-click; AddRunner appends beneath it and
            /// Delete removes it.
            /// </summary>
            private TreeIter tmpIter;

            /* This widget is for editing Stages and categories of runners */
            private ListStore StageListStore;
            private TreeView tree2;
            /// <summary>
            /// Category names for each stage number, used as each combo row's list of choices.
            /// </summary>
            private Dictionary<int,Gtk.ListStore> categories;
            public RunnersTreeView(TreeStore a, Competition comp):base(a){
                competition = comp;
            }

            /// <summary>
            /// Only button 3 over a row opens the menu; other buttons, or a click on empty space,
            /// go to the base handler.
            /// </summary>
            protected override bool OnButtonPressEvent(Gdk.EventButton evnt) {   
                if (evnt.Button == 3) {
                    TreePath path = new TreePath();
                    GetPathAtPos(Convert.ToInt16(evnt.X),Convert.ToInt16(evnt.Y),out path);
                    TreeIter iter;
                    if (( this.Model.GetIter(out iter, path))){
                        tmpIter = iter;
                        Gtk.Menu menu = new Gtk.Menu();
                        Gtk.MenuItem edit = new MenuItem ("Upraviť");
                        edit.Activated += new EventHandler(Edit);
                        //Depth of item in tree
                        typ = competition.RunnersTreeStore.IterDepth(iter); 
                        // The object is captured now because the handlers run later and must act
                        // on this row wherever the pointer moves.
                        switch (typ){
                        case 0:
                            club = (Orienteering.Competition.Club)competition.RunnersTreeStore.GetValue(iter,0);
                            break;
                        case 1:
                            runner = (Orienteering.Competition.Runner) competition.RunnersTreeStore.GetValue(iter,0);
                            break;
                        }
                        menu.Append(edit);
                        // Runner rows get delete and stages entries; club rows get an entry to add
                        // a runner instead.
                        if (typ == 1){
                            MenuItem delete = new MenuItem("Zmazať");
                            delete.Activated += new EventHandler(Delete);
                            menu.Append(delete);
                            Gtk.MenuItem stages = new MenuItem("Etapy");
                            stages.Activated += new EventHandler(StagesActivated);
                            menu.Append(stages);
                        }else{
                            Gtk.MenuItem addRunner = new MenuItem("Pridať pretekára");
                            addRunner.Activated += new EventHandler(AddRunner);
                            menu.Append(addRunner);
                        }
                        menu.ShowAll();
                        menu.Popup();
                        // Returning true keeps the base handler from also processing this click.
                        return true;
                    }
                }
                return base.OnButtonPressEvent(evnt);
            }

            /// <summary>
            /// Appends a Runner created for the captured club under the clicked club row; it
            /// reaches the database only when it is later saved through an edit.
            /// </summary>
            private void AddRunner (object o , EventArgs args){
                competition.RunnersTreeStore.AppendValues(tmpIter,new Orienteering.Competition.Runner(club));
            }

            /// <summary>
            /// Removes the runner from the database first, then removes its row; Gtk moves tmpIter
            /// to the next row at that level or invalidates it.
            /// </summary>
            private void Delete (object o, EventArgs args){
                runner.Delete(competition.db.data);
                competition.RunnersTreeStore.Remove(ref tmpIter);
            }

            /// <summary>
            /// Modal dialog that lists every stage of the competition with a tick box and a
            /// category combo for the captured runner; ticked rows are written back on OK.
            /// </summary>
            private void StagesActivated(object o, EventArgs args){

                Gtk.Dialog dialog = new Dialog("Etapy",null,Gtk.DialogFlags.DestroyWithParent);
                dialog.AddButton("OK",Gtk.ResponseType.Ok);
                dialog.AddButton("Zavrieť",Gtk.ResponseType.Close);

                List<Orienteering.Competition.Stage> stages = competition.data.Stages(competition.db.data);
                StageListStore = new ListStore(typeof(CategoryStage));
                categories = new Dictionary<int, ListStore>(); 
                // Each row's starting category comes from the runner's result in that stage; if
                // Result throws, the row starts with a null category.
                foreach ( Orienteering.Competition.Stage stage in stages){
                    Orienteering.Competition.Category category = null;
                    try{
                        category= runner.Result(stage,competition.db.data).Category;
                    }catch{}
                    StageListStore.AppendValues(new CategoryStage(stage,category)); 
                    ListStore store = new ListStore(typeof(string));
                    foreach (Orienteering.Competition.Category cat in stage.Categories(competition.db.data)){
                      store.AppendValues(cat.Name);
                    }
                    // Keyed by stage number, so stages sharing a number would share one list, the
                    // last one built.
                    categories[stage.Number] = store;
                }
                tree2 = new TreeView(StageListStore);    
                tree2.EnableGridLines = TreeViewGridLines.Both;
                tree2.AppendColumn(Standard.treeColText("Cislo Etapy",new TreeCellDataFunc(RenderStageNum),null));
                tree2.AppendColumn(Standard.treeColTogg("Etapa",new TreeCellDataFunc(RenderStage),new ToggledHandler(EditStage)));
                // The combo starts with an empty model; RenderCategory swaps in each row's stage
                // list when the row is drawn.
                tree2.AppendColumn(Standard.treeColComb("Kategoria", new Gtk.ListStore(typeof(string)),new TreeCellDataFunc(RenderCategory),new EditedHandler(EditCategory)));
                tree2.RulesHint = true;
                Viewport viewport = new Viewport (); 

                viewport.Add(tree2);
                ScrolledWindow scroller = new ScrolledWindow();
                scroller.Add(viewport);

                dialog.VBox.PackStart(scroller,true,true,2);
                dialog.Resize(400,600);
                dialog.ShowAll();
                // Run blocks until a button is pressed; until OK, edits in the dialog change only
                // the CategoryStage objects.
                if (dialog.Run() == (int) Gtk.ResponseType.Ok){
                    foreach (object[] row in StageListStore) {
                        CategoryStage cs = (CategoryStage) row[0];
                        // Unticked rows are skipped, so any existing result stays as it is. Ticked
                        // rows give the existing result the new category; if Result throws, a new
                        // Result is created, but only when a category was chosen.
                        if (cs.ActiveStage){
                            try{
                                runner.Result(cs.Stage,competition.db.data).Category = cs.Category;
                            }catch{
                                if (cs.Category != null){
                                    new Orienteering.Competition.Result(cs.Category,runner,competition.db.data);
                                }
                            }
                        }
                    }
                }
                // Destroyed after both OK and Close.
                dialog.Destroy();
            }   

            private void RenderStageNum(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter) {
                CategoryStage cs =(CategoryStage) model.GetValue(iter,0);
                (cell as Gtk.CellRendererText).Text = (cs.Stage.Number).ToString();
            }

            private void RenderStage(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter) {
                CategoryStage cs =(CategoryStage) model.GetValue(iter,0);
                (cell as Gtk.CellRendererToggle).Active = (cs.ActiveStage);
            }

            /// <summary>
            /// Flips the tick of the clicked row in its CategoryStage; RenderStage reads the new
            /// value on the next redraw.
            /// </summary>
            private void EditStage(object o, ToggledArgs args){
                TreeIter iter;
                StageListStore.GetIter(out iter, new TreePath(args.Path));
                CategoryStage cs = (CategoryStage) StageListStore.GetValue(iter,0);
                cs.ActiveStage ^= true;
            }

            /// <summary>
            /// Points the shared combo renderer at this row's stage list before setting its text,
            /// so each row offers only categories of its own stage; a null category shows as an
            /// empty cell.
            /// </summary>
            private void RenderCategory(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter){
                CategoryStage cs = (CategoryStage) StageListStore.GetValue(iter,0);
                (cell as Gtk.CellRendererCombo).Model = categories[cs.Stage.Number];
                if (cs.Category != null){
                    (cell as Gtk.CellRendererCombo).Text = cs.Category.Name;
                }else{
                    (cell as Gtk.CellRendererCombo).Text = "";
                }
            }
            
            /// <summary>
            /// Turns the chosen name into that stage's Category object, which stays in the row
            /// until OK in StagesActivated.
            /// </summary>
            private void EditCategory(object o, EditedArgs args){
                TreeIter iter;
                StageListStore.GetIter(out iter, new TreePath(args.Path));
                CategoryStage cs = (CategoryStage) StageListStore.GetValue(iter,0);
                cs.Category = cs.Stage.Category(args.NewText, competition.db.data);
            }

            /// <summary>
            /// Dispatches on the depth captured at the right-click, using the club or runner
            /// captured then.
            /// </summary>
            private void Edit (object o, EventArgs args){
                switch (typ){
                case 0:
                    EditClub(club);
                    break;
                case 1:
                    EditRunner(runner);
                    break;
                }
            }

            /// <summary>
            /// Two labelled entries, one for the name and one for the registration number. Editing
            /// writes each change straight into the runner, so OK only saves; Close skips the save
            /// but leaves the typed values on the object.
            /// </summary>
            private void EditRunner(Orienteering.Competition.Runner runner){
                Gtk.Dialog dialog = new Dialog("Pretekár",null,Gtk.DialogFlags.DestroyWithParent);
                dialog.AddButton("OK",Gtk.ResponseType.Ok);
                dialog.AddButton("Zavrieť",Gtk.ResponseType.Close);

                map = new Dictionary<Widget, int>();
                Gtk.Table table = new Table(2,3,false);
                table.Attach(new Label("Meno"),0,1,0,1);
                table.Attach(new Label("Registračné číslo"),1,2,0,1);

                List<Widget> widgets = new List<Widget>(); 
                widgets.Add(new Gtk.Entry(runner.Name));
                widgets.Add(new Gtk.Entry(runner.RegNumber.ToString()));

                // Each entry is mapped to its column index, which is also the field number Editing
                // switches on: 0 for the name, 1 for the registration number.
                for (uint i = 0 ; i < widgets.Count ; i++){
                    if (i != 2){
                        (widgets[(int)i] as Gtk.Entry).IsEditable = true;
                        (widgets[(int)i] as Gtk.Entry).Changed += new EventHandler(Editing);
                    }
                    map[widgets[(int)i]] = (int) i; 
                    table.Attach(widgets[(int)i],i,i+1,1,2);
                }
                dialog.VBox.Add(table);
                dialog.ShowAll();
                if (dialog.Run() == (int) Gtk.ResponseType.Ok){
                   runner.Save(competition.db.data);
                }
                dialog.Destroy();
            }

            /// <summary>
            /// Same layout as EditRunner with three entries for name, abbreviation and country; the
            /// last two accept at most three characters.
            /// </summary>
            private void EditClub(Orienteering.Competition.Club club){
                Gtk.Dialog dialog = new Dialog("Klub",null,Gtk.DialogFlags.DestroyWithParent);
                dialog.AddButton("OK",Gtk.ResponseType.Ok);
                dialog.AddButton("Zavrieť",Gtk.ResponseType.Close);

                map = new Dictionary<Widget, int>();
                Gtk.Table table = new Table(2,3,false);
                table.Attach(new Label("Meno"),0,1,0,1);
                table.Attach(new Label("Skratka"),1,2,0,1);
                table.Attach(new Label("Krajina"),2,3,0,1);

                List<Widget> widgets = new List<Widget>(); 
                widgets.Add(new Gtk.Entry(club.Name));
                widgets.Add(new Gtk.Entry(club.Abbreviation));
                widgets.Add(new Gtk.Entry(club.Country));

                for (int i = 0 ; i < widgets.Count ; i++){
                    (widgets[i] as Gtk.Entry).IsEditable = true;
                    (widgets[i] as Gtk.Entry).Changed += new EventHandler(Editing);
                    if (i > 0){
                        (widgets[i] as Gtk.Entry).MaxLength = 3;
                    }
                    // This index order must match the cases in Editing: 0 for the name, 1 for the
                    // abbreviation, 2 for the country.
                    map[widgets[i]] = i; 
                    table.Attach(widgets[i],(uint) i,(uint) (i+1),1,2);
                }
                    
                dialog.VBox.Add(table);
                dialog.ShowAll();
                if (dialog.Run() == (int) Gtk.ResponseType.Ok){
                    club.Save(competition.db.data);
                }
                dialog.Destroy();
            }

            /// <summary>
            /// Change handler shared by both dialogs: typ tells whether the club or the runner is
            /// being edited, and the entry's mapped index tells which field.
            /// </summary>
            private void Editing(object o, EventArgs args){
                Gtk.Entry entry = (Gtk.Entry) o;
                switch (typ){
                case 0:
                    switch (map[entry]){
                    case 0:
                        club.Name = entry.Text;
                        break;
                    case 1:
                        club.Abbreviation = entry.Text;
                        break;
                    case 2:
                        club.Country = entry.Text;
                        break;
                    }
                    break;
                case 1:
                    switch (map[entry]){
                    case 0:
                        runner.Name = entry.Text;
                        break;
                    case 1:
                        // If the conversion throws, the registration number keeps its previous
                        // value, so a partly typed entry causes no error.
                        try{
                            runner.RegNumber = Standard.String2Int32(entry.Text);
                        }catch{}
                        break;
                    }
                    break;
                }
            }
        }
    }
}

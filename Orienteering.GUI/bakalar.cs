/*
 * A GTK front end for building and running an orienteering competition: the window comes from a
 * Glade file, and the loaded Competition and its DataBase wrapper are held as shared state. The
 * user places starts, controls and finishes on a stage map by clicking, edits courses, categories,
 * runners and results in modal dialogs, and saves or exports. A toolbar button sets Config.Mode,
 * and the next click in the scrolled window adds one object at the clicked map point. Zoom
 * handlers change Config.Zoom and pass the old/new ratio to Zmena, which resizes and re-scrolls
 * before enabling painting through OnExposed. Most handlers do nothing while no competition is
 * loaded.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using Gtk;
using Mono.Unix;
using Orienteering.Competition;

namespace Orienteering.GUI
{
	/// <summary>
	/// Thin wrapper over the competition-layer DataBase; `data` is internal so handlers below can
	/// pass dataBase.data straight to competition-layer calls.
	/// </summary>
	public class DataBase{
		internal Orienteering.Competition.DataBase data;
		public DataBase(){data = new Orienteering.Competition.DataBase();}
		public DataBase(Orienteering.Competition.DataBase data){this.data=data;}
		public void Close()
		{
			data.Close();
		}
	}
	
	public class MainApp
	{
		/// <summary>
		/// Null until a file is opened or a new competition is created; most handlers return early
		/// while it is null.
		/// </summary>
		private Competition comp;
		private DataBase dataBase;
		/// <summary>
		/// Null means Save falls through to Save As; set by opening, Save As, and cleared by New.
		/// </summary>
		string opened_file;
		/// <summary>
		/// Starts false, so OnExposed paints nothing until Zmena has run once with a stage that has
		/// a map.
		/// </summary>
		bool zmena_expose = false;
		[Glade.Widget] private Gtk.DrawingArea drawingarea1;
		[Glade.Widget] internal Gtk.Window window1;   
		[Glade.Widget] private ScrolledWindow scrolledwindow1;
		[Glade.Widget] private Gtk.Entry entry1;
		/// <summary>
		/// These lists, stores and trees are filled by OnAddCourseActivate; OnAddControl2Course and
		/// OnDelControl read tree1, tree2 and the stores, so they work only after that dialog has
		/// built them.
		/// </summary>
		List<Orienteering.Competition.Start> starts;
		List<Orienteering.Competition.Finish> finishes;
		Gtk.ListStore ControlListStore;
		Gtk.ListStore ObjectListStore;
		TreeView tree1,tree2;
                /// <summary>
                /// Application.Init must run before Glade loads the window; Autoconnect then binds
                /// the [Glade.Widget] fields and handler methods by name. Application.Run blocks,
                /// so the constructor returns only after Application.Quit.
                /// </summary>
                public MainApp(string[] args)
		{
			Gtk.Application.Init();
		        Glade.XML gxml = new Glade.XML(null, "bakalar.glade", "window1", null);
			gxml.Autoconnect(this);
			Config.Dpi = 150;
			drawingarea1.ExposeEvent += new Gtk.ExposeEventHandler(OnExposed);
			scrolledwindow1.KeyPressEvent += new Gtk.KeyPressEventHandler(KeyPressHandler);
			scrolledwindow1.ButtonPressEvent += new Gtk.ButtonPressEventHandler(ButtonPressHandler);
			if (args.Length>0){
				try{
                        	    dataBase = new DataBase();
				    opened_file = args[0];
				    // If Open throws, comp stays null; if Stage(1) throws, comp is set with no
				    // DrawStage. Zmena(1) below checks both, so the window still opens empty.
				    comp = Competition.Open(args[0],dataBase);
				    comp.DrawStage = comp.Stage(1,dataBase);
				} catch(Exception e){
				    Standard.Error("Zlyhalo otvorenie suboru");
				    Console.WriteLine(e.ToString());
				}
			}
			window1.Resize(500,500);
			window1.ShowAll();Zmena(1);Application.Run();
		}
		/// <summary>
		/// Catalog must be initialised before the window is built so the Catalog.GetString titles
		/// of file choosers are looked up in ./locale.
		/// </summary>
		public static void Main (string[] args)
		{
			Catalog.Init("Main", "./locale");
			new MainApp(args);
		}
		/// <summary>
		/// Keeps the centre of the visible page fixed across a zoom change; pom is old zoom divided
		/// by new zoom. Example: Value 100, PageSize 200 gives centre 200; with pom 0.5 the new
		/// centre is 400 and the returned Value is 300.
		/// </summary>
		double ChangeAdjustment(Gtk.Adjustment a, double pom)
		{
			double half = a.Value+a.PageSize/2;
			return half/pom-a.PageSize/2;
		}
		/// <summary>
		/// pom is the old/new zoom ratio passed on to ChangeAdjustment; a value of 1 leaves the
		/// scroll positions as they are and only resizes the area.
		/// </summary>
		void Zmena(double pom)
		{
			if (comp!=null && comp.DrawStage!=null && comp.DrawStage.map!=null){
				// Painting is disabled while size and scroll values change, then enabled and
				// forced once with a direct OnExposed call.
				zmena_expose = false;
				// Size request is the map size times Zoom, rounded up so the last partial pixel is
				// still covered.
				drawingarea1.SetSizeRequest((int)Math.Ceiling(comp.DrawStage.map.Width*Config.Zoom),(int)Math.Ceiling(comp.DrawStage.map.Height*Config.Zoom));
		    		scrolledwindow1.Hadjustment.Value = ChangeAdjustment(scrolledwindow1.Hadjustment,pom);
		    		scrolledwindow1.Vadjustment.Value = ChangeAdjustment(scrolledwindow1.Vadjustment,pom);
				zmena_expose = true;
				OnExposed(null,null);
				// Shows zoom as a percentage, e.g. Zoom 1.5 gives "150%".
				entry1.Text = Math.Round(100*Config.Zoom)+"%";
		    	}
		}
		/// <summary>
		/// Closes the database before leaving the main loop; RetVal true marks the delete event as
		/// handled.
		/// </summary>
		void OnWindowDeleteEvent (object o, DeleteEventArgs args)
                {
                        if (dataBase!=null){
				dataBase.Close();
			}
                        Application.Quit();
                        args.RetVal = true;
                }
		void OnQuitActivated (object o, EventArgs args)
                {
                        if (dataBase!=null){
				dataBase.Close();
			}
                        Application.Quit();
                }
		/// <summary>
		/// Each key is tested independently; zoom keys save the old zoom first so Zmena gets the
		/// old/new ratio.
		/// </summary>
		void KeyPressHandler(object obj, KeyPressEventArgs args)
		{
     			double pom = Config.Zoom;
     			if (args.Event.Key == Gdk.Key.KP_Add){
        			Config.Zoom /= Config.ZoomFactor;
        			Zmena(pom/Config.Zoom);
     			}
     			if (args.Event.Key == Gdk.Key.KP_Subtract){
        			Config.Zoom *= Config.ZoomFactor;
        			Zmena(pom/Config.Zoom);
     			}
		        if (args.Event.Key == Gdk.Key.KP_Multiply){
        			// Resetting to 1 makes the ratio simply the old zoom, e.g. from 2 the ratio
        			// passed is 2.
        			Config.Zoom = 1;
        			Zmena(pom);
     			}
		        if (args.Event.Key == Gdk.Key.KP_Divide){
				Config.DrawMap = !Config.DrawMap;
           			OnExposed(null,null);
     			}

 		}
		void OnDrawMapActivate(object obj, EventArgs args)
		{
			Config.DrawMap = ((Gtk.CheckMenuItem)obj).Active;
           		OnExposed(null,null);
		}
		/// <summary>
		/// Standard.MapPoint turns the click position relative to the scrolled window into map
		/// coordinates x, y for the new object.
		/// </summary>
		void ButtonPressHandler(object obj, ButtonPressEventArgs args)
		{
			if (comp==null) return;
			double x,y;
			Standard.MapPoint(args.Event.X, args.Event.Y, scrolledwindow1,out x,out y);
			int code=0;
			if (Config.Mode==Config.GUIMode.Start){
			    try{
				// A None exception from the prompt is caught and ignored, so nothing is added;
				// AlreadyExists reports the entered number.
				code = Standard.Code(window1, "Zadajte číslo štartu");
				comp.DrawStage.AddObject(new Start(x,y,code,comp.DrawStage),dataBase);
				OnExposed(null,null);
			    } catch(Orienteering.Standard.AlreadyExists){
				Standard.Error("Štart č. "+code.ToString()+" už existuje");
			    } catch (Orienteering.Standard.None){
			    }
			}
			if (Config.Mode==Config.GUIMode.Control){
			    try{
				code = Standard.Code(window1, "Zadajte číslo kontroly");
				comp.DrawStage.AddObject(new Control(x,y,code,comp.DrawStage),dataBase);
				OnExposed(null,null);
			    } catch(Orienteering.Standard.AlreadyExists){
				Standard.Error("Kontrola č. "+code.ToString()+" už existuje");
			    } catch (Orienteering.Standard.None){
			    }
			}
			if (Config.Mode==Config.GUIMode.Finish){
			    try{
				code = Standard.Code(window1, "Zadajte číslo cieľa");
				comp.DrawStage.AddObject(new Finish(x,y,code,comp.DrawStage),dataBase);
				OnExposed(null,null);
			    } catch(Orienteering.Standard.AlreadyExists){
				Standard.Error("Cieľ č. "+code.ToString()+" už existuje");
			    } catch (Orienteering.Standard.None){
			    }
			}
			// Every click clears the mode and restores the arrow cursor, so one button press arms
			// exactly one placement.
			Config.Mode=Config.GUIMode.None;
			drawingarea1.GdkWindow.Cursor = new Gdk.Cursor (Gdk.CursorType.LeftPtr);
		}
		/// <summary>
		/// Called both by GTK and directly with null arguments, which are ignored. A fresh Graphics
		/// is taken from the drawable on each call and scaled by Zoom, so DrawStage.Draw works in
		/// unscaled map units. comp is non-null here because zmena_expose is only set after Zmena's
		/// null checks and comp is never reset to null.
		/// </summary>
		void OnExposed(object o, ExposeEventArgs args)
		{
			if (zmena_expose){
		    		Graphics g = Gtk.DotNet.Graphics.FromDrawable(drawingarea1.GdkWindow, true);
		    		g.SmoothingMode = SmoothingMode.HighQuality;
				g.ScaleTransform((float)Config.Zoom,(float)Config.Zoom);
				comp.DrawStage.Draw(g,dataBase);
			}
		}
		/// <summary>
		/// The three placement buttons differ only in the mode they arm; the cross cursor signals
		/// that the next click places an object.
		/// </summary>
		void OnButton1Pressed (object o,EventArgs args)
		{
			drawingarea1.GdkWindow.Cursor = new Gdk.Cursor (Gdk.CursorType.Cross);
			Config.Mode = Config.GUIMode.Start;
		}
		void OnButton2Pressed (object o,EventArgs args)
		{
			drawingarea1.GdkWindow.Cursor = new Gdk.Cursor (Gdk.CursorType.Cross);
			Config.Mode = Config.GUIMode.Control;
		}
		void OnButton3Pressed (object o,EventArgs args)
		{
			drawingarea1.GdkWindow.Cursor = new Gdk.Cursor (Gdk.CursorType.Cross);
			Config.Mode = Config.GUIMode.Finish;
		}
		void OnZoomInPressed(object o, EventArgs args)
		{
			double pom = Config.Zoom;
      			Config.Zoom /= Config.ZoomFactor;
      			Zmena(pom/Config.Zoom);
		}
		void OnZoomOutPressed(object o, EventArgs args)
		{
			double pom = Config.Zoom;
      			Config.Zoom *= Config.ZoomFactor;
      			Zmena(pom/Config.Zoom);
		}
		/// <summary>
		/// Accepts text ending in "%" after trailing whitespace is trimmed; the last '%' is removed
		/// and the rest read as a percentage, e.g. "200%" gives Zoom 2. Anything without '%' or
		/// failing to parse restores the entry to the current zoom instead.
		/// </summary>
		void OnZoomEditingDone(object o, EventArgs args)
		{
			string text = entry1.Text;
			double pom = Config.Zoom;
			try{
				if (text.TrimEnd(null).EndsWith("%")){
					Config.Zoom = Convert.ToDouble(text.Remove(text.LastIndexOf('%'),1))/100;
					Zmena(pom/Config.Zoom);
				}else{
					throw new Exception();
				}
			}catch{
				entry1.Text = Math.Round(100*Config.Zoom)+"%";
			}
		}
		/// <summary>
		/// Builds a fresh competition-layer database and competition, creating stages numbered 1 to
		/// the entered count, then wraps both for the GUI and shows stage 1. A count below 1 is
		/// rejected before anything is created; cancelling either prompt leaves the current state
		/// unchanged.
		/// </summary>
		void OnNewActivate(object o, EventArgs args)
		{
			try{
				string name = Standard.Name(window1, "Zadajte názov nových pretekov");
				int stages = Standard.Code(window1, "Zadajte počet etáp");
				if (stages<1){Standard.Error("Zlý počet etáp");return;}
				Orienteering.Competition.DataBase pom = new Orienteering.Competition.DataBase();
				Orienteering.Competition.Competition comp = new Orienteering.Competition.Competition(name,pom);
				for (int i=0;i<stages;i++){
					new Orienteering.Competition.Stage(i+1,"", comp, pom);
				}
				this.comp = new Competition(comp);
				dataBase = new DataBase(pom);
				this.comp.DrawStage = this.comp.Stage(1,dataBase);
				// Cleared so the next Save asks for a file name instead of overwriting the
				// previously opened file.
				opened_file = null;
			}catch(Orienteering.Standard.None){
			}
		}
		void OnStageActivate(object o, EventArgs args)
		{
			if (comp==null) return;
			try{
				int code = Standard.Code(window1, "Zadajte číslo etapy, ktorá sa má zobrazovať");
				// If Stage throws DoesntExist the assignment does not happen and the current stage
				// stays displayed.
				comp.DrawStage = comp.Stage(code,dataBase);
				OnExposed(null,null);
			}catch(Orienteering.Standard.None){
			}catch(Orienteering.Standard.DoesntExist){
				Standard.Error("Taká etapa neexistuje");
			}
		}
		/// <summary>
		/// Embeds the stage's course editor widget; on OK the map is redrawn and then the stage is
		/// saved, while Cancel discards without saving.
		/// </summary>
		void OnCourseActivate(object o, EventArgs args)
		{
			if (comp==null) return;
			Dialog dialog = new Dialog("Trate", window1, DialogFlags.DestroyWithParent);
        		dialog.VBox.Add(comp.DrawStage.Courses(dataBase));
        		dialog.AddButton("OK", ResponseType.Ok);
        		dialog.AddButton("Cancel", ResponseType.Cancel);
			dialog.Modal = true;
			dialog.Resize(400,600);
        		dialog.ShowAll(); 
 			if (dialog.Run() == (int) ResponseType.Ok){
        			OnExposed(null,null);
				comp.DrawStage.Save(dataBase);
      			}
      			dialog.Destroy();
		}
		/// <summary>
		/// The dialog response is ignored here; it only closes the categories widget.
		/// </summary>
		void OnCategoriesActivate(object o, EventArgs args)
		{
			if (comp==null) return;
			Dialog dialog = new Dialog("Kategórie", window1, DialogFlags.DestroyWithParent);
        		dialog.VBox.Add(comp.DrawStage.Categories(dataBase));
        		dialog.AddButton("OK", ResponseType.Ok);
        		dialog.AddButton("Cancel", ResponseType.Cancel);
			dialog.Modal = true;
			dialog.Resize(400,600);
        		dialog.ShowAll(); 
			dialog.Run();
      			dialog.Destroy();
		}
		void OnRunnersActivate(object o, EventArgs args)
		{
			if (comp==null) return;
			Dialog dialog = new Dialog("Pretekari", window1, DialogFlags.DestroyWithParent);
        		dialog.VBox.Add(comp.Runners(dataBase));
        		dialog.AddButton("OK", ResponseType.Ok);
        		dialog.AddButton("Cancel", ResponseType.Cancel);
			dialog.Modal = true;
			dialog.Resize(400,600);
        		dialog.ShowAll(); 
 			if (dialog.Run() == (int) ResponseType.Ok){
      			}
      			dialog.Destroy();
		}
		/// <summary>
		/// Calls DrawTimes on every category of the displayed stage; the success message is shown
		/// even when the stage has no categories.
		/// </summary>
		void OnDrawTimesActivate(object o, EventArgs args)
		{
			if (comp==null) return;
			foreach (Orienteering.Competition.Category c in comp.DrawStage.data.Categories(dataBase.data)){
				c.DrawTimes(dataBase.data);
			}
			Standard.Info("Štartové časy úspešne vylosované");
		}
		/// <summary>
		/// Course(name) is used as an existence test: a normal return means the name is taken, and
		/// only a DoesntExist exception opens the new-course dialog.
		/// </summary>
		void OnAddCourseActivate(object o, EventArgs args)
		{
			if (comp==null) return;
			string name = null;
			try{
				name = Standard.Name(window1, "Zadajte názov novej trate");
				comp.DrawStage.Course(name,dataBase);
				Standard.Error("Trať "+name+" už existuje");
			} catch(Orienteering.Standard.None){
			} catch(Orienteering.Standard.DoesntExist){
				// The course object is created before the dialog but is saved only when OK is
				// pressed.
				Orienteering.Competition.Course course = new Orienteering.Competition.Course(name,comp.DrawStage.data);
				starts = comp.DrawStage.data.Starts(dataBase.data);
				finishes = comp.DrawStage.data.Finishes(dataBase.data);
				Dialog dialog = new Dialog("Nová trať", window1, DialogFlags.DestroyWithParent);
				HBox box1 = new HBox();
				box1.Add(new Label("Štart:"));
				ComboBox comboStart = comp.DrawStage.Starts(dataBase);
				box1.Add(comboStart);
				box1.Add(new Label("Cieľ:"));
				ComboBox comboFinish = comp.DrawStage.Finishes(dataBase);
				box1.Add(comboFinish);
				HBox box2 = new HBox();
				// Left list holds every control number of the stage; the right list is the course
				// sequence, built with + and - and allowed to repeat a control.
				ControlListStore = new Gtk.ListStore (typeof (string));
				foreach (Orienteering.Competition.Control control in comp.DrawStage.data.Controls(dataBase.data)){
					ControlListStore.AppendValues(control.Number.ToString());
				}
				tree1 = new Gtk.TreeView(ControlListStore);
                		tree1.EnableGridLines = TreeViewGridLines.Both;
                		tree1.RulesHint = true;
				tree1.AppendColumn("Kontroly", new Gtk.CellRendererText (), "text", 0);
				Viewport view11 = new Viewport();
				view11.Add(tree1);
				ScrolledWindow scroll1 = new ScrolledWindow();
				scroll1.Add(view11);
				box2.PackStart(scroll1,true,true,1);
				VBox box21 = new VBox();
				Button button1 = new Button("+");
				Button button2 = new Button("-");
				button1.Clicked += new EventHandler(OnAddControl2Course);
				box21.Add(button1);
				button2.Clicked += new EventHandler(OnDelControl);
				box21.Add(button2);
				box2.PackStart(box21,false,false,2);
				ObjectListStore = new Gtk.ListStore (typeof (string));
				tree2 = new Gtk.TreeView(ObjectListStore);
                		tree2.EnableGridLines = TreeViewGridLines.Both;
                		tree2.RulesHint = true;
				tree2.AppendColumn("Trať", new Gtk.CellRendererText (), "text", 0);
				Viewport view12 = new Viewport();
				view12.Add(tree2);
				ScrolledWindow scroll2 = new ScrolledWindow();
				scroll2.Add(view12);
				box2.PackStart(scroll2,true,true,1);
				dialog.VBox.PackStart(box1,false,false,2);
				dialog.VBox.PackStart(box2,true,true,2);
		        	dialog.AddButton("OK", ResponseType.Ok);
		        	dialog.AddButton("Cancel", ResponseType.Cancel);
				dialog.Modal = true;
		        	dialog.ShowAll(); 
				dialog.Resize(400,600);
				TreeIter iter;
		 		// On OK the course gets the chosen start, then the controls in right-list order,
		 		// then the chosen finish, and is saved; a DoesntExist from these lookups is
		 		// reported as a request to choose start and finish.
		 		if (dialog.Run() == (int) ResponseType.Ok){
				    try{
					course.AddObject(comp.DrawStage.data.Start(Convert.ToInt32(comboStart.ActiveText),dataBase.data));
					if (ObjectListStore.GetIterFirst(out iter)){
						do{
							course.AddObject(comp.DrawStage.data.Control(Convert.ToInt32(ObjectListStore.GetValue(iter,0)),dataBase.data));
						}while(ObjectListStore.IterNext(ref iter));
					}
					course.AddObject(comp.DrawStage.data.Finish(Convert.ToInt32(comboFinish.ActiveText),dataBase.data));
					course.Save(dataBase.data);
				    }catch(Orienteering.Standard.DoesntExist){
					Standard.Error("Vyberte štart a cieľ");
				    }
		      		}
		      		dialog.Destroy();
			}
		}
		/// <summary>
		/// Copies the row under tree1's cursor to the end of the course list; with no cursor row
		/// nothing happens.
		/// </summary>
		void OnAddControl2Course(object o, EventArgs args)
		{
			TreePath path;
			TreeViewColumn col;
			tree1.GetCursor(out path,out col);
			if (path!=null){
				TreeIter iter;
				ControlListStore.GetIter(out iter,path);
				ObjectListStore.AppendValues(ControlListStore.GetValue(iter,0));
			}
		}
		/// <summary>
		/// Removes the row under tree2's cursor from the course list; with no cursor row nothing
		/// happens.
		/// </summary>
		void OnDelControl(object o, EventArgs args)
		{
			TreePath path;
			TreeViewColumn col;
			tree2.GetCursor (out path, out col);
			if (path!=null){
				TreeIter iter;
				ObjectListStore.GetIter(out iter,path);
				ObjectListStore.Remove(ref iter);
			}
		}
		void OnSaveAsActivate(object o, EventArgs args)
		{
			if (comp==null) return;
			FileChooserDialog chooser = new FileChooserDialog (Catalog.GetString ("Save File As"), window1, FileChooserAction.Save, Gtk.Stock.Cancel, ResponseType.Cancel, Gtk.Stock.Save, ResponseType.Accept);
			ResponseType response = (ResponseType) chooser.Run ();
			chooser.Hide ();
			if(response == ResponseType.Accept){
				comp.Save(chooser.Filename,dataBase);
				// Remembering the path makes later Save calls write to this file without asking.
				opened_file = chooser.Filename;
			}
			chooser.Destroy();
		}
		/// <summary>
		/// With no remembered path this behaves as Save As.
		/// </summary>
		void OnSaveActivate(object o, EventArgs args)
		{
			if (comp==null) return;
			if (opened_file==null) OnSaveAsActivate(o,args);
			else comp.Save(opened_file,dataBase);
		}
		/// <summary>
		/// Both exports write the displayed stage's data to the chosen file through the competition
		/// layer.
		/// </summary>
		void OnExportStartListActivate(object o, EventArgs args)
		{
			if (comp==null) return;
			FileChooserDialog chooser = new FileChooserDialog (Catalog.GetString ("Export Startlist"), window1, FileChooserAction.Save, Gtk.Stock.Cancel, ResponseType.Cancel, Gtk.Stock.Save, ResponseType.Accept);
			ResponseType response = (ResponseType) chooser.Run ();
			chooser.Hide ();
			if(response == ResponseType.Accept){
				comp.DrawStage.data.StartList(chooser.Filename,dataBase.data);
			}
			chooser.Destroy();
		}
		void OnExportResultsActivate(object o, EventArgs args)
		{
			if (comp==null) return;
			FileChooserDialog chooser = new FileChooserDialog (Catalog.GetString ("Export Startlist"), window1, FileChooserAction.Save, Gtk.Stock.Cancel, ResponseType.Cancel, Gtk.Stock.Save, ResponseType.Accept);
			ResponseType response = (ResponseType) chooser.Run ();
			chooser.Hide ();
			if(response == ResponseType.Accept){
				comp.DrawStage.data.Results(chooser.Filename,dataBase.data);
			}
			chooser.Destroy();
		}
		void OnMapChangeActivate(object o, EventArgs args)
		{
			if (comp==null) return;
			FileChooserDialog chooser = new FileChooserDialog (Catalog.GetString ("Open map"), window1, FileChooserAction.Save, Gtk.Stock.Cancel, ResponseType.Cancel, Gtk.Stock.Ok, ResponseType.Accept);
			ResponseType response = (ResponseType) chooser.Run ();
			chooser.Hide ();
			if(response == ResponseType.Accept){
				// Zmena(1) keeps scroll positions and recomputes the drawing area size from the
				// new map's dimensions.
				comp.DrawStage.MapPath = chooser.Filename;
				Zmena(1);
			}
			chooser.Destroy();

		}
		/// <summary>
		/// Collects the results of every category of the displayed stage and offers their runners'
		/// names; row 0 holds headings, row 1 the name box, minutes and seconds entries and result
		/// type.
		/// </summary>
		void OnAddResultActivate(object o, EventArgs args)
		{
			if (comp==null) return;
			Dialog dialog = new Dialog("Pridať výsledok", window1, DialogFlags.DestroyWithParent);
        		dialog.AddButton("OK", ResponseType.Ok);
        		dialog.AddButton("Cancel", ResponseType.Cancel);
			Table table = new Table(2,3,false);
			table.Attach(new Label("Meno"),0,1,0,1);
			table.Attach(new Label("Dobehový čas"),1,3,0,1);
			table.Attach(new Label("Typ výsledku"),3,4,0,1);
			List<Orienteering.Competition.Result> results = new List<Orienteering.Competition.Result>();
			foreach (Orienteering.Competition.Category cat in comp.DrawStage.data.Categories(dataBase.data)){
				foreach(Orienteering.Competition.Result result in cat.Results(dataBase.data)){
					results.Add(result);
				}
			}
			List<Widget> res = new List<Widget>();
			ComboBox name = ComboBox.NewText();
			ComboBox resType = ComboBox.NewText();
			resType.AppendText("Disq");
			resType.AppendText("OK");
			foreach(Orienteering.Competition.Result r in results){
				name.AppendText(r.Runner.Name);
			}
			res.Add(name);
			res.Add(new Entry());
			res.Add(new Entry());
			res.Add(resType);
			for(int i=0;i<res.Count;i++){
				if (i>0 && i<3){((Entry)res[i]).IsEditable=true;}
				table.Attach(res[i],(uint)i,(uint)(i+1),1,2);
			}
			dialog.VBox.Add(table);
			dialog.Modal = true;
        		dialog.ShowAll();
			if (dialog.Run() == (int) ResponseType.Ok){
			    try{
				// Type index 0 marks the result disqualified; index 1 sets finish to the stage
				// StartTime plus the entered minutes and seconds, e.g. 45 and 30 give StartTime
				// plus 45:30. With no type chosen the result is saved unchanged.
				Orienteering.Competition.Result r = comp.DrawStage.data.Result(name.ActiveText,dataBase.data);
				if (resType.Active==0){r.ResultType = Orienteering.Standard.ResultType.Disq;}
				if (resType.Active==1){
					r.Finish = comp.DrawStage.data.StartTime.AddMinutes(Standard.String2Int32(((Entry)res[1]).Text)).AddSeconds(Standard.String2Int32(((Entry)res[2]).Text));
					r.ResultType = Orienteering.Standard.ResultType.Ok;
				}
				r.Save(dataBase.data);
			    } catch(Orienteering.Standard.DoesntExist){
				Standard.Error("Vyberte pretekára");
			    } catch{
			    }
      			}
      			dialog.Destroy();
		}

		/// <summary>
		/// Re-runs the chooser until an existing file is accepted or the user cancels or closes it.
		/// The file is loaded into locals and copied into the fields only after stage 1 is
		/// obtained, so a failed open leaves the current competition untouched.
		/// </summary>
		void OnOpenActivate(object o, EventArgs args)
		{
			FileChooserDialog chooser = new FileChooserDialog (Catalog.GetString ("Open File"), window1, FileChooserAction.Open, Gtk.Stock.Cancel, ResponseType.Cancel, Gtk.Stock.Open, ResponseType.Accept);
			chooser.Modal = true;
			bool done=false;
			bool success=false;
			string name="";
			while (!done){
				int response = chooser.Run ();
				switch (response){
				case (int)ResponseType.Accept:
					name = chooser.Filename;
					if (File.Exists(name)){
						success=true;
						done = true;
					}
					break;
				case (int)ResponseType.Cancel:
				case (int)ResponseType.DeleteEvent:
					done = true;
					break;
				}
			}
			chooser.Hide ();
			if(success){
				try{
                        	        DataBase db = new DataBase();
				    Competition opened = Competition.Open(name,db);
				    opened.DrawStage = opened.Stage(1,db);
				    comp = opened; dataBase = db;
				    opened_file = name;
    				    Zmena(1);
    				    OnExposed(null,null);
				}catch{
				    Standard.Error("Zlyhalo otvorenie suboru");
				}
			}
		}
	}
}

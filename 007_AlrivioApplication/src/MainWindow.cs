using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Alrivio.Data;
using Alrivio.Forms;
using Alrivio.Util;

namespace Alrivio.Application
{
	/// <summary>
	/// The MDI parent of every nut window: lists the nuts and record types of the pond and its
	/// linked ponds, and holds the commands for them and for the database. The command methods take
	/// their inputs as arguments; the menu handlers ask the user for them.
	/// </summary>
	public class MainWindow : Form, INutWindowManager, IHelpProvider
	{
		public const string HELPADDRESS = "http://www.product-help.example";

		private AxPond pond;
		private NutGroup group;
		private MenuStrip menu;
		private TreeView eNuts;
		private ListView eTypes;
		private StatusStrip statusBar;
		private ToolStripStatusLabel eHint;

		public MainWindow(AxPond pond)
		{
			this.pond = pond;
			group = new NutGroup(pond);
			group.NutAdded += new NutGroupItemEventHandler(group_NutListChanged);
			group.NutChanged += new NutGroupItemEventHandler(group_NutListChanged);
			group.NutDeleted += new NutGroupItemEventHandler(group_NutListChanged);
			InitializeComponent();
			Text = "Axisbase - " + pond.AxisID + (pond is AxLocalPond ? " (" + ((AxLocalPond)pond).FilePath + ")" : "");
			RefreshNuts();
			RefreshTypes();
		}

		public NutGroup Group
		{
			get { return group; }
		}

		private void InitializeComponent()
		{
			IsMdiContainer = true;
			ClientSize = new System.Drawing.Size(1000, 700);
			StartPosition = FormStartPosition.CenterScreen;

			eNuts = new TreeView();
			eNuts.Dock = DockStyle.Fill;
			eNuts.HideSelection = false;
			eNuts.ImageList = CommonResources.Instance.NutImages;
			eNuts.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(eNuts_NodeMouseDoubleClick);
			eTypes = new ListView();
			eTypes.Dock = DockStyle.Fill;
			eTypes.View = View.Details;
			eTypes.HeaderStyle = ColumnHeaderStyle.None;
			eTypes.Columns.Add("", 230);
			eTypes.MultiSelect = false;
			eTypes.HideSelection = false;
			eTypes.DoubleClick += new EventHandler(typeBrowse_Click);
			SplitContainer sidebar = new SplitContainer();
			sidebar.Dock = DockStyle.Left;
			sidebar.Width = 260;
			sidebar.Orientation = Orientation.Horizontal;
			sidebar.SplitterDistance = 380;
			sidebar.Panel1.Controls.Add(eNuts);
			sidebar.Panel2.Controls.Add(eTypes);

			menu = new MenuStrip();
			ToolStripMenuItem database = new ToolStripMenuItem("&Database");
			database.DropDownItems.Add("Save a &copy...", null, new EventHandler(saveCopy_Click)).Enabled = pond is AxLocalPond;
			database.DropDownItems.Add("&Export to XML...", null, new EventHandler(exportXml_Click));
			database.DropDownItems.Add("&Import XML...", null, new EventHandler(importXml_Click));
			database.DropDownItems.Add(new ToolStripSeparator());
			database.DropDownItems.Add("E&xit", null, delegate { Close(); });
			ToolStripMenuItem newNut = new ToolStripMenuItem("&New");
			// NutType.Any, the last, is no type of its own.
			for (int i = 0; i < (int)NutType.Any; i++)
			{
				ToolStripItem item = newNut.DropDownItems.Add(FormsUtils.NUTDISPLAYNAMES[i], CommonResources.Instance.NutImages.Images[i], new EventHandler(nutNew_Click));
				item.Tag = (NutType)i;
			}
			ToolStripMenuItem nuts = new ToolStripMenuItem("&Blocks");
			nuts.DropDownItems.Add(newNut);
			nuts.DropDownItems.Add("&Open", null, new EventHandler(nutOpen_Click));
			nuts.DropDownItems.Add("De&sign", null, new EventHandler(nutDesign_Click));
			nuts.DropDownItems.Add("&Rename...", null, new EventHandler(nutRename_Click));
			nuts.DropDownItems.Add("&Delete", null, new EventHandler(nutDelete_Click));
			ToolStripMenuItem types = new ToolStripMenuItem("Record &Types");
			types.DropDownItems.Add("&Browse all records", null, new EventHandler(typeBrowse_Click));
			types.DropDownItems.Add("&New type...", null, new EventHandler(typeNew_Click));
			types.DropDownItems.Add("&Edit type...", null, new EventHandler(typeEdit_Click));
			types.DropDownItems.Add("&Rename type...", null, new EventHandler(typeRename_Click));
			types.DropDownItems.Add("&Delete type", null, new EventHandler(typeDelete_Click));
			ToolStripMenuItem window = new ToolStripMenuItem("&Window");
			ToolStripMenuItem help = new ToolStripMenuItem("&Help");
			help.DropDownItems.Add("&Help", null, delegate { HelpProvider_GetHelp(null, null); });
			menu.Items.AddRange(new ToolStripItem[] { database, nuts, types, window, help });
			menu.MdiWindowListItem = window;
			MainMenuStrip = menu;

			statusBar = new StatusStrip();
			eHint = new ToolStripStatusLabel();
			statusBar.Items.Add(eHint);

			Controls.Add(sidebar);
			Controls.Add(statusBar);
			Controls.Add(menu);
		}

		#region lists

		/// <summary>
		/// One node per NutType, holding the nuts of the pond and its linked ponds of that type.
		/// </summary>
		public void RefreshNuts()
		{
			eNuts.BeginUpdate();
			eNuts.Nodes.Clear();
			NutGroupItem[] all = group.GetAll();
			for (int i = 0; i < (int)NutType.Any; i++)
			{
				TreeNode typeNode = eNuts.Nodes.Add(FormsUtils.NUTDISPLAYNAMES[i]);
				typeNode.Tag = (NutType)i;
				typeNode.ImageIndex = typeNode.SelectedImageIndex = i;
				foreach (NutGroupItem it in all)
					if (it.Class == FormsUtils.NUTCLASSNAMES[i])
					{
						TreeNode node = typeNode.Nodes.Add(it.AxisID == pond.AxisID ? it.Name : it.FullName);
						node.Tag = it;
						node.ToolTipText = it.Comment;
						node.ImageIndex = node.SelectedImageIndex = i;
					}
			}
			eNuts.ExpandAll();
			eNuts.EndUpdate();
		}

		/// <summary>
		/// The qualified names of the types of the pond, system types included, and of its
		/// linked ponds.
		/// </summary>
		public void RefreshTypes()
		{
			List<string> names = new List<string>();
			foreach (string name in pond.GetLocalTypeNames(true))
				names.Add(pond.AxisID + "." + name);
			foreach (string name in pond.GetAllTypeNames())
				if (!names.Contains(name))
					names.Add(name);
			eTypes.Items.Clear();
			foreach (string name in names)
				eTypes.Items.Add(name);
		}

		/// <summary>
		/// The nuts listed under a NutType's node.
		/// </summary>
		public List<NutGroupItem> ListedNuts(NutType type)
		{
			List<NutGroupItem> ret = new List<NutGroupItem>();
			foreach (TreeNode typeNode in eNuts.Nodes)
				if ((NutType)typeNode.Tag == type)
					foreach (TreeNode node in typeNode.Nodes)
						ret.Add((NutGroupItem)node.Tag);
			return ret;
		}

		public List<string> ListedTypes()
		{
			List<string> ret = new List<string>();
			foreach (ListViewItem item in eTypes.Items)
				ret.Add(item.Text);
			return ret;
		}

		private void group_NutListChanged(NutGroup sender, NutGroupItem item)
		{
			RefreshNuts();
		}

		#endregion

		#region INutWindowManager, IHelpProvider

		public void OpenNutWindow(NutBase nut, Form dependentMaster, NutEditingContext editingContext, AxArgumentSet seedParams, Hyperlink hy)
		{
			OpenNut(nut, dependentMaster, editingContext, seedParams, hy);
		}

		/// <summary>
		/// Shows the nut in its window as a child of this one; returns the window, or null when it
		/// could not be shown (the user has been told why).
		/// </summary>
		public NutFormBase OpenNut(NutBase nut, Form dependentMaster, NutEditingContext editingContext, AxArgumentSet seedParams, Hyperlink hy)
		{
			try
			{
				NutFormBase f = FormsUtils.CreateNutForm(nut, editingContext, group);
				if (f == null)
					return null;	// CreateNutForm has shown the message
				f.Execute(editingContext, group, nut, this, this, this, seedParams, hy);
				// Some windows dispose themselves when their data cannot be loaded. Only a window
				// that stays open is tied to the window that holds its nut.
				if (f.IsDisposed)
					return null;
				if (dependentMaster != null)
					DependentFormManager.Register(dependentMaster, f, nut);
				return f;
			}
			catch (Exception ex)
			{
				MessageForm.ShowOK(this, ex.Message, null, ex);
				return null;
			}
		}

		public void HelpProvider_ShowHint(string hint, string searchTerms)
		{
			eHint.Text = hint;
		}

		public void HelpProvider_GetHelp(string searchTerms, Exception ex)
		{
			try
			{
				System.Diagnostics.Process.Start(HELPADDRESS);
			}
			catch (Exception e)
			{
				MessageForm.ShowOK(this, "Cannot open " + HELPADDRESS + ": " + e.Message);
			}
		}

		#endregion

		#region nut commands

		/// <summary>
		/// Creates a nut of the type and opens it for design; it is stored when the user saves it.
		/// </summary>
		public NutFormBase NewNut(NutType type)
		{
			Type nutClass = typeof(NutBase).Assembly.GetType("Alrivio.Forms." + FormsUtils.NUTCLASSNAMES[(int)type]);
			NutBase nut = (NutBase)Activator.CreateInstance(nutClass);
			return OpenNut(nut, null, NutEditingContext.DesignFirst, null, null);
		}

		public NutFormBase OpenNut(NutGroupItem it, NutEditingContext editingContext)
		{
			NutBase nut;
			try
			{
				nut = group.GetNut(it, null);
			}
			catch (Exception ex)
			{
				MessageForm.ShowOK(this, ex.Message, null, ex);
				return null;
			}
			return OpenNut(nut, null, editingContext, null, null);
		}

		/// <summary>
		/// Renames the nut and points the nuts that refer to it at the new name.
		/// </summary>
		public void RenameNut(NutGroupItem it, string newName)
		{
			if (group.DuplicateNameExists(it.AxisID, newName, null))
				throw new Exception("Choose a different name. This name already exists: " + newName);
			string oldFullName = it.FullName;
			List<NutBase> referring = group.GetReferringNuts(oldFullName);
			NutBase nut = group.GetNut(it, null);
			nut.Name = newName;
			nut.Save(nut.GetPond());
			group.NotifyChangedNut(nut, it.AxisID);
			foreach (NutBase r in referring)
			{
				r.TraverseReferences(oldFullName, it.FullName, true);
				r.Save(r.GetPond());
				group.NotifyChangedNut(r, r.GetPond().AxisID);
			}
		}

		/// <summary>
		/// Deletes the nut when confirm agrees to the question, which names the nuts that refer to
		/// it; returns whether it was deleted.
		/// </summary>
		public bool DeleteNut(NutGroupItem it, Predicate<string> confirm)
		{
			List<NutBase> referring = group.GetReferringNuts(it.FullName);
			string question = "Delete " + it.FullName + "?";
			if (referring.Count > 0)
			{
				List<string> names = new List<string>();
				foreach (NutBase r in referring)
					names.Add(r.Name);
				question = it.FullName + " is used by " + string.Join(", ", names.ToArray()) + ", which will no longer work. " + question;
			}
			if (!confirm(question))
				return false;
			AxPond nutPond;
			AxCompoundType formType = pond.GetLinkedAxisType(it.AxisID, "^form", out nutPond);
			nutPond.DeleteFish(formType, it.Key);
			group.NotifyDeletedNut(it);
			return true;
		}

		private NutGroupItem selectedNut()
		{
			if (eNuts.SelectedNode == null || !(eNuts.SelectedNode.Tag is NutGroupItem))
			{
				MessageForm.ShowOK(this, "Select a block in the list first.");
				return null;
			}
			return (NutGroupItem)eNuts.SelectedNode.Tag;
		}

		private void eNuts_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			if (e.Node.Tag is NutGroupItem)
				OpenNut((NutGroupItem)e.Node.Tag, NutEditingContext.ResultsOnly);
		}

		private void nutNew_Click(object sender, EventArgs e)
		{
			NewNut((NutType)((ToolStripItem)sender).Tag);
		}

		private void nutOpen_Click(object sender, EventArgs e)
		{
			NutGroupItem it = selectedNut();
			if (it != null)
				OpenNut(it, NutEditingContext.ResultsOnly);
		}

		private void nutDesign_Click(object sender, EventArgs e)
		{
			NutGroupItem it = selectedNut();
			if (it != null)
				OpenNut(it, NutEditingContext.DesignFirst);
		}

		private void nutRename_Click(object sender, EventArgs e)
		{
			NutGroupItem it = selectedNut();
			string name = it == null ? null : it.Name;
			if (it == null || !InputBox.Execute(this, "Rename", "New name for " + it.FullName + ":", ref name, 1, 100))
				return;
			try
			{
				RenameNut(it, name);
			}
			catch (Exception ex)
			{
				MessageForm.ShowOK(this, ex.Message, null, ex);
			}
		}

		private void nutDelete_Click(object sender, EventArgs e)
		{
			NutGroupItem it = selectedNut();
			if (it == null)
				return;
			try
			{
				DeleteNut(it, delegate(string question) { return MessageForm.ShowYESNO(question) == 0; });
			}
			catch (Exception ex)
			{
				MessageForm.ShowOK(this, ex.Message, null, ex);
			}
		}

		#endregion

		#region record type commands

		/// <summary>
		/// Opens an automatic list of all records of the type (a qualified name).
		/// </summary>
		public NutFormBase BrowseType(string typeName)
		{
			NutDataSource source = new NutDataSource(NutDataSourceKind.AllOfOneType, typeName, (NutBase.UsedNut)null);
			AxDataSet ds = DataManager.CreateFromDataSource(source, null, new AxParameterShed(), null, group).GetData();
			ListNut built = new ListBuilder((AxDataTable)ds.Tables[typeName], source, true, true, NutDataSourceKind.AllOfOneType).Result;
			built.Name = typeName;
			built.Comment = "";
			// A clone is not marked as changed, so closing the window does not offer to save the
			// automatic list.
			return OpenNut(built.Clone(), null, NutEditingContext.ResultsOnly, null, null);
		}

		public AxCompoundType AddType(string name, string comment, List<AxProperty> properties)
		{
			AxProposedCompoundType proposed = new AxProposedCompoundType();
			proposed.Name = name;
			proposed.Comment = comment;
			proposed.Properties = properties;
			AxCompoundType t = pond.AddType(proposed);
			RefreshTypes();
			return t;
		}

		/// <summary>
		/// Gives the type the properties when confirm agrees to the description of what changes
		/// for the records; returns the changed type, or null when not confirmed.
		/// </summary>
		public AxCompoundType ChangeType(string name, List<AxProperty> properties, Predicate<string> confirm)
		{
			AxCompoundType old = pond.GetLocalAxisType(name);
			AxProposedCompoundType proposed = new AxProposedCompoundType(old);
			proposed.Properties = properties;
			AxTypeChangeInfo info = pond.AnalyzeChangeType(old, proposed);
			if (!info.Allowed)
				throw new Exception("This change of " + name + " is not allowed.");
			List<string> changes = new List<string>();
			foreach (AxTypeChangeInfo.TCIAffectedType affected in info.AffectedTypes)
				if (affected.AnyRecordsAffected)
					foreach (AxTypeChangeInfo.TCIField field in affected.Fields)
						if (field.ChangeMode != PropertyChangeMode.NoChange && field.BelongsToOld)
							changes.Add(affected.TypeName + "." + field.FieldName + ": " + field.Description);
			if (changes.Count > 0 && !confirm("The records change as follows:\r\n" + string.Join("\r\n", changes.ToArray()) + "\r\nChange the type?"))
				return null;
			AxCompoundType t = pond.ChangeType(old, proposed, info, null);
			RefreshTypes();
			return t;
		}

		public void RenameType(string name, string newName)
		{
			AxCompoundType t = pond.GetLocalAxisType(name);
			pond.RenameType(t, newName, t.Comment, t.GetTypeData());
			RefreshTypes();
		}

		public void DeleteType(string name)
		{
			pond.DeleteType(pond.GetLocalAxisType(name));
			RefreshTypes();
		}

		private string selectedType()
		{
			if (eTypes.SelectedItems.Count == 0)
			{
				MessageForm.ShowOK(this, "Select a record type in the list first.");
				return null;
			}
			return eTypes.SelectedItems[0].Text;
		}

		/// <summary>
		/// The unqualified name of the selected type, when it belongs to this pond (only those can
		/// be changed here).
		/// </summary>
		private string selectedLocalType()
		{
			string name = selectedType();
			if (name == null)
				return null;
			if (!name.StartsWith(pond.AxisID + "."))
			{
				MessageForm.ShowOK(this, name + " belongs to a linked database; change it there.");
				return null;
			}
			return name.Substring(pond.AxisID.Length + 1);
		}

		private void typeBrowse_Click(object sender, EventArgs e)
		{
			string name = selectedType();
			if (name == null)
				return;
			try
			{
				BrowseType(name);
			}
			catch (Exception ex)
			{
				MessageForm.ShowOK(this, ex.Message, null, ex);
			}
		}

		private void typeNew_Click(object sender, EventArgs e)
		{
			string name = "";
			if (!InputBox.Execute(this, "New Record Type", "Name of the new record type:", ref name, 1, 100))
				return;
			List<AxProperty> properties;
			using (SingletonForm f = new SingletonForm())
			{
				f.Text = "Define " + name;
				properties = f.ShowDialog(null, pond);
			}
			if (properties == null)
				return;
			try
			{
				AddType(name, "", properties);
			}
			catch (Exception ex)
			{
				MessageForm.ShowOK(this, ex.Message, null, ex);
			}
		}

		private void typeEdit_Click(object sender, EventArgs e)
		{
			string name = selectedLocalType();
			if (name == null)
				return;
			List<AxProperty> properties;
			using (SingletonForm f = new SingletonForm())
			{
				f.Text = "Define " + name;
				properties = f.ShowDialog(new AxProposedCompoundType(pond.GetLocalAxisType(name)).Properties, pond);
			}
			if (properties == null)
				return;
			try
			{
				ChangeType(name, properties, delegate(string question) { return MessageForm.ShowYESNO(question) == 0; });
			}
			catch (Exception ex)
			{
				MessageForm.ShowOK(this, ex.Message, null, ex);
			}
		}

		private void typeRename_Click(object sender, EventArgs e)
		{
			string name = selectedLocalType();
			string newName = name;
			if (name == null || !InputBox.Execute(this, "Rename Record Type", "New name for " + name + ":", ref newName, 1, 100))
				return;
			try
			{
				RenameType(name, newName);
			}
			catch (Exception ex)
			{
				MessageForm.ShowOK(this, ex.Message, null, ex);
			}
		}

		private void typeDelete_Click(object sender, EventArgs e)
		{
			string name = selectedLocalType();
			if (name == null || MessageForm.ShowYESNO("Delete the record type " + name + "?") != 0)
				return;
			try
			{
				DeleteType(name);
			}
			catch (Exception ex)
			{
				MessageForm.ShowOK(this, ex.Message, null, ex);
			}
		}

		#endregion

		#region database commands

		public void SaveCopy(string path)
		{
			((AxLocalPond)pond).SaveCopyAs(path);
		}

		/// <summary>
		/// Writes the pond's record types, display types, nuts and records into one axisbase1 XML
		/// file. The root names the pond's AxisID, so that an import elsewhere can point the nuts at
		/// their new database.
		/// </summary>
		public void ExportXml(string path)
		{
			XmlDocument doc = FormsUtils.CreateAxisbaseXml();
			XmlElement root = doc.DocumentElement;
			root.SetAttribute("AxisID", pond.AxisID);
			string[] typeNames = pond.GetLocalTypeNames(false);
			int keyCounter = 0;
			foreach (string name in typeNames)
				root.AppendChild(pond.GetLocalAxisType(name).ToXML(doc, true, ref keyCounter));
			foreach (string name in pond.DisplayTypes.GetNames())
				root.AppendChild(pond.DisplayTypes.Get(name).ToXML(doc));
			foreach (NutGroupItem it in group.GetAll())
				if (it.AxisID == pond.AxisID)
					root.AppendChild(group.GetNut(it, null).ToXML(doc));
			foreach (string name in typeNames)
			{
				StringWriter records = new StringWriter();
				XmlTextWriter w = new XmlTextWriter(records);
				pond.CatchFish(name, int.MaxValue, null).AxWriteXml(w, false);
				w.Close();
				XmlDocument part = new XmlDocument();
				part.LoadXml(records.ToString());
				foreach (XmlNode n in part.DocumentElement.ChildNodes)
					root.AppendChild(doc.ImportNode(n, true));
			}
			doc.Save(path);
		}

		/// <summary>
		/// Adds the record types, display types, nuts and records of an axisbase1 XML file to the
		/// pond; types it has already are kept. Returns the number of records imported; what could
		/// not be imported is added to errors.
		/// </summary>
		public int ImportXml(string path, List<string> errors)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			// The loader takes the root as the document's only node.
			if (doc.FirstChild is XmlDeclaration)
				doc.RemoveChild(doc.FirstChild);
			AxXmlLoader loader = new AxXmlLoader(doc);

			// A type that refers to another is added after it, so the list is gone through until
			// no more can be added.
			List<AxProposedCompoundType> types = new List<AxProposedCompoundType>();
			foreach (XmlNode n in loader.TypeNodes)
				types.Add(new AxProposedCompoundType(n));
			bool added = true;
			while (added && types.Count > 0)
			{
				added = false;
				for (int i = types.Count - 1; i >= 0; i--)
				{
					if (pond.GetLocalAxisType(types[i].Name) != null)
					{
						types.RemoveAt(i);
						continue;
					}
					try
					{
						pond.AddType(types[i]);
						types.RemoveAt(i);
						added = true;
					}
					catch
					{
					}
				}
			}
			foreach (AxProposedCompoundType t in types)
			{
				try
				{
					pond.AddType(t);
				}
				catch (Exception e)
				{
					errors.Add("Record type " + t.Name + ": " + e.Message);
				}
			}

			foreach (XmlNode n in loader.DTypeNodes)
			{
				try
				{
					pond.DisplayTypes.Save(new SysDisplayType(n));
				}
				catch (Exception e)
				{
					errors.Add("Display type " + AxUtil.GetXmlNodeText(n, "Name") + ": " + e.Message);
				}
			}

			string oldAxisID = doc.DocumentElement.GetAttribute("AxisID");
			foreach (XmlNode n in loader.NutNodes)
			{
				string name = AxUtil.GetXmlNodeText(n, "Name");
				try
				{
					if (group.DuplicateNameExists(pond.AxisID, name, null))
						throw new Exception("a block of this name exists");
					NutBase nut = (NutBase)AxUtil.BlobToObject(Convert.FromBase64String(AxUtil.GetXmlNodeText(n, "Serial")));
					nut.Name = name;
					nut.Comment = AxUtil.GetXmlNodeText(n, "Comment");
					if (oldAxisID.Length > 0 && oldAxisID != pond.AxisID)
						nut.TraverseAxisIDs(oldAxisID, pond.AxisID);
					nut.Save(pond);
					group.NotifyChangedNut(nut, pond.AxisID);
				}
				catch (Exception e)
				{
					errors.Add("Block " + name + ": " + e.Message);
				}
			}

			// Records are written as "AXISID.type"; they go to the type of that name here. Each gets
			// a new key, which the loader writes into its node; the old keys are taken out first and
			// kept, so that references can be pointed at the new keys once every record is saved.
			Dictionary<string, XmlNode> byOldKey = new Dictionary<string, XmlNode>();
			foreach (XmlNode n in loader.FishNodes)
			{
				if (n["key"] == null)
					continue;
				byOldKey[localTypeName(n.Attributes["RecordType"].Value) + "." + n["key"].InnerText] = n;
				n.RemoveChild(n["key"]);
			}
			int count = 0;
			foreach (string typeName in loader.UniqueTypeNames)
				count += loader.SaveFish(pond, typeName, pond.AxisID + "." + localTypeName(typeName), errors);
			// The type and its reference fields are looked up once a type, not once a record (each is
			// a call to the server on a served database).
			foreach (string typeName in loader.UniqueTypeNames)
			{
				AxCompoundType t = pond.GetLocalAxisType(localTypeName(typeName));
				if (t == null)
					continue;
				List<AxFieldInfo> references = pond.GetFieldInfo(t).FindAll(delegate(AxFieldInfo f) { return f.Property.IsReference; });
				if (references.Count == 0)
					continue;
				foreach (XmlNode n in loader.FishNodes)
				{
					if (n["key"] == null || n.Attributes["RecordType"].Value != typeName)
						continue;
					Hashtable fish = null;
					foreach (AxFieldInfo f in references)
					{
						XmlNode target;
						if (n[f.Name] != null && byOldKey.TryGetValue(f.Property.TypeName + "." + n[f.Name].InnerText, out target) && target["key"] != null)
						{
							if (fish == null)
								fish = pond.LoadFish(t, int.Parse(n["key"].InnerText));
							fish[f.Name] = int.Parse(target["key"].InnerText);
						}
					}
					if (fish != null)
						pond.SaveFish(t, fish);
				}
			}
			RefreshTypes();
			return count;
		}

		private static string localTypeName(string typeName)
		{
			return typeName.Substring(typeName.IndexOf('.') + 1);
		}

		private void saveCopy_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog d = FormsUtils.GetSaveAsAxisDialog())
			{
				if (d.ShowDialog(this) != DialogResult.OK)
					return;
				try
				{
					SaveCopy(d.FileName);
				}
				catch (Exception ex)
				{
					MessageForm.ShowOK(this, ex.Message, null, ex);
				}
			}
		}

		private void exportXml_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog d = FormsUtils.GetSaveAsXMLDialog())
			{
				if (d.ShowDialog(this) != DialogResult.OK)
					return;
				try
				{
					ExportXml(d.FileName);
				}
				catch (Exception ex)
				{
					MessageForm.ShowOK(this, ex.Message, null, ex);
				}
			}
		}

		private void importXml_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog d = FormsUtils.GetOpenXMLDialog("Import XML"))
			{
				if (d.ShowDialog(this) != DialogResult.OK)
					return;
				List<string> errors = new List<string>();
				try
				{
					int count = ImportXml(d.FileName, errors);
					string report = count + " records imported.";
					if (errors.Count > 0)
						report += " Not imported:\r\n" + string.Join("\r\n", errors.GetRange(0, Math.Min(errors.Count, 20)).ToArray());
					MessageForm.ShowOK(this, report);
				}
				catch (Exception ex)
				{
					MessageForm.ShowOK(this, ex.Message, null, ex);
				}
			}
		}

		#endregion
	}
}

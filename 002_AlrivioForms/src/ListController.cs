using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Web;
using System.Windows.Forms;
using Alrivio.Util;

namespace Alrivio.Forms {
  ///<summary>A list controller does the work of measuring, painting, and switching out cells for an Axis List nut.</summary>
  public class ListController {

    ///<summary>Selection margin constant.</summary>//
    public const int SELECTIONMARGIN = 0;

    //Constructor params//
    ///<summary>The ListNut being controlled</summary>//
    protected ListNut list;
    ///<summary>The NutGroup for this list</summary>//
    protected NutGroup nutGroup;
    ///<summary>The font to use (could be a zoomed font)</summary>//
    protected Font font;
    ///<summary>Is the display/physical device for printing?</summary>//
    protected bool isForPrint;
    ///<summary>Gets a scroll bar for cells and keeps it in sync.</summary>//
    protected INestedScrollBarProvider nestedScrollBarProvider;
    ///<summary>The DataManager is a connection to the parameter shed (url, user database) and the main data set, which has all the nuts in the Axis report.</summary>//
    protected DataManager dataManager;

    ///<summary>The table this list works on.</summary>//
    protected string dataTableName;
    ///<summary>The table this list works on.</summary>//
    protected AxDataTable dataTable;
    ///<summary>Is this list for the top level table of the page?</summary>//
    protected bool isTopLevel;
    ///<summary>If the list is nested, refers to the data relation (this list's table is the Child Table).</summary>//
    protected DataRelation nestRelation;

    ///<summary>Band controller: If the List nut has an instroduction, this refers to a BandController for painting and measuring it.</summary>//
    protected BandController introBC;
    ///<summary>Band controller: If the List nut has a header, this refers to a BandController for painting and measuring it.</summary>//
    protected BandController headerBC;
    ///<summary>Band controller: Refers to a BandController for painting and measuring the main List repeating band.</summary>//
    protected BandController repeaterBC;
    ///<summary>Band controller: If the List nut has an conclusion, this refers to a BandController for painting and measuring it.</summary>//
    protected BandController concBC;
    ///<summary>Band controller: The band controller for that little header string you get at the top of a page if a main header or multi-line frozen row gets split across a page boundary</summary>//
    protected BandController brokenHeaderBC;

    /// <summary>The kind of selection we have by default. It can subsequently be expanded or turned off.</summary>
    protected AxSelectMode selectMode;
    /// <summary>The group that contains the selection</summary>
    protected Group selGroup;
    /// <summary>The row where the selection started (this could be greater than selRowExt, if the selection was made from lower up to upper.</summary>
    protected int selRowOrigin;
    /// <summary>The row where the selection ends. Could be above the origin or below.</summary>
    protected int selRowExt;
    /// <summary>The cell in the row that is selected. If the selection mode is single-cell, then selRowOrigin and selRowExt should be equal.</summary>
    protected CellController selCell;

    ///<summary>A list of list groups, which is the structure that holds the measured, ready-to paint data.</summary>//
    protected List<Group> groups = new List<Group>();
    ///<summary>A dictionary of list groups, keyed by parent row, which is the structure that holds the measured, ready-to paint data.</summary>//
    protected Dictionary<DataRow,Group> groupsByRow = new Dictionary<DataRow,Group>();

    ///<summary>Temporary keys for new rows are numbered downwards from this starting point.</summary>//
    protected int nextTempKey = int.MaxValue;

    ///<summary>This rather massive constructor just sets up the cell controllers and gets them linked together.</summary>
    public ListController(ListNut list, NutGroup group, DataManager dataManager, string dataTableName, Font font, bool isForPrint, INestedScrollBarProvider nsbp) {
      if (dataTableName == null) throw new Exception("Invalid call: dataTableName must be set");

      this.list = list;
      nutGroup = group;
      this.dataManager = dataManager;
      this.dataTableName = dataTableName;
      this.font = font;
      this.isForPrint = isForPrint;
      nestedScrollBarProvider = nsbp;
      Pack();
    }

    ///<summary>Recreate the band controllers, each linked to its band, and link them to each other via the XMen property.
    ///Also measure the cells of the individual-row band.</summary>
    public void Pack() {
      introBC = new ListBandController(list.Intro, font, true, nestedScrollBarProvider, false, isForPrint, nutGroup);
      headerBC = new ListBandController(list.Header, font, true, nestedScrollBarProvider, false, isForPrint, nutGroup);
      repeaterBC = new ListBandController(list.Repeater, font, true, nestedScrollBarProvider, false, isForPrint, nutGroup);
      concBC = new ListBandController(list.Conc, font, true, nestedScrollBarProvider, false, isForPrint, nutGroup);
      brokenHeaderBC = new ListBandController(list.BrokenHeader, font, true, nestedScrollBarProvider, false, isForPrint, nutGroup);
      
      // Each main band is linked to the other two through XMen. The intro and broken header are
      // not linked.
      headerBC.XMen = new BandController[] { repeaterBC, concBC };
      concBC.XMen = new BandController[] { repeaterBC, headerBC };
      repeaterBC.XMen = new BandController[] { concBC, headerBC };

      // Only the repeater's cells are measured here.
      repeaterBC.Pack();
    }

    #region public properties

    ///<summary>The List nut whose data and bands this list controller derives from.</summary>
    public ListNut ListNut { get { return list; } }

    ///<summary>The DataTable we're using.</summary>
    public AxDataTable DataTable { get { return dataTable; } }

    ///<summary>The data manager used via ParameterShed to do exports</summary>
    public DataManager DataManager { get { return dataManager; } }

    protected ListController getNestedList(CellController cc) {
      if (cc is NestedListCellController) return ((NestedListCellController)cc).NestedList;
      return null;
    }

    ///<summary>The data table of the current selection 9whether it is from the main table or from the nested table</summary>
    public AxDataTable SelectedDataTable { get { 
      // Detail mode means the selection is inside the nested list of selCell.
      if (selectMode == AxSelectMode.Detail) return getNestedList(selCell).SelectedDataTable;
      return dataTable;
    } }

    ///<summary>The pixel height of the header</summary>//
    public int HeaderHeight { get { return headerBC.PrefHeight; } }
    #endregion

    #region public interface -- getting set up and navigating

    ///<summary>Get a cell controller with a (non-nested) cell definition for the given column.
    ///Note that nested list columns are represented by NestedListCellControllers (and columns inside their nested lists this way too, recursively).</summary>
    public CellController GetCellController(string colName) {
      foreach (CellController c in repeaterBC.Cells) {
        if (c.CellDef is CellData && ((CellData)c.CellDef).Col == colName) return c;
      }
      return null;
    }

    ///<summary>Find a nested list that derives from a particular table.
    ///Note: only one level deep.</summary>
    public ListController GetNestedList(String tableName) {
      foreach (CellController c in repeaterBC.Cells) {
        // Returns the first nested list whose table name matches.
        if (c is NestedListCellController) {
          ListController nested = ((NestedListCellController)c).NestedList;
          if (nested != null && nested.dataTableName == tableName) return nested;
        }
      }
      return null;
    }

    ///<summary>Fill in this list controller's data structures for a top-level list, by getting its data.</summary>
    //The initial data is the Data Table and the initial Selection.
    //Execute this method in response to a page Plan event.
    public bool InitTopData() {
      isTopLevel = true;
      nestRelation = null;
      groups.Clear();

      AxDataSet dataSet = dataManager.GetData();
      if (dataSet == null) return false;
      dataTable = (AxDataTable)dataSet.Tables[dataTableName];
      finishInitData(0);
      return true;
    }

    ///<summary>Set up a nested list.</summary>
    ///<remarks>This is generally called by a CellController for a nested list.
    ///The parent DataTable is obtained, and the data relation that matches the nested list's table is found.</remarks>
    public void InitNestedData(DataTable parentTable, int nestLevel) {
      isTopLevel = false;
      nestRelation = null;
      foreach (DataRelation r in parentTable.ChildRelations) {
        if (r.ChildTable.TableName.Equals(dataTableName)) nestRelation = r;
      }
      // A nested list needs a relation from the parent table to its own table. When several match,
      // the last one is used.
      if (nestRelation == null) throw new Exception("DataSet does not contain the relation needed for: " + dataTableName);
      dataTable = (AxDataTable)nestRelation.ChildTable;
      finishInitData(nestLevel);
    }

    ///<summary>This method is used by edit mode, to regenerate row heights from data when a cell value changes.
    ///It also does it for the height of the whole list.</summary>
    public void Rebuild(IProgressVisualizer progress) {
      // Only a top-level list can rebuild itself.
      if (!isTopLevel) throw new Exception("H70");
      groups.Clear();
      groupsByRow.Clear();
      finishInitData(0);
      // Page breaks are ignored when rebuilding: page height 1, and every page position 0.
      measureGroup(null, progress, 1, 0, 0, 0);
      initSelection();
    }

    ///<summary>This executes a rebuild for just selListController, the rows that are selectd.
    ///It is called when a cell value is changed during highlight mode, so "RebuildFromSelection" is a bit of a misnomer.</summary>
    ///<param name="parentRow">The row just above (i.e. the parent group of the list under question).
    ///Note that this method searches downward, so there is no need to know about other levels besides the next level down.</param>
    ///<param name="selectionDeleted">If true, the selection no longer exists, otherwise it is just size-adjusted</param>
    ///<returns>True if the data was changed.</returns>
    public bool RebuildFromSelection(DataRow parentRow, bool selectionDeleted) {
      if (selectMode == AxSelectMode.None) return false;
      // This reads the row at selRowExt before any deletion, for the Detail branch. The RowInfos
      // must not be changed before the nested rebuild uses the row.
      RowInfo lastSelRI = selGroup.RowInfos[selRowExt];
      bool dataChange = false;

      //search downward
      if (selectMode == AxSelectMode.Detail) {
        ListController selLC = getNestedList(selCell);
        dataChange = selLC.RebuildFromSelection(lastSelRI.Row, selectionDeleted);
        //update the nested list's scroll bar
        if (dataChange) {
          VScrollBar vs = nestedScrollBarProvider.GetScrollBar(selCell, lastSelRI.Row);
          // The nested scroll bar's maximum follows the nested group's new height, so the new rows
          // can be scrolled into view.
          if (vs != null) vs.Maximum = selLC.selGroup.Height;
        }
      } else if (selectionDeleted) {
        dataChange = true;
        int lo = Math.Min(selRowOrigin, selRowExt);
        int hi = Math.Max(selRowOrigin, selRowExt);
        //remove RowInfos from selGroup and adjust the selection
        for (int i = hi; i >= lo; i--) selGroup.RowInfos.RemoveAt(i);
        selectMode = AxSelectMode.OneRow;
        selRowOrigin = lo;
        // If the deleted range reached the end, the selection moves to the new last row. It
        // becomes -1 when the group is now empty.
        if (selRowOrigin >= selGroup.RowInfos.Count) selRowOrigin--;
        selRowExt = selRowOrigin;
        if (selRowOrigin >= 0) {
          lastSelRI = selGroup.RowInfos[selRowExt];
          if (selRowOrigin == 0) {
            // Only the selected row's Top is set again here. Rows after it get their Tops in the
            // loop below, which runs because selectionDeleted forces the height update.
            lastSelRI.Top = introBC.PrefHeight + headerBC.PrefHeight;
          } else {
            //first set the Tops of the rows
            RowInfo prevRI = selGroup.RowInfos[selRowExt - 1];
            lastSelRI.Top = prevRI.Top + prevRI.Height;
          }
        } else {
          selectMode = AxSelectMode.None;
          lastSelRI = null;
        }
      }

      //deal with selListController
      if (lastSelRI != null) {
        // The row is measured without page-break context (all zeros). This is the edit-mode
        // rebuild, not a print layout.
        int newHeight = repeaterBC.Measure(lastSelRI.Row, 0, 0, 0, 0, false);
        if (lastSelRI.Height != newHeight || selectionDeleted) {
          dataChange = true;
          lastSelRI.Height = newHeight;
          int y = lastSelRI.Height + lastSelRI.Top;
          int max = selGroup.RowInfos.Count;
          // Rows after the changed one move down by the height difference. The group height is
          // then the last row's bottom plus the conclusion.
          for (int i = selRowExt + 1; i < max; i++) {
            RowInfo ri = selGroup.RowInfos[i];
            ri.Top = y;
            y += ri.Height;
          }
          selGroup.Height = y + concBC.PrefHeight;
        }
      } else {
        // If no row is left, the group is just the intro, header and conclusion.
        selGroup.Height = introBC.PrefHeight + headerBC.PrefHeight + concBC.PrefHeight;
      }
      return dataChange;
    }

    ///<summary>This performs a number of related tasks needed when Control-Plus is called.
    ///It might add a row to this table or pass along the request to a nested list, then rebuild,
    ///and then might set up the new row for editing.</summary>
    public bool NewRowAtSelection(Rectangle listRect, Rectangle visibleRect, out int slidex, out int slidey, out int newHeight) {
      slidex = slidey = 0;
      
      //pass the baton down onto a nested list if there is one and it hasn't yet been done
      ListController lc = getNestedList(selCell);
      int slidey2;
      // Ctrl-Plus on a row whose selected cell is a nested list first goes into that list, so the
      // new row goes into the nested table.
      if (selectMode == AxSelectMode.OneRow && lc != null) {
        Navigate(false, false, 0, false, false, false, null, true, false, listRect, visibleRect, out slidey2);
        selectMode = AxSelectMode.Detail;
        slidey += slidey2;
      } 
      
      //if the last selection is a detail, the selection rectangle is put into the detail list,
      //so that it can crop the selection if any part of it is not visible in the current area
      if (selectMode == AxSelectMode.Detail) {
        RowInfo ri = selGroup.RowInfos[selRowExt];

        VScrollBar vs = nestedScrollBarProvider.GetScrollBar(selCell, ri.Row);
        Rectangle selRect = GetSelectedCellRect(listRect, true, false);
        int slidex2;
        bool added;
        if (vs != null) {
          //note that we crop the visibleRect to what is visible through the scroll bar rather than what's really in the list on the page print-out,
          //so that the new row is always visible, even if it is off the page.
          Rectangle scrVisRect = selRect;
          // With a nested scroll bar, the rectangle passed down is moved up by the scroll offset
          // so nested coordinates match the scrolled content. The visible area is clipped to the
          // cell.
          int cellHeaderHeight = vs.Value;
          scrVisRect.Y -= cellHeaderHeight;
          scrVisRect.Height += cellHeaderHeight;
          //the top coord of selRect is pushed up a lot by the scroll location
          added = lc.NewRowAtSelection(scrVisRect, Rectangle.Intersect(selRect, visibleRect), out slidex2, out slidey2, out newHeight);
        } else {
          //a fairly common case -- the scroll bar is not needed because the nested list fits in a cell
          added = lc.NewRowAtSelection(selRect, visibleRect, out slidex2, out slidey2, out newHeight);

          int hmeasure = selCell.Measure(ri.Row, 0, 0, 0, 0, out int wmeasure2, out var textClip);
          // After adding, the nested content may be taller than the cell. A scroll bar is then set
          // up and scrolled to the bottom, where the new row is.
          if (wmeasure2 > hmeasure) {
            nestedScrollBarProvider.GetScrollPos(selCell, ri.Row, true, selRect, visibleRect, wmeasure2);
            vs = nestedScrollBarProvider.GetScrollBar(selCell, ri.Row);
            vs.Value = vs.Maximum - vs.Height;
          }

        }
        slidex += slidex2;
        slidey += slidey2;

        //need to rebuild directly, because nulls are not stored and so might make rows shorter
        if (isTopLevel) RebuildFromSelection(null, false);

        //move the scroll bap to the bottom
        if (vs != null) {
          // The maximum is widened so the bottom row can show. slidey is then cleared because the
          // scroll is handled inside the cell, not by the page.
          vs.Maximum = Math.Max(vs.Maximum, vs.Value + vs.Height + slidey2);
          vs.Value = vs.Maximum - vs.Height;
          slidey = 0;
        }
        
        newHeight = selGroup.Height;
        return added;
      } else {
        if (!list.CanAdd) { newHeight = selGroup != null ? selGroup.Height : (groups.Count > 0 ? groups[0].Height : 0); return false; }

        //Create the new row, marked with a unique temp key value, and put in the same values for the column matches
        DataRow newRow = dataTable.NewRow();
        if (!isTopLevel) {
          // Each child key column is copied from the parent row, so the new row belongs to the
          // selected group.
          for (int i = nestRelation.ChildColumns.Length -1; i >= 0; i--) {
            newRow[nestRelation.ChildColumns[i]] = selGroup.ParentRow[nestRelation.ParentColumns[i]];
          }
          if (nestRelation.ChildColumns.Length == 1) {
            object o = newRow[nestRelation.ChildColumns[0]];
            // A zero single-int parent key is refused. The new child row would get a zero link
            // value.
            if (o is int && ((int)o) == 0) throw new Exception("Can't insert here because the parent row's key value is zero");
          }
        }

        foreach (DataColumn c in dataTable.Columns) {
          if (c.ColumnName.EndsWith(".key") && c.DataType == typeof(int)) {
            // Temporary keys count down from int.MaxValue, so they do not collide with real keys.
            // Each column tries at most 1000 values, and values the table rejects are skipped. The
            // counter is shared by all lists in this controller.
            int trials = nextTempKey - 1000; //won't ever have a problem finding one cleared out this spot
            while (true) {
              if (nextTempKey <= trials) throw new Exception("Could not find a unique temporary key for the new row");
              try {
                newRow[c] = nextTempKey--;
                break;
              } catch { } //just try again
            }
          }
        }
        // The row is added before the defaults are computed, so default expressions are evaluated
        // with the row in the table.
        dataTable.Rows.Add(newRow);

        //Dress it up with any default values defined for the repeating cells. One way or the other, put them in the table for this row.
        foreach (CellController cc in repeaterBC.Cells) {
          if (cc is DataCellController) {
            CellData cd = (CellData)((DataCellController)cc).CellDef;
            if (cd.DefaultExpr != null) {
              Expr exp = dataTable.GetReusableExpression(cd.DefaultExpr);
              // Default expressions are evaluated against the new row, so they can refer to its
              // copied key values.
              dataTable.ExprContextRow = newRow;
              try {newRow[cd.Col] = exp.Calc(); } catch { } //If there's a problem with a default value, punt and leave it blank
            } else {
              //If there's no formula, and the table column is a date, drop in today as a default
              DataColumn dc = dataTable.Columns[cd.Col];
              // A date column with no default formula gets the current local time.
              if (dc != null && dc.DataType == typeof(DateTime)) newRow[dc] = DateTime.Now;
            }
          }
        }

        //If not currently on a row, go to the first
        if (selGroup == null) selGroup = groups[0];

        //Add a RowInfo after the selection, in a row after the one with the selection in it, and move it down there
        int theHeight = repeaterBC.Measure(newRow, 0, 0, 0, 0, false);
        // The new row goes after the last row, just above the conclusion, whatever row was
        // selected. Its page Y is 0.
        selGroup.RowInfos.Add(new RowInfo(newRow, selGroup.Height - concBC.PrefHeight, theHeight, 0));
        selGroup.Height += theHeight;
        listRect.Height += theHeight;

        //put the selection rectangle in the first (and only) cell of the new row
        Navigate(false, false, 0, false, true, false, null, false, false, listRect, visibleRect, out theHeight);
        int slidex3;
        NavigateCell(false, true, listRect, visibleRect, out slidex3, out slidey2);
        slidex += slidex3;
        slidey += slidey2;
        newHeight = selGroup.Height;
        return true;
      }
    }

    ///<summary>This is the bulk of the list methid, for painting a list controlled by a particular ListController.</summary>
    public void Paint(Graphics g, Rectangle listRect, Rectangle visibleRect, DataRow parentRow, Brush backgroundBrush, bool showSelection, bool showMenuDot, int pageBreakEveryY, int listYOnPage, int nextPageWhiteY, int lastPageMaxY) {
      //On first paint, measure out groups (by their parent rows)
      ProgressForm progress;
      // A top-level list measures itself on first paint. A nested list returns without painting
      // until its group has been measured through measureGroup.
      if (groups.Count == 0) {
        if (!isTopLevel) return;
        progress = new ProgressForm();
        progress.SetupAndShow(null, "Laying out list", null, true, true);
        try {
          try {
            // A layout failure is shown to the user and not rethrown. initSelection still runs,
            // and then finds no group or no rows.
            measureGroup(null, progress, pageBreakEveryY, listYOnPage, nextPageWhiteY, lastPageMaxY); 
          } finally {
            progress.Finish();
          }
        } catch (Exception ex) {
          MessageForm.ShowOK(ex.Message);
        }
        initSelection();
      }

      // For a nested list this is null if the parent row has no measured group. Paint then fails
      // when it reads group.LastHeaderBottom.
      Group group = getGroup(parentRow);
      Rectangle r;

      //if the list doesn't cross page bounds, code will be skipped by BCs in the IRE and PR states.

      //introduction
      int unWhiteY = listYOnPage;
      r = new Rectangle(listRect.Left, listRect.Top, listRect.Width, introBC.PrefHeight);
      if (r.IntersectsWith(visibleRect)) introBC.Paint(g, r, visibleRect, null, backgroundBrush, null, false, dataManager.ParameterShed, showSelection, showMenuDot, pageBreakEveryY, unWhiteY, nextPageWhiteY, lastPageMaxY);
      advanceBandYOnPage(ref unWhiteY, r.Height, pageBreakEveryY);

      //header -- always in the list (except for some special cases)
      r = new Rectangle(listRect.Left, listRect.Top + introBC.PrefHeight, listRect.Width, headerBC.PrefHeight);
      //A trick for the HTML display: if the header would go top off the visible area because it is after the intro,
      //then we will push it down to the top of the visible area, so that it is always visible.
      //It's no problem in Windows, because the entire aList is positioned to maintain its visibility in any case,
      //but if it is too long to ever get that positioning to work properly, this trick will work in all location situations.
      if (r.Y < visibleRect.Y) r.Y = visibleRect.Y;
      int headerBottom = r.Bottom; //this is REAL bottom for the header, which might be delayed in the visible area -- only used for selection
      group.LastHeaderBottom = headerBottom;
      headerBC.Paint(g, r, visibleRect, null, backgroundBrush, null, false, dataManager.ParameterShed, showSelection, showMenuDot, pageBreakEveryY, unWhiteY, nextPageWhiteY, lastPageMaxY); 
      advanceBandYOnPage(ref unWhiteY, r.Height, pageBreakEveryY);

      //The rectangle below the painted header is what the rows may be painted in, cropped to visibleRect
      Rectangle rowsRect = new Rectangle(listRect.X, headerBottom, listRect.Width, listRect.Height - headerBC.PrefHeight);
      Rectangle useRect = Rectangle.Intersect(rowsRect, visibleRect);

      //Figure out where to start painting nuts from and work back up from there
      int rowMax2, rowMin2;
      int rowMin = 0;
      int rowMax = group.RowInfos.Count - 1;
      int rowGet = rowMax/2;
      if (group.RowInfos.Count > 0) {
        while (true) {
          var ri = (RowInfo)group.RowInfos[rowGet];
          var riTop = listRect.Top + ri.Top;
          var riBot = riTop + ri.Height;
          // Binary search for the first row whose bottom reaches visibleRect.Y, so long lists do
          // not walk through every off-screen row. The search stops once the bounds are within one
          // row of each other and backs up to rowMin - 1. That can start painting a row early, but
          // never late.
          if (riTop > visibleRect.Y) {
            rowMax = rowGet - 1;
          } else if (riBot >= visibleRect.Y) {
            break;
          } else {
            rowMin = rowGet + 1;
          }
          // The exit test allows a gap of one, so the loop always ends even when no row contains
          // visibleRect.Y.
          if (rowMax <= rowMin+1) { rowGet = rowMin - 1; break; }
          rowGet = (rowMax - rowMin)/2 + rowMin;
        }
        // If backing up gives -1, painting starts at row 0.
        if (rowGet < 0) rowGet = 0;
      }

      //Sort out which grid section needs to be indicated as selected (and how much of it)
      bool isGroupSelected = false;
      bool isRangeSelected = false;
      int row1sel = 0, row2sel = 0;
      if (showSelection) {
        if (selectMode == AxSelectMode.OneRow || selectMode == AxSelectMode.Range) {
          if (selGroup == group) {
            isGroupSelected = true;
            row1sel = Math.Min(selRowOrigin, selRowExt);
            row2sel = Math.Max(selRowOrigin, selRowExt);
            isRangeSelected = (selectMode == AxSelectMode.Range);
          }
        }
      }

      //paint rows, but stop as soon as we reach the bottom of the bottom of the scroll bar (visibleRect.Bottom)
      int bottomYLimit = visibleRect.Bottom;
      bool stoppedEarly = false;
      RowInfo ri2 = null;
      for ( ; rowGet < group.RowInfos.Count; rowGet++) {
        ri2 = (RowInfo)group.RowInfos[rowGet];
        // Painting stops at the first row that starts below the visible area. stoppedEarly then
        // skips the conclusion, which would also be off screen.
        if (ri2.Top + listRect.Y > bottomYLimit) { stoppedEarly = true; break; }
        CellController chosenCell = null;
        bool indicatingAllRows = isGroupSelected && rowGet >= row1sel && rowGet <= row2sel;
        if (indicatingAllRows) chosenCell = selCell;
        r = calcBandRect(listRect, ri2);
        Rectangle clip = Rectangle.Intersect(useRect, r);
        // When a page break falls inside the list, the repeater and conclusion get the header
        // height added to the top white space, because the header repeats there. This matches
        // measureGroup.
        if (!clip.IsEmpty) repeaterBC.Paint(g, r, clip, ri2.Row, backgroundBrush, chosenCell, isRangeSelected && indicatingAllRows, dataManager.ParameterShed, showSelection, showMenuDot, pageBreakEveryY, ri2.BandYOnPage, nextPageWhiteY + headerBC.PrefHeight, lastPageMaxY);
      }

      //paint the conclusion
      if (!stoppedEarly && ri2 != null) {
        r = new Rectangle(listRect.Left, listRect.Top + group.Height - concBC.PrefHeight, listRect.Width, concBC.PrefHeight);
        Rectangle clip = Rectangle.Intersect(useRect, r);
        int unWhiteY2 = ri2.BandYOnPage;
        // The conclusion's page Y is the last row's page Y plus that row's height, wrapped to the
        // page.
        advanceBandYOnPage(ref unWhiteY2, ri2.Height, pageBreakEveryY);
        if (!clip.IsEmpty) concBC.Paint(g, r, clip, null, backgroundBrush, null, false, dataManager.ParameterShed, showSelection, showMenuDot, pageBreakEveryY, unWhiteY2, nextPageWhiteY + headerBC.PrefHeight, lastPageMaxY);
      }
    }

    ///<summary>Convenient method for calculating the rectangle for a band after getting a listRect (head of frozen headers through bottom of list) passed in.</summary>
    protected Rectangle calcBandRect(Rectangle listRect, RowInfo ri) {
      return new Rectangle(listRect.Left, listRect.Top + ri.Top, listRect.Width, ri.Height);
    }

    ///<summary>Advance the BandYOnPage to the next band by adding the height, then mod the page height to bring it back on the page.
    ///Does nothing if the list is not subject to page breaks for forPrint.</summary>
    protected void advanceBandYOnPage(ref int bandYOnPage, int h, int pageBreakEveryY) {
      // pageBreakEveryY must be non-zero when isForPrint is set, or the modulo throws. Outside
      // print mode bandYOnPage is left unchanged.
      if (isForPrint) bandYOnPage = (bandYOnPage + h) % pageBreakEveryY;
    }

    ///<summary>This method changes the color of the rows that are selected, by painting a colored rectangle with
    ///SourceScr to the areas containing those rows (via the listSelRect).</summary>
    ///<param name="listRect">The boundary of the whole list, which might run below the visible rect, and up above the top of it.</param>
    ///<param name="listSelRect">The area that should have the selection color applied to it -- does not include nested items.</param>
    ///<param name="visibleRect">The area that we need to paint on -- the boundary of the visible area in the scroll box.</param>
    public void PaintSelection(Graphics g, Rectangle listRect, Rectangle listSelRect, Rectangle visibleRect) {
      if (selectMode == AxSelectMode.None) return;
      g.ResetClip();
      Rectangle highRect = GetSelectedRowsRect(listRect); //the list's rect on both axes of selGroup, whatever group is the group, and not including nested lists
      listSelRect.Intersect(visibleRect);//crop it
      g.FillRectangle(Brushes.Blue, listSelRect.X, highRect.Y, listSelRect.Width, highRect.Height);      
    }


    ///<summary>Tell if the list height can be read by checking the state of the complex instance variables needed to answer the question.
    ///Can only get Height if IsHeightReadable. Use this call in order to arrange a page level call to InitTopData.</summary>
    public bool IsHeightReadable {
      // The height is readable only for a top-level list after its one group has been measured.
      get { return isTopLevel && groups.Count == 1; }
    }

    ///<summary>The combined pixel height of the introduction, header, recrods listing, and conclusion, for the top level list only.
    ///Will throw an exception if you try to get this value for a nested list or before calling InitTopData.
    ///Note that this is the total height of all rows of the list, which might be larger than the visible area painted for a page (depending on the scroll bar value).</summary>
    public int Height {
      get {
        if (!IsHeightReadable) throw new Exception("Can only access Height for top level lists, after InitTopData called");
        return groups[0].Height;
      }
    }

    ///<summary>The maximum width the list really needs.</summary>
    public int Width {
      get {
        Size s = introBC.PrefSize;
        return Math.Max(
          Math.Max(s.Width, headerBC.PrefSize.Width), 
          Math.Max(repeaterBC.PrefSize.Width, concBC.PrefSize.Width)
        );
      }
    }

    ///<summary>Return true if the currently selected thing is an expandable nested list</summary>
    public bool SelectionIsNestedList {
      get {
        ListController nestedList = getNestedList(selCell);
        if (selectMode == AxSelectMode.Detail) return nestedList.SelectionIsNestedList;
        return selectMode == AxSelectMode.OneRow && selCell != null && nestedList != null;
      }
    }

    ///<summary>Find when detail mode is on</summary>
    public AxSelectMode SelectMode { get { return selectMode; } }

    ///<summary>Select the list that is currently selected (instead of its detail, which is the traditional call)</summary>
    public ListController SelectedList { get { 
      if (selectMode == AxSelectMode.Detail) return getNestedList(selCell);
      return this;
    } }

    ///<summary>Select the cell controller that might be inside a nested list</summary>
    public CellController SelectedCell { get { 
      if (selectMode == AxSelectMode.Detail) return getNestedList(selCell).SelectedCell;
      if (selectMode == AxSelectMode.OneRow) return selCell;
      return null;
    } }

    ///<summary>The row that is selected, might be in a nested list</summary>
    public DataRow SelectedRow { get { 
      if (selectMode == AxSelectMode.Detail) return getNestedList(selCell).SelectedRow;
      if (selectMode == AxSelectMode.None) return null;
      return selGroup.RowInfos[selRowExt].Row;
    } }

    ///<summary>The selected rows might be in a nested list</summary>
    public int SelectedRowCount { get { 
      if (selectMode == AxSelectMode.Detail) return getNestedList(selCell).SelectedRowCount;
      if (selectMode == AxSelectMode.None) return 0;
      return Math.Abs(selRowExt - selRowOrigin) + 1;
    } }

    ///<summary>Get a list of all rows in the current selection.</summary>//
    public List<DataRow> SelectedRows { get {
      if (selectMode == AxSelectMode.Detail) return getNestedList(selCell).SelectedRows;
      var res = new List<DataRow>();
      if (selectMode == AxSelectMode.OneRow || selectMode == AxSelectMode.Range) {
        int lo = Math.Min(selRowOrigin, selRowExt), hi = Math.Max(selRowOrigin, selRowExt);
        for (int i=lo; i <= hi; i++) res.Add(selGroup.RowInfos[i].Row);
      }
      return res;
    } }

    ///<summary>Get the rectangle that exactly fits around the active cell. Used to figure out where to put the edit box.</summary>
    public Rectangle GetSelectedCellRect(Rectangle listRect, bool includeBorders, bool allowDetail) {
      if (selectMode == AxSelectMode.None || selCell == null) return Rectangle.Empty;
      RowInfo ri = selGroup.RowInfos[selRowExt];
      // Borders are always kept for a Detail cell. The nested list adds its own insets when it
      // computes its cell inside.
      Rectangle cellRect = getCellRect(ri, selCell, listRect, includeBorders && selectMode != AxSelectMode.Detail);
      if (allowDetail && selectMode == AxSelectMode.Detail) {
        ListController nestedLC = getNestedList(selCell);
        cellRect = nestedLC.GetSelectedCellRect(cellRect, includeBorders, true);
        // Inner coordinates move up by the cell's scroll offset, so the result matches what is
        // shown on screen.
        cellRect.Y -= getCellScroll(ri,selCell);
      }
      return cellRect;
    }

    ///<summary>Gets a rectangle from a cell in a RowInfo, adjusting for the cell band's location at paint time.</summary>
    protected Rectangle getCellRect(RowInfo ri, CellController cell, Rectangle listRect, bool includeBorders) {
      Rectangle r = calcBandRect(listRect, ri);
      Rectangle r2 = repeaterBC.CalcCellRect(cell, ri.Row, r);
      if (!includeBorders) {
        // The insets come from selCell, not from the cell argument. Every caller passes selCell.
        CellBase cell2 = selCell.CellDef;
        r2.X += cell2.LeftInset;
        r2.Y += cell2.TopInset;
        r2.Width -= (cell2.LeftInset + cell2.RightInset);
        r2.Height -= (cell2.TopInset + cell2.BottomInset);
      }
      return r2;
    }

    ///<summary>Get a rectangle from a RowInfo in the selGroup for the List's selection.
    ///This might not account for a one-cell selection, if the selection type is "OneRow",
    ///but it will for two or more rows, or nested detail.</summary>
    public Rectangle GetSelectedRowsRect(Rectangle listRect) {
      if (selectMode == AxSelectMode.None) return Rectangle.Empty;
      int lo = Math.Min(selRowOrigin, selRowExt);
      int hi = Math.Max(selRowOrigin, selRowExt);
      // Returns empty if the selection points past the rows, for example after RowInfos changed.
      if (hi >= selGroup.RowInfos.Count) return Rectangle.Empty;
      RowInfo ri1 = (RowInfo)selGroup.RowInfos[lo];
      RowInfo ri2 = (RowInfo)selGroup.RowInfos[hi];
      Rectangle res = calcBandRect(listRect, ri1);
      if (hi > lo) res = Rectangle.Union(res, calcBandRect(listRect, ri2));
      if (selectMode == AxSelectMode.Detail) {
        Rectangle detail = repeaterBC.CalcCellRect(selCell, ri1.Row, res);
        Rectangle nested = getNestedList(selCell).GetSelectedRowsRect(detail);
        nested.Y -= getCellScroll(ri1, selCell);
        return nested;
      }
      return res;
    }

    ///<summary>Move selection over one position</summary>
    ///<param name="backwards">True if moving backwards</param>
    ///<param name="first">True if the first cell is desired, by starting navigation all over.</param>
    ///<param name="slidex">Returns the integer x change required to make sure the new selection cell is visible</param>
    ///<param name="slidey">Returns the integer y change required to make sure the new selection cell is visible</param>
    ///<returns>True if a selection was found</returns>
    public bool NavigateCell(bool backwards, bool first, Rectangle listRect, Rectangle visibleRect, out int slidex, out int slidey) {
      slidex = slidey = 0;
      if (selectMode != AxSelectMode.OneRow && selectMode != AxSelectMode.Detail) return false;
      RowInfo ri = selGroup.RowInfos[selRowExt];
      Rectangle bandRect = calcBandRect(listRect, ri);
      Rectangle selRect = GetSelectedCellRect(listRect, false,false);

      if (selectMode == AxSelectMode.Detail) {
        ListController nestedLC = getNestedList(selCell);
        if (selCell == null || nestedLC == null) return false;
        return nestedLC.NavigateCell(backwards, first, selRect, visibleRect, out slidex, out slidey);
      }

      // NextCell returns null at the end of the band. The selection then stays on the current cell
      // and the method returns false.
      var cc = repeaterBC.NextCell(first ? null : selCell, backwards, list.LabelsAboveDefault, false);
      if (cc != null) {
        selCell = cc;
        selRect = repeaterBC.CalcCellRect(selCell, ri.Row, bandRect);
        // The slides are checked in order, so when the cell is larger than the visible area the
        // left and top edges win.
        if (selRect.Right > visibleRect.Right) slidex = selRect.Right - visibleRect.Right;
        if (selRect.Left < visibleRect.Left) slidex = selRect.Left - visibleRect.Left;
        if (selRect.Bottom > visibleRect.Bottom) slidey = selRect.Bottom - visibleRect.Bottom;
        if (selRect.Top < visibleRect.Top) slidey = selRect.Top - visibleRect.Top;
        return true;
      } else {
        return false;
      }
    }

    ///<summary>Find the selection if it doesn't exist yet - called immediately after paint</summary>
    private void initSelection() {
      selectMode = AxSelectMode.None;
      selGroup = null; selRowOrigin = selRowExt = 0;
      if (groups.Count > 0 && groups[0].RowInfos.Count > 0) {
        selectMode = AxSelectMode.OneRow;
        selGroup = groups[0];
      }
      // A selCell is chosen even when there are no rows, so a later Navigate or new row has a cell
      // ready.
      CellController cc = repeaterBC.NextCell(null, false, list.LabelsAboveDefault, false);
      if (cc != null) selCell = cc;
    }

    ///<summary>Change the selection by one selection step -- cell if selectedMode is cell, row if OneRow or list if Range selected</summary>
    ///<param name="extend">If true, selection is to be extended, changing its RowExt value, the Range value true if it didn't match RowOrigin already</param>
    ///<param name="backwards">If true, move selection up, otherwise down</param>
    ///<param name="byPixels">If >0, move the selection to a row that is not visible, but is this many pixels away from the currently visible area (useful for page-up/page-down)</param>
    ///<param name="byRow">If true, move the selection by a row (otherwise move down by a group)</param>
    ///<param name="byList">If true, move the selection up or down by a list (overrides byRow)</param>
    ///<param name="selectAll">If set, the list's Range is set to the entire list</param>
    ///<param name="changeGroupToRow">If not null, change the group to the one whose parent row is this</param>
    ///<param name="goIn">If true, and the current selected item is a nested list, go into it</param>
    ///<param name="goOut">If true, and the current selected item is has a nested list in it that is selected, tell it to go unselected and come back out</param>
    ///<param name="listRect">The location and size of selGroup (the group containing the selection)</param>
    ///<param name="visibleRect">The rectangle of the visible portion of the list, for scrolling with selection (ignores the x axis)</param>
    ///<param name="slidey">Returns the Y location change needed to fit a new selRect, in global coords</param>
    public void Navigate(bool extend, bool backwards, int byPixels, bool byRow, bool byList, bool selectAll, DataRow changeGroupToRow, bool goIn, bool goOut, Rectangle listRect, Rectangle visibleRect, out int slidey) {
      slidey = 0;
      int unused;
      if (selGroup == null) {
        if (groups.Count == 0) { selectMode = AxSelectMode.None; return; }
        selGroup = groups[0];
        // There is no group selected yet, so navigation starts at the first group's first cell.
        NavigateCell(false, true, listRect, visibleRect, out unused, out slidey);
      }
      if (changeGroupToRow != null) {
        // An unknown parent row leaves the selection unchanged.
        if (!groupsByRow.ContainsKey(changeGroupToRow)) return;
        selGroup = groupsByRow[changeGroupToRow];
        if (selGroup.RowInfos.Count == 0) { selectMode = AxSelectMode.None; }
        else { selectMode = AxSelectMode.OneRow; selRowOrigin = selRowExt = 0; }
        NavigateCell(false, true, listRect, visibleRect, out unused, out slidey);
      }

      //Get out of here if the selGROUP is empty (should usually only be the case for a single nested list).
      if (selGroup.RowInfos.Count == 0) { selectMode = AxSelectMode.None; return; }

      ListController nestedLC = getNestedList(selCell);
      if (selectMode == AxSelectMode.Detail) {
        
        if (selCell == null || nestedLC == null) return;
        // goOut goes up one nesting level at a time. The deepest Detail level turns off its nested
        // selection and becomes OneRow again.
        if (goOut && nestedLC.selectMode != AxSelectMode.Detail) { //the selection in the nested list is detail, but sees the user wants to come back out, so do it
          nestedLC.selectMode = AxSelectMode.None; selectMode = AxSelectMode.OneRow; selRowOrigin = selRowExt; return;
        }

        RowInfo ri = selGroup.RowInfos[selRowOrigin];
        Rectangle cellRect = GetSelectedCellRect(listRect, false, false);
          
        //The nested lists's visible rect will be up above the list if there is a scroll, but the amount of scroll should remain constant while the height runs out
        VScrollBar nestedScroll = nestedScrollBarProvider.GetScrollBar(selCell, ri.Row);
        //use the big visible rect if there's no scroll
        bool hasScroll = nestedScroll != null;
        Rectangle innerVisRect = visibleRect;
        if (hasScroll) {
          innerVisRect = cellRect;
          int cellHeaderHeight  = nestedLC.HeaderHeight;
          // Inside a scrolled cell, the nested visible area starts below the nested header.
          // Coordinates move up by the scroll value.
          innerVisRect.Y += cellHeaderHeight; 
          innerVisRect.Height -= cellHeaderHeight;
          cellRect.Y -= nestedScroll.Value;
        }

        nestedLC.Navigate(extend, backwards, byPixels, byRow, byList, selectAll, null, goIn, goOut, cellRect, innerVisRect, out unused);

        if (hasScroll) {
          // The nested list's slide becomes a scroll of the nested bar, kept within
          // Minimum..Maximum. Without a scroll bar the slide goes to the caller.
          nestedScroll.Value = Math.Min(Math.Max(nestedScroll.Minimum,nestedScroll.Value + unused), nestedScroll.Maximum);
        } else {
          slidey = unused;
        }

        return;
      }

      if (selectAll) {
        selectMode = AxSelectMode.Range;
        selRowOrigin = 0;
        selRowExt = selGroup.RowInfos.Count - 1;
        return;
      }

      if (goIn) {
        RowInfo ri = (RowInfo)selGroup.RowInfos[selRowOrigin];
        if (selCell == null || nestedLC == null) return;
        Rectangle cellRect = GetSelectedCellRect(listRect, false, false);
        nestedLC.Navigate(false, true, 0, false, true, false, ri.Row, false, false, cellRect, visibleRect, out slidey);
        // Nothing is entered when the nested group is empty, so Detail mode never points at an
        // empty list.
        if (nestedLC.selGroup.RowInfos.Count == 0) return;
        selectMode = AxSelectMode.Detail;
        return;
      }

      //Paging up and down is special -- we just calculate one row after the visible area, plus visible height, then move to that (or the top if we run out of rows).
      bool pagePressed = false;
      int lastrow = selGroup.RowInfos.Count - 1;
      if (byList) {
        // byList overrides byRow, and jumps to the first or last row.
        if (backwards) selRowExt = 0; else selRowExt = lastrow;
      } else if (byPixels > 0) {
        pagePressed = true;
      } else if (byRow) {
        if (backwards) selRowExt = Math.Max(0, selRowExt - 1); else selRowExt = Math.Min(lastrow, selRowExt + 1);
      }

      //This is what we bring into view, but it might be oldRowExt -- it becomes selRowExt only if pagePressed is true.
      //selRowExt has been updated by now (thus oldRowExt) to refer to the next position to try to bring into view.
      RowInfo newRowExtRI = selGroup.RowInfos[selRowExt];
      int listTop = visibleRect.Top - listRect.Top;
      int listBottom = visibleRect.Bottom - listRect.Top;

      if (pagePressed) {
        bool scrolled = false;
        if (backwards) {
          // Page Up: the target is about one visible height above the current row, or above the
          // top of the view when the row is partly or fully hidden. The selection moves up while
          // the previous row starts at or below that limit.
          int pageLimitPixels = newRowExtRI.Top - visibleRect.Height;
          if (newRowExtRI.Top + newRowExtRI.Height < listTop) {
            pageLimitPixels = newRowExtRI.Top + newRowExtRI.Height - visibleRect.Height;
          } else if (newRowExtRI.Top < listTop) {
            pageLimitPixels = listTop - visibleRect.Height;
          }
          while (selRowExt > 0 && ((RowInfo)selGroup.RowInfos[selRowExt-1]).Top >= pageLimitPixels) { selRowExt--; scrolled = true; }
          int dummy = ((RowInfo)selGroup.RowInfos[selRowExt]).Top;
          // The page slides by a full visible height unless the selection scrolled off the top. If
          // nothing moved, it steps back one row.
          slidey = -visibleRect.Height;
          if (scrolled && dummy < listTop) slidey = dummy - visibleRect.Top + listRect.Top;
          if (!scrolled && selRowExt > 0 && dummy > listTop) selRowExt--;
        } else {
          // Page Down mirrors Page Up. It moves while the next row's bottom is still above the
          // limit, then slides the page by a visible height or by as much as needed to show the
          // row's bottom.
          int pageLimitPixels = newRowExtRI.Top + newRowExtRI.Height + visibleRect.Height;
          if (newRowExtRI.Top > listBottom) {
            pageLimitPixels = newRowExtRI.Top + visibleRect.Height;
          } else if (newRowExtRI.Top + newRowExtRI.Height > listBottom) {
            pageLimitPixels = listBottom + visibleRect.Height;
          }
          for (; selRowExt < selGroup.RowInfos.Count - 1; selRowExt++) {
            RowInfo oldRowExt = (RowInfo)selGroup.RowInfos[selRowExt+1];
            if (oldRowExt.Top + oldRowExt.Height >= pageLimitPixels) break;
            scrolled = true;
          }
          RowInfo oldRowExt2 = (RowInfo)selGroup.RowInfos[selRowExt];
          int dummy = oldRowExt2.Top + oldRowExt2.Height;
          slidey = visibleRect.Height;
          if (scrolled && dummy > listBottom) slidey = dummy - visibleRect.Bottom + listRect.Top; 
          if (!scrolled && selRowExt < selGroup.RowInfos.Count - 1 && dummy < listBottom) selRowExt++;
        }
      } else {
        //First, try to bring the selection bottom into view if moving forwards, or the top into view if moving backwards
        Rectangle cellRect = GetSelectedCellRect(listRect, true, false);
        if (!backwards && cellRect.Bottom > visibleRect.Bottom) slidey = cellRect.Bottom - visibleRect.Bottom;
        if (backwards && cellRect.Top < visibleRect.Top) slidey = cellRect.Top - visibleRect.Top;
      }

      if (!extend) {
        selRowOrigin = selRowExt;
        selectMode = AxSelectMode.OneRow;
      } else {
        // extend moves only the extent. The mode becomes Range once the extent differs from the
        // origin, so the origin keeps its anchor.
        if (selRowExt != selRowOrigin) selectMode = AxSelectMode.Range;
      }
    }

    ///<summary>Translate a point in the List into the current selection, including any nested list</summary>
    public void Navigate(Point point, Rectangle listRect, DataRow parentRow, bool extend) {
      ListController nestedLC = getNestedList(selCell);
      //Close the detail if it is present
      if (selectMode == AxSelectMode.Detail && selCell != null && nestedLC != null) nestedLC.selectMode = AxSelectMode.None;
      List<PaintedCellInfo> cellInfos = PointToCellInfo(point, listRect, parentRow);
      if (cellInfos.Count == 0) return;
      PaintedCellInfo cellInfo = cellInfos[0]; //always represents the selected cell and row
      Group group;
      if (isTopLevel) {
        group = groups[0];
      } else {
        group = groupsByRow[parentRow];
      }
      //in extend mode, we can only extend within the same group
      if (extend && selGroup != group) return;
      selGroup = group;

      selectMode = AxSelectMode.OneRow;
      selRowExt = cellInfo.RowNo;
      if (extend && selRowExt != selRowOrigin) {
        selectMode = AxSelectMode.Range;
      } else {
        selRowOrigin = selRowExt;
      }

      selCell = cellInfo.CellC;
      // A click on the intro, header or conclusion has no row, so the selection is cleared.
      if (cellInfo.Row == null) selectMode = AxSelectMode.None; //if it hits the header or concusion
      nestedLC = getNestedList(cellInfo.CellC);
      if (cellInfo.CellC != null && nestedLC != null) {
        //its the detail list, cell and row: select it!
        nestedLC.Navigate(point, cellInfo.Bounds, cellInfo.Row, extend);
        selectMode = AxSelectMode.Detail;
        //if its null, that means the cell is not painted
        if (nestedLC.SelectedRow == null) selectMode = AxSelectMode.OneRow;
      }
    }

    ///<summary>Get an array of information about cells in the list, based on a point being given.</summary>
    ///<remarks>The list has to be passed in because for convenience we don't store it from the paint call; also might cause trouble with lists of different zooms being shared.
    ///This method also is called from within itself to get info from the nested list, if the cell point is a nested list</remarks>
    public List<PaintedCellInfo> PointToCellInfo(Point point, Rectangle listRect, DataRow parentRow) {
      int y = point.Y;
      Group group = getGroup(parentRow);
      
      PaintedCellInfo pci = new PaintedCellInfo(this);
      Rectangle bandRect = new Rectangle(listRect.X, 0, listRect.Width, 0);

      int bottomOfOur = group.LastHeaderBottom;
      int topOfOur = bottomOfOur - headerBC.PrefHeight;
      // The header is tested against the stored LastHeaderBottom, because Paint may push the
      // header down. The header then wins over the rows it covers.
      if (y < bottomOfOur && y >= topOfOur) {
        pci.BandC = headerBC;
        bandRect.Y = topOfOur;
        bandRect.Height = headerBC.PrefHeight;
      } else if (y < listRect.Y + introBC.PrefHeight) {
        pci.BandC = introBC;
        bandRect.Y = listRect.Y;
        bandRect.Height = introBC.PrefHeight;
      } else if (y > listRect.Y + group.Height - concBC.PrefHeight) {
        pci.BandC = concBC;
        // This Y is relative to the group, not to listRect, unlike the intro branch.
        bandRect.Y = group.Height - concBC.PrefHeight;
        bandRect.Height = concBC.PrefHeight;
      } else {
        //Do a binary search for the row
        pci.BandC = repeaterBC;
        if (group.RowInfos.Count > 0) {
          int rowMin = 0;
          int rowMax = group.RowInfos.Count - 1;
          int rowGet = rowMax/2;
          while (true) {
            var ri = (RowInfo)group.RowInfos[rowGet];
            var riTop = listRect.Top + ri.Top;
            var riBot = riTop + ri.Height;
            if (riTop > y) {
              rowMax = rowGet - 1;
            } else if (riBot >= y) {
              break;
            } else {
              rowMin = rowGet + 1;
            }
            // A click between rows goes to rowMin. If no row was found before the exit, it falls
            // back to the nearest lower row.
            if (rowMax <= rowMin) { rowGet = rowMin; break; }
            rowGet = (rowMax - rowMin)/2 + rowMin;
          }
          if (rowGet < 0) rowGet = 0;
          RowInfo ri2 = (RowInfo)group.RowInfos[rowGet];
          pci.Row = ri2.Row;
          pci.RowNo = rowGet;
          bandRect = calcBandRect(listRect, ri2);
        }
      }

      //Now, bandRect has the Rect of the band pointed on by the point, and row contains the row (null if not in the repeating band),
      //and rowNo (accessed only if row is not null, is the No).
      //BandC refers to the band controller that is relevant, so we can ask it for a cell controller.
      int celli, cellj;
      pci.BandC.PointToCell(pci.Row, point.X - bandRect.X, point.Y - bandRect.Y, out celli, out cellj);
      pci.CellC = pci.BandC.FindCellController(celli,cellj);
      if (pci.CellC != null) {
        //If the CellController is found, then calculate its cell rect, store that in the PCI, and call this method recursively for a nested list, returning from there.
        pci.Bounds = pci.BandC.CalcCellRect(pci.CellC, pci.Row, bandRect);
      }
      ListController nestedLC = getNestedList(pci.CellC);
      if (pci.CellC != null && nestedLC != null) {
        int cellScroll = nestedScrollBarProvider.GetScrollPos(pci.CellC, pci.Row, false, Rectangle.Empty, Rectangle.Empty, 0);
        // Bounds move up by the nested cell's scroll, so the nested search works in the
        // coordinates actually painted.
        pci.Bounds.Offset(0, -cellScroll);
        List<PaintedCellInfo> innerPCIs = nestedLC.PointToCellInfo(point, pci.Bounds, pci.Row);
        // The result runs from outer to inner. Element 0 is always this list's cell, which
        // Navigate(Point...) relies on.
        innerPCIs.Insert(0, pci);
        return innerPCIs;
      }
      List<PaintedCellInfo> res = new List<PaintedCellInfo>();
      res.Add(pci);
      return res;
    }

    #endregion

    ///<summary>Convert a Hyperlink nut to a set of parameters after evaluating the expressions inside it according to the data table and a row, and adding current parameters for parts not specifed.</summary>
    public AxArgumentSet GetHyperlinkArgs(Hyperlink hy, DataRow row, AxParameterShed paramShed) {
      // Returns null, not an empty set, when the hyperlink has no arguments.
      if (hy.Args == null || hy.Args.Count == 0) return null;
      AxArgumentSet args = new AxArgumentSet();
      //copy in current settings
      foreach (string s in paramShed.GetNames()) {
        try {
          // Parameters that fail to read are skipped.
          args[s] = paramShed.Get(s, true).SingleValue;
        } catch {}
      }
      dataTable.ExprContextRow = row;
      foreach (string s in hy.Args.AllKeys) {
        string newVal = hy.Args[s];
        Expr exp = dataTable.GetReusableExpression(newVal);
        object res = exp.Calc();
        // Arguments that evaluate to an Exception are left out, so the current parameter value is
        // kept instead.
        if (!(res is Exception)) args[s] = res; //This omits missing values, because they don't have any kind of printable value that could be copied back into the parameter shed.
      }
      return args;
    }

    //Tell the cell (non-band) controllers about the data
    protected void finishInitData(int nestLevel) {
      introBC.InitData(dataManager, list, dataTable, nestLevel);
      headerBC.InitData(dataManager, list, dataTable, nestLevel);
      repeaterBC.InitData(dataManager, list, dataTable, nestLevel);
      concBC.InitData(dataManager, list, dataTable, nestLevel);
      brokenHeaderBC.InitData(dataManager, list, dataTable, nestLevel);
      // The sticky margin is set after InitData.
      repeaterBC.StickyMargin = list.RepeaterStickyMargin;
    }

    ///<summary>Subclass to hold info about a band in a list.</summary>
    protected class RowInfo {
      public DataRow Row;
      public int Top;
      public int Height;
      public int BandYOnPage;
      public RowInfo(DataRow row, int top, int height, int yonpage) {
        Row = row;
        Top = top;
        Height = height;
        BandYOnPage = yonpage;
      }
    }

    ///<summary>Groups have rows, which correspond to the surrounding lines in the band controllers vs. the conclusion</summary>    
    protected class Group {
      public DataRow ParentRow;
      public int Height;
      public int LastHeaderBottom;
      public int GroupPageY;
      ///<summary>Contains RowInfos, which contain row and measures for detail rows (lines), and Top/Bottom information appropriate for paint code.</summary>
      public List<RowInfo> RowInfos = new List<RowInfo>();
    }

    //Measure a group of rows in the list's table, as defined by a particular parent row, which is set to null for top level lists.
    //The measurements are stored in a new Group.
    //This method gets the sorted, filtered rows of the table and measures them, justifying them around page breaks if forPrint is set.
    //It returns the group height; a cached group measured at the same page position is reused.
    internal int measureGroup(DataRow parentRow, IProgressVisualizer progress, int pageBreakEveryY, int listYOnPage, int nextPageWhiteY, int lastPageMaxY) {
      Group theGroup;
      if (parentRow != null && groupsByRow.ContainsKey(parentRow)) {

        theGroup = groupsByRow[parentRow];
        // A cached group is reused only when it was measured at the same Y on the page. In print
        // mode the page justification depends on that start Y, so a list that moves must be
        // measured again.
        if (theGroup.GroupPageY == listYOnPage) return theGroup.Height;
        // The stale group is removed from both collections before a new one is built. Otherwise
        // the list and the dictionary would hold different Group objects for the same parent row.
        groups.Remove(theGroup); groupsByRow.Remove(parentRow);

      } else if (parentRow == null && groups.Count == 1) {

        // A top-level list keeps exactly one group. It is dropped here when its page position
        // changed, so groups[0] always refers to the current measurement.
        if (groups[0].GroupPageY == listYOnPage) return groups[0].Height;
        groups.Clear(); groupsByRow.Clear();

      }

      //Heavyweight call that produces a sorted, filtered table here 
      int nrows;
      // rows may be longer than nrows, so the loop below is bounded by nrows, not by rows.Length.
      DataRow[] rows = dataTable.SelectUsingValueFilters(parentRow, nestRelation, out nrows);

      theGroup = new Group();
      groups.Add(theGroup);
      theGroup.ParentRow = parentRow; 
      theGroup.GroupPageY = listYOnPage;
      if (parentRow != null) groupsByRow[parentRow] = theGroup;

      //Page Justification - The starting position of the list is relevant to the position of bands that don't get cut.
      int hght = introBC.PrefHeight + headerBC.PrefHeight;
      int pageBottom = listYOnPage + hght; 
      // The header is repainted after each page break, so the white space kept at the top of a new
      // page includes the header height. Paint passes the same sum (nextPageWhiteY +
      // headerBC.PrefHeight) to the repeater and conclusion, and the two must match.
      nextPageWhiteY += headerBC.PrefHeight; //The app logic calls for the header to be with any whitespace
      int headerHeightOnPage = isForPrint ? brokenHeaderBC.PrefHeight : 0;
      for (int i = 0; i < nrows; i++) {
        // Progress is reported only every 100 rows to keep the layout fast. For i = 0 it reports 0
        // before anything has been divided, so nrows = 0 never reaches the division.
        if (progress != null && (i % 100) == 0) progress.ShowProgress((double)i/nrows, "Laying out", null);       //Update progress box - only do it every 100 rows to speed up the load

        //Justify the page if allowed -- these are weird ways to calculate the justification, but basically, 1. always mod to bring you back to the place on the page to right before the page break; 2. push down nextPageWhiteY by the number of pixels that are going to be added to the height of the group, but don't push it down off the bottom again.
        if (isForPrint) {
          // In print mode pageBottom is reduced modulo the page height, so it is the Y within the
          // current page. If it falls above nextPageWhiteY (the first usable Y after a break,
          // pushed down by the header height), the gap up to that Y is added to the group height.
          // That moves the row below the repeated header. Example: page height 1000, pageBottom
          // 1030 gives 30; with nextPageWhiteY 80, hght grows by 50 and the row starts at 80.
          pageBottom = pageBottom % pageBreakEveryY;
          if (pageBottom < nextPageWhiteY) {
            hght += (nextPageWhiteY - pageBottom);
            pageBottom = nextPageWhiteY;
          }
        }

        //Measure the row -- things might get out of alignment if a cell has un-measureable cell style -- in Text style they are not really counted
        DataRow row = rows[i];
        // The row is measured at its position on the page, so a band that crosses a page break can
        // come back taller than its unbroken height.
        int theHeight = repeaterBC.Measure(row, pageBreakEveryY, pageBottom, nextPageWhiteY, lastPageMaxY, true);

        //Save the row height plus band location
        theGroup.RowInfos.Add(new RowInfo(row, hght, theHeight, pageBottom));
        hght += theHeight;            //Increment total height
        pageBottom = pageBottom + theHeight; //Increment page bottom
      }
      //Same justification as footer
      if (isForPrint) pageBottom = pageBottom % pageBreakEveryY;

      //Conclusion
      int conclusionHeight = concBC.Measure(null, pageBreakEveryY, pageBottom, nextPageWhiteY, lastPageMaxY, true);
      hght += conclusionHeight;

      //All done -- don't forget to check the resulting height in HTML -- it must be exactly how it is calculated here, or else strange behavior.
      theGroup.Height = hght;
      return theGroup.Height;
    }

    ///<summary>Get the scroll pixel count for a particular nested cell in a particular row.</summary>//
    private int getCellScroll(RowInfo ri, CellController cc) {
      // Printing and cells without a MaxLines limit never scroll.
      if (cc.CellDef.MaxLines == 0 || isForPrint) return 0;

      //If the inline header is not tall enough to warrant a scroll, return zero
      int hmeasure, wmeasure;
      int wneeded = cc.Measure(ri.Row, 0, 0, 0, 0, out hmeasure, out var textClip);
      // Returns zero when the two measured values match, meaning the content fits.
      if (wneeded == hmeasure) return 0;

      return nestedScrollBarProvider.GetScrollPos(cc, ri.Row, false, Rectangle.Empty, Rectangle.Empty, 0);
    }
    //Retrieve the cached group data for this row
    private Group getGroup(DataRow row) {
      // A top-level list always uses groups[0], whatever the row. A nested list returns null for a
      // parent row it has not measured.
      if (isTopLevel) return groups[0];
      if (groupsByRow.ContainsKey(row)) return groupsByRow[row];
      return null;
    }

  }
}

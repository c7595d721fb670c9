/*
 * Caches key-to-display-text references for one compound type of a pond. The constructor picks a
 * search field and runs the display expression once in a trial mode that only records the '#'
 * fields it reads, so load narrows every query to the key plus those fields. RefreshAll and
 * PreFetch fill the shared refs list and refsByKey map through load and buildListFromDataTable;
 * Search returns a separate list. GetAll re-sorts by display text only after outOfOrderFlag was
 * set.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Text.RegularExpressions;
using Alrivio.Util;

namespace Alrivio.Data
{
    public class AxTypeRef
    {
        public  const int         MAXVISIBLE=500;
        private AxCompoundType    ctype;
        private Expr              expr;
        private AxFieldInfo       searchFieldInfo;
        private List<string>      loadFieldNames = new List<string>();
        /// <summary>
        /// refs keeps display order for GetAll and refsByKey gives lookup by key; each method that
        /// changes one changes the other, and both hold the same AxFishRef objects.
        /// </summary>
        private List<AxFishRef>   refs = new List<AxFishRef>();
        private Dictionary<int,AxFishRef> refsByKey = new Dictionary<int,AxFishRef>();
        private string            pondTypePrefix;
        private int               pondTypePrefixLength;
        private bool              outOfOrderFlag;
        private AxPond            pond;
        /// <summary>
        /// The row or field hashtable that evalVariable reads while expr is calculated;
        /// buildListFromDataTable sets contextRow and clears contextFish, and AddOrUpdate does the
        /// reverse.
        /// </summary>
        private DataRow           contextRow;
        private Hashtable         contextFish;

        public AxTypeRef(AxPond pond, AxCompoundType ctype, string searchField, string expression)
        {
            this.pond = pond;
            this.ctype = ctype;

            List<AxFieldInfo> lfi = pond.GetFieldInfo(ctype);
            // A search field matched by name wins; otherwise the third field is used when there
            // are more than two, else the first.
            if (searchField!=null)
                foreach (AxFieldInfo fi in lfi)
                    if (fi.Name==searchField) { searchFieldInfo = fi; break; }
            if (searchFieldInfo==null)
                searchFieldInfo = lfi.Count>2 ? lfi[2] : lfi[0];
            pondTypePrefix = pond.AxisID + "." + ctype.Name + ".";
            pondTypePrefixLength = pondTypePrefix.Length;
            loadFieldNames.Add(pondTypePrefix+"key");

            // Without an expression the display is the search field itself, e.g. AxisID A, type T
            // and field Name give "#A.T.Name".
            if (expression==null || expression.Length==0) expression = "#"+pondTypePrefix+SearchFieldInfo.Name;
            try
            {
                expr = new Expr(expression);
                // The trial handler records the '#' identifiers the expression reads into
                // loadFieldNames; only afterwards is the real handler attached for later Calc
                // calls.
                Expr_EvalIdentifierHandler handler = new Expr_EvalIdentifierHandler(evalVariableTrial);
                expr.EvalVariable += handler;
                expr.Calc();
                expr.EvalVariable -= handler;
                expr.EvalVariable += new Expr_EvalIdentifierHandler(evalVariable);
            }
            catch
            {
                // An expression that fails to parse or calculate is dropped, and the search field
                // column is loaded so its raw value can serve as display text.
                expr=null;
                if (searchFieldInfo!=null && !loadFieldNames.Contains(pondTypePrefix+searchFieldInfo.Name))
                    loadFieldNames.Add(pondTypePrefix+searchFieldInfo.Name);
            }

            RefreshAll();
        } // ctor

        public AxCompoundType CompoundType { get { return ctype; } }
        public AxFieldInfo    SearchFieldInfo { get { return searchFieldInfo; } }

        public void RefreshAll()
        {
            refs.Clear();
            refsByKey.Clear();
            // No search term and no keys, so up to MAXVISIBLE rows are loaded; the refs are
            // visible only if fewer came back, e.g. 120 rows give visible refs and 500 give hidden
            // ones.
            AxDataTable tab = load(null, AxRefSearchMode.Equals, null, MAXVISIBLE);
            if (tab==null) return;
            
            buildListFromDataTable(tab, false, tab.RowsLoaded<MAXVISIBLE);
            outOfOrderFlag=true;
        }

        public void PreFetch(object[] keys)
        {
            AxDataTable tab = load(null, AxRefSearchMode.Equals, keys, int.MaxValue);
            if (tab==null) return;

            buildListFromDataTable(tab, false, false);
            outOfOrderFlag=true;
        }

        public List<AxFishRef> Search(string searchTerm, AxRefSearchMode searchMode)
        {
            AxDataTable tab = load(searchTerm, searchMode, null, MAXVISIBLE);
            return buildListFromDataTable(tab, true, true);
        }

        private AxDataTable load(string searchTerm, AxRefSearchMode searchMode, object[] keys, int maxRows)
        {
            FishnetBuilder b = new FishnetBuilder(pond.AxisID+"."+ctype.Name, maxRows, null);

            // Keys already in refsByKey are dropped, e.g. keys 9, 3, 7 with 7 cached leave a
            // sorted filter of 3 and 9; this keeps refsByKey.Add in buildListFromDataTable from
            // meeting a duplicate.
            if (keys!=null)
            {
                List<object> filterValues = new List<object>(keys.Length);
                int f;
                for (f=0; f<keys.Length; f++) filterValues.Add(keys[f]);
                for (f=filterValues.Count-1; f>=0; f--)
                    if (refsByKey.ContainsKey((int)filterValues[f])) filterValues.RemoveAt(f);
                if (filterValues.Count==0) return null;
                filterValues.Sort();
                AxInFilterTableStep keysFilter = new AxInFilterTableStep(null);
                keysFilter.FilterColumn = pondTypePrefix+"key";
                keysFilter.Values = filterValues.ToArray();
                b.AddStep(0, keysFilter);
            }

            if (searchTerm!=null)
            {
                if (searchFieldInfo==null) throw new Exception("No search field defined for "+pondTypePrefix);

                // Contains becomes a case-insensitive regex match; Regex.Escape makes the term
                // literal and doubled quotes keep it inside the quoted string of the filter
                // expression.
                if (searchMode==AxRefSearchMode.Contains)
                    b.FilterComplex(0, "match(#"+pondTypePrefix+searchFieldInfo.Name+",\"(?i:"+Regex.Escape(searchTerm).Replace("\"","\"\"")+")\")"); 
                else
                {
                    AxFastFilterTableStep searchFilter = new AxFastFilterTableStep(null);
                    searchFilter.FilterColumn = pondTypePrefix+searchFieldInfo.Name;
                    // Equals sets both bounds of the filter to the term; the remaining mode,
                    // StartsWith, uses the single '$' operator.
                    if (searchMode==AxRefSearchMode.Equals)
                    {
                        searchFilter.Operator  = '[';
                        searchFilter.Operator2 = ']';
                    }
                    else searchFilter.Operator = '$';
                    searchFilter.Value = searchFilter.Value2 = searchTerm;
                    b.AddStep(0, searchFilter);
                }
            }

            // Every query is narrowed to loadFieldNames, whose first entry is the key column read
            // back through loadFieldNames[0].
            AxNarrowTableStep narrower = new AxNarrowTableStep(null);
            narrower.Columns.AddRange(loadFieldNames);
            b.AddStep(0, narrower);
            
            AxDataSet ds = pond.CatchFish(b.Fishnet);
            AxDataTable tab = (AxDataTable) ds.Tables[0];
            return tab;
        }

        private List<AxFishRef> buildListFromDataTable(AxDataTable tab, bool temporary, bool visi)
        {
            List<AxFishRef> list = temporary ? new List<AxFishRef>() : refs;
            if (tab==null) return list;

            contextFish=null;
            string fn = searchFieldInfo==null ? null : pondTypePrefix+searchFieldInfo.Name;
            int displayColumnIndex = tab.Columns.IndexOf(fn);
            foreach (DataRow r in tab.Rows)
            {
                contextRow = r;
                AxFishRef fr = new AxFishRef();
                fr.Key = (int)r[loadFieldNames[0]];
                object o = null;
                // expr reads its '#' fields from contextRow through evalVariable; without expr the
                // search field column is used, and a missing column or null value gives empty
                // text.
                if (expr!=null) o = expr.Calc();
                else if (displayColumnIndex>=0) o = r[displayColumnIndex];
                fr.Display = o==null ? "" : o.ToString();
                fr.Visible = visi;
                list.Add(fr);
                if (!temporary) refsByKey.Add(fr.Key, fr);
            }
            return list;
        }

        public void Remove(int key)
        {
            if (!refsByKey.ContainsKey(key)) return;
            AxFishRef fr = refsByKey[key];
            refs.Remove(fr);
            refsByKey.Remove(key);
        }

        public void AddFromSearch(AxFishRef fr)
        {
            // Key 0 stands for the shared NullRef and is never stored; an existing entry with the
            // same key is replaced by this object.
            if (fr.Key==0) return;
            Remove(fr.Key);
            refsByKey[fr.Key] = fr;
            refs.Add(fr);
            outOfOrderFlag = true;
        }

        public void AddOrUpdate(Hashtable fish)
        {
            if (!fish.ContainsKey("key")) return;
            int key = (int) fish["key"];
            AxFishRef fref = null;
            foreach (AxFishRef r in refs) if (r.Key==key) { fref=r; break; }
            if (fref==null)
            {
                fref = new AxFishRef();
                fref.Key = key;
                outOfOrderFlag=true;
                refs.Add(fref);
                refsByKey.Add(key, fref);
            }
            fref.Visible=true;
            bool fixup=false;
            // If any loaded field is missing from fish, the whole fish is read from the pond; e.g.
            // Get passes only the key, which triggers this load whenever loadFieldNames holds more
            // than the key column.
            foreach (string n in loadFieldNames)
            {
                if (n.Length>pondTypePrefixLength &&
                    !fish.ContainsKey(n.Substring(pondTypePrefixLength)))
                    { fixup=true; break; }
            }
            if (fixup) fish = pond.LoadFish(ctype, key);
            contextFish=fish;
            contextRow=null;
            // Without a usable expr the search field value is shown instead.
            object dispObj = expr!=null ? expr.Calc()
                : (searchFieldInfo==null || fish==null ? null : fish[searchFieldInfo.Name]);
            string newDisp = dispObj==null ? "" : dispObj.ToString();
            if (newDisp!=fref.Display) outOfOrderFlag = true;  // =>  re-sort at next GetAll()
            fref.Display=newDisp;
        }

        public AxFishRef Get(int key)
        {
            // Key 0 returns the shared NullRef, whose display is a single space; an uncached key
            // is loaded and added, visible, through AddOrUpdate.
            if (key==0) return AxFishRef.NullRef;
            if (refsByKey.ContainsKey(key)) return refsByKey[key];
            
            Hashtable h = new Hashtable();
            h["key"] = key;
            AddOrUpdate(h);

            if (refsByKey.ContainsKey(key)) return refsByKey[key];
            return null;
        }

        public AxFishRef[] GetAll()
        {
            // Sorting is deferred to here, and the returned array holds only visible refs.
            if (outOfOrderFlag) { refs.Sort(compareRefsByDisplay); outOfOrderFlag=false; }
            List<AxFishRef> l = new List<AxFishRef>();
            foreach (AxFishRef r in refs) if (r.Visible) l.Add(r);
            return l.ToArray();
        }

        private static int compareRefsByDisplay(AxFishRef a, AxFishRef b)
        {
            return a.Display.CompareTo(b.Display);
        }

        private object evalVariableTrial(Object sender, char prefix, string ident, Object tag)
        {
            if (prefix=='#' && !loadFieldNames.Contains(ident)) loadFieldNames.Add(ident);
            return new Exception(); // => "don't calculate now"
        }

        private object evalVariable(Object sender, char prefix, string ident, Object tag)
        {
            object o=null;
            if (prefix=='#')
            {
                // A row is used during list building; otherwise the prefixed identifier is cut to
                // the plain field name the fish hashtable uses, e.g. "A.T.Name" becomes "Name".
                if (contextRow!=null)
                    o = contextRow[ident];
                else if (contextFish!=null && ident.StartsWith(pondTypePrefix))
                    o = contextFish[ident.Substring(pondTypePrefixLength)];
            }
            // A missing value returns an Exception object, the same marker the trial handler
            // returns.
            if (o==null) return new Exception();
            return o;
        }

        public bool IsCached(int k) { return refsByKey.ContainsKey(k); }

    } // AxTypeRef
}

using System;
using System.Collections.Generic;
using System.Linq;
using Alrivio.Util;
using Alrivio.Local3;
using System.Runtime.Serialization;

namespace Alrivio.Data
{
   /// <summary>Defines the relationship among different AxTableDef definitions.
   /// When inputting or outputting data, AxFishnet is used to direct and run
   /// the queries required to get or save the data.
   /// 
   /// The single instance of this class can thread through multiple AxTableDefs,
   /// which is a collection of table definitions that has its own unique structure
   /// as specified by its AxTableStep members.
   /// </summary>
    [Serializable()]
    public class AxFishnet
    {
       /// <summary>List of all tables that this AxFishnet uses.</summary>
        public List<AxTableDef> AllTables = new List<AxTableDef>();

       /// <summary>Parameters that may be passed back and forth between methods</summary>
        public AxParameterShed Params = new AxParameterShed();

        // OnDeserialized: so I can insert the fishnet's pointer up to the table and the step's pointer
        // up to the table
        [OnDeserialized]
        private void postConstructor(StreamingContext context)
        {
            // A serialized fishnet may carry null lists; restoring empty ones lets later loops run
            // without null checks.
            if (AllTables == null)
            {
                AllTables = new List<AxTableDef>();
            }
            foreach (AxTableDef table in AllTables)
            {
                // Owner links are not restored by deserialization here, so each table and step is
                // pointed back at its container after loading.
                table.owner = this;
                if (table.Steps == null)
                {
                    table.Steps = new List<AxTableStep>();
                }
                foreach (AxTableStep step in table.Steps)
                {
                    step.owner = table;
                }
            }
        }

       /// <summary>Verify the rules of an AxFishnet</summary>
        public void Verify(AxPond pond, IFishnetLocator locator, IPreloadedDataLocator preloader, AxParameterShed paramShed, int recursionCount)
        {
            // Verify can be re-entered through table sweeps with a rising count; past 20 levels
            // the nesting is treated as a table based on itself.
            if (recursionCount > 20)
                throw new Exception("Logical loop found: a table is based on itself, perhaps indirectly.");
            

            // before we verify, remove all non-persistent tables
            for (int ti = AllTables.Count-1; ti>=0; ti--)
            {
                // Walking backwards keeps the remaining indices valid while RemoveAt shrinks the
                // list.
                AxTableDef table = AllTables[ti];
                if (!table.Persistent)
                {
                    AllTables.RemoveAt(ti);
                }
                else
                {
                    // Sweep results from any earlier Verify are cleared so the sweep below
                    // rebuilds them from scratch.
                    table.dependentTables = null;
                    table.consumedByTable = null;
                    table.swept = false;
                    if (table.Name == null || table.Name.Trim().Length==0)
                    {
                        throw new Exception("Table name is blank");
                    }
                    // Names are stored trimmed, so a later TableByName lookup must pass the
                    // trimmed name to match.
                    table.Name = table.Name.Trim();
                }
            }

            // if no tables left in the fishnet, nothing more to do
            if (AllTables.Count == 0)
                return;


            // sweep to build what's dependent on what
            bool topDown = false;
            // The sweeps iterate over a copy, so they are unaffected if AllTables changes during
            // them.
            List<AxTableDef> tableListOrig = new List<AxTableDef>(this.AllTables);

            foreach (AxTableDef table in tableListOrig)
            {
                // Every table must start its sweep before any table finishes, because finishing
                // relies on links set while starting.
                table.StartSweep(pond, locator, preloader, paramShed, recursionCount);
            }

            foreach (AxTableDef table in tableListOrig)
            {
                table.FinishSweep(ref topDown, paramShed);
            }
            int maxTables = AllTables.Count;

            // follow each table's consumer chain; a chain longer than the table count means a loop
            foreach (AxTableDef tableDf in AllTables)
            {
                int levelCount = 0;
                AxTableDef tableDfX = tableDf;
                while (tableDfX.consumedByTable != null)
                {
                    // With N tables a consumer chain without repeats has at most N links; one more
                    // link means the chain revisits a table.
                    if (++levelCount > maxTables)
                        throw new Exception("Reference loops exist; tables cannot refer to each other");
                    tableDfX = tableDfX.consumedByTable;
                }
            }
        }

        /// <summary>Make a deep copy clone of the AxFishnet</summary>
        public AxFishnet Clone()
        {
            // The shallow copy covers plain fields; the table list and parameters are rebuilt
            // below so the clone shares neither with the original.
            AxFishnet clone = (AxFishnet)this.MemberwiseClone();
            clone.AllTables = new List<AxTableDef>();
            foreach (AxTableDef tableDef in this.AllTables)
            {
                // Each table is cloned with the new fishnet as its owner.
                clone.AllTables.Add(tableDef.Clone(clone, true));
            }
            clone.Params = new AxParameterShed();
            clone.Params.Add(this.Params, false, true);
            return clone;
        }


       //=======================================================================
       /// <summary>List of AxTableDefs whose consumedByTable is this table</summary>
        public System.Collections.Generic.List<AxTableDef> DependentTables(AxTableDef parent)
        {
            return DependentTables(parent, 0);
        }

        private List<AxTableDef> DependentTables(AxTableDef parent, int depth)
        {
            // A chain of dependents deeper than the table count must revisit a table.
            if (depth > this.AllTables.Count)
                throw new Exception("Table dependency loop found");
            List<AxTableDef> list = new List<AxTableDef>();
            if (parent.dependentTables != null)
            {
                list.AddRange(parent.dependentTables);
                foreach (AxTableDef tableDef in parent.dependentTables)
                {
                    // Once the gathered list exceeds the table count, some table must have been
                    // reached twice, which means a loop.
                    if (list.Count > this.AllTables.Count)
                        throw new Exception("Table dependency loop found");
                    List<AxTableDef> moreTables = DependentTables(tableDef, depth + 1);
                    if (moreTables != null)
                    {
                        list.AddRange(moreTables);
                    }
                }
            }
            // Callers get null rather than an empty list when the table has no dependents.
            if (list.Count == 0)
                return null;
            return list;
        }



       //=======================================================================
       /// <summary>Return AxTableDefs by matching the name of the table.</summary>
        public AxTableDef TableByName(string n)
        {
            foreach (AxTableDef tbl in this.AllTables)
            {
                // The comparison is exact and case-sensitive; a null n throws.
                if (n.Equals(tbl.Name))
                    return tbl;
            }
                return null;
        }

        //=======================================================================
        /// <summary>Return list of tables that get their data directly from the database (not recycled from another table)</summary>
        public List<AxTableDef> GetTerminalTables()
        {
            List<AxTableDef> list = new List<AxTableDef>();
            foreach (AxTableDef tbl in this.AllTables)
            {
                // A table that no other table consumes is top-level; before the first Verify,
                // consumedByTable has not been set by this class.
                if (tbl.consumedByTable == null)
                    list.Add(tbl);
            }
            return list;

        }

        //=======================================================================
        public string[] TerminalTableNames()
        {
            List<AxTableDef> tables = GetTerminalTables();
            string[] names = new string[tables.Count];
            int i = 0;
            foreach (AxTableDef tbl in tables)
            {
                names[i++] = tbl.Name;
            }
            return names;
        }
        //=======================================================================
        /// <summary>Get all steps in all tables that reference the specified parameter name</summary>
        public void GetReferencesToParam(string name, IFishnetLocator locator, out List<AxTableDef> referencingTables, out List<AxTableStep> referencingSteps)
        {
            referencingTables = new List<AxTableDef>();
            referencingSteps = new List<AxTableStep>();
            // A null name yields two empty lists rather than an error.
            if (name == null)
                return;
            foreach (AxTableDef table in this.AllTables)
            {
                table.getReferencesToParam(name, locator, ref referencingTables, ref referencingSteps);
            }
        }
    }
}

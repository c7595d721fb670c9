using System;
using System.IO;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Forms
{
    #region OutsourceFile

    [Serializable]
    public class OutsourceNut : NutBase
    {
        public OutsourceKind Kind;
        public char Delimiter = ',';
        public char Qualifier = '"';
        public char DecimalPoint = '.';
        public string DateTimePattern = "M/d/yyyy";
        public OutsourceFileFormat FileFormat;
        public NutBase.UsedNut CodeNut;
        public string CodeMethod;
        public OutsourceTable TopTable = new OutsourceTable();
        public string FileName;
        public bool Lenient;
        public bool FirstLineContainsFieldNames;

        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            return false; // no axis ids here
        }

        public override bool TraverseReferences(string targetName, string newName, bool doUpdate)
        {
            return false; // no other references here
        }

        /// <summary>
        /// Tables are listed depth first, each parent before its children; an empty list is
        /// returned when TopTable is null.
        /// </summary>
        public List<OutsourceTable> GetAllTables()
        {
            List<OutsourceTable> list = new List<OutsourceTable>();
            if (this.TopTable != null)
                addOutsourceTable_Recur(list, this.TopTable, 0);
            return list;
        }

        private void addOutsourceTable_Recur(List<OutsourceTable> list, OutsourceTable ot, int recurseDepth)
        {
            list.Add(ot);
            if (ot.ChildTables != null)
                foreach (OutsourceTable ot2 in ot.ChildTables)
                    addOutsourceTable_Recur(list, ot2, recurseDepth + 1);
        }
    }

    [Serializable]
    public class OutsourceTable
    {
        public string TableName;
        public OutsourceColumnMapping[] Columns;
        public List<OutsourceTable> ChildTables;
        public string ChildRelationColumnName;
    }

    [Serializable]
    public class OutsourceColumnMapping
    {
        public string OutputName;
        public Type DataType;
    }

    // This class handles updating code nuts, and compiling and running code.
    public class CodeController
    {
        #region Caching

        // Cached compiled code that is shared amongst all
        // instances of CodeController. The key is a CodeNut.
        static Dictionary<CodeNut, CacheEntry> cache = new Dictionary<CodeNut, CacheEntry>();

        class CacheEntry
        {
            public Assembly Assy;
            public short DirtyCount;
            public bool UserApproved;
        }

        #endregion

        #region Assembly resolver

        private static AxAssemblyResolver assemblyResolver = null;

        class AxAssemblyResolver
        {
            public List<string> SearchPaths = new List<string>();

            public AxAssemblyResolver()
            {
                // The handler is attached to the current AppDomain once per resolver and never
                // detached, so only one resolver is created and shared through the static field.
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(resolve);
            }

            public void AddPath(string s)
            {
                // A path already present is moved to the front rather than duplicated, so repeated
                // loads keep the list free of duplicates.
                int index = this.SearchPaths.IndexOf(s);
                if (index == 0)
                    return; // already at top of list
                if (index > 0)
                    this.SearchPaths.RemoveAt(index);
                this.SearchPaths.Insert(0, s);
            }

            private Assembly resolve(object sender, ResolveEventArgs args)
            {
                string assyName = args.Name.Split(new char[]{','})[0] + ".dll";
                // Paths are tried front to back and the first existing file wins, so the most
                // recently added path shadows older ones holding a dll of the same name.
                foreach (string searchPath in this.SearchPaths)
                {
                    string path = Path.Combine(searchPath, assyName);
                    if (File.Exists(path))
                        return Assembly.LoadFile(path);
                }
                // Returning null lets the runtime report the load failure as it would with no
                // handler.
                return null;
            }
        }

        #endregion

        private CodeNut nut; // the nut holding the code info
        private Assembly assembly;
        private bool userApproved;
        private string pondpath;

        // Normally you will have a single CodeController instance for each CodeNut.
        public CodeController(CodeNut nut, AxPond mainPond)
        {
            this.nut = nut;

            // if code is already cached then get it
            if (cache.ContainsKey(nut))
            {
                CacheEntry ce = cache[nut];
                // A cached entry only counts when the nut has not been dirtied since it was built;
                // otherwise the assembly stays null and is rebuilt on first use, which also asks
                // the user again.
                if (ce.DirtyCount == nut.SetDirtyCount)
                {
                    this.assembly = ce.Assy;
                    this.userApproved = ce.UserApproved;
                }
            }
            // figure out where we will search for DLLs
            if (mainPond is AxLocalPond)
                this.pondpath = Path.GetDirectoryName(((AxLocalPond)mainPond).FilePath);
            else
                this.pondpath = AppDomain.CurrentDomain.BaseDirectory;
        }

        // For testing the code within the client. Checks if code compiles; false if the user
        // declined, so nothing was checked.
        public bool Test()
        {
            if (this.ensureUserApproves() == false)
                return false;
            this.ensureAssemblyExists();
            return true;
        }

        private bool ensureUserApproves()
        {
            if (this.userApproved == false)
            {
                if (MessageForm.ShowOKCANCEL("Running external code in block '" + this.nut.Name +
                    "'. This can damage your computer. Do you trust the author?") == false)
                {
                    return false;
                }
                // Approval is remembered per controller and copied into the cache, so a user who
                // cancels is asked again on the next call.
                this.userApproved = true;
            }
            return true;
        }

        // does just a simple executiue. The type name is in the form "namespace.class.function".
        public bool RunStatic(string classAndMethod, object[] parameters, out object retval)
        {
            retval = null;
            if (this.ensureUserApproves() == false)
                return false;
            this.ensureAssemblyExists();
            string classStr, methodStr;
            this.separateClassMethod(classAndMethod, out classStr, out methodStr);
            Type type = this.assembly.GetType(classStr);
            if (type == null)
                throw new Exception("Type not found in assembly: " + classStr);
            // GetMethod finds public methods only and throws if the name is overloaded.
            MethodInfo mi = type.GetMethod(methodStr);
            if (mi == null)
                throw new Exception("Static method not found in type: " + methodStr);
            // Invoking with a null target works only for static methods.
            retval = mi.Invoke(null, parameters);
            return true;
        }

        // The type name can be any string Assembly.GetType can understand
        public Type FindType(string className)
        {
            if (this.ensureUserApproves() == false)
                return null;
            this.ensureAssemblyExists();
            return this.assembly.GetType(className, false);
        }

        private void separateClassMethod(string s, out string clas, out string meth)
        {
            // The last dot splits the name, so "Ns.Sub.Cls.Run" gives class "Ns.Sub.Cls" and
            // method "Run"; a name without a dot throws.
            int pos = s.LastIndexOf('.');
            if (pos < 0)
                throw new Exception("Invalid class.method: " + s);
            clas = s.Substring(0, pos);
            meth = s.Substring(pos + 1);
        }

        private void ensureAssemblyExists()
        {
            // If we don't already have the code, load the uncached code and
            // save it in the cache for next time.
            if (this.assembly == null)
            {
                // Source code takes priority; the dll path is only used when SourceCode is null.
                if (nut.SourceCode != null)
                    this.compile();
                else
                    this.loadDll();
            }
            // The entry is rewritten on every call, even when the assembly came from the cache, so
            // approval and the current dirty count are always stored for other controllers.
            CacheEntry ce = new CacheEntry();
            ce.UserApproved = this.userApproved;
            ce.DirtyCount = this.nut.SetDirtyCount;
            ce.Assy = this.assembly;
            cache[nut] = ce;
        }

        private void loadDll()
        {
            // Look for any dll references in the same directory as the triple pond, or as the exe otherwise
            if (assemblyResolver == null)
                assemblyResolver = new AxAssemblyResolver();
            // The pond directory is added before the nut's own paths, so the nut's paths end up
            // ahead of it and win on duplicate names.
            assemblyResolver.AddPath(pondpath);

            // Add any paths specified in the nut. They get added to the resolver's list.
            // Add to the front of the list in case there are duplicate dll names.
            if (nut.DependentDllSearchPaths != null)
                foreach (string s in nut.DependentDllSearchPaths)
                {
                    string trimmed = s.Trim();
                    if (trimmed.Length > 0)
                        assemblyResolver.AddPath(trimmed);
                }

            // Load the dll
            this.assembly = Assembly.LoadFile(Path.Combine(pondpath, nut.DllPath));
        }

        private void compile()
        {
            string execPath = AppDomain.CurrentDomain.BaseDirectory;
            // A trailing separator is ensured because the Alrivio library paths below are built by
            // plain concatenation.
            if (execPath.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
                execPath += Path.DirectorySeparatorChar;

            Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider();
            System.CodeDom.Compiler.CompilerParameters iparameters = new System.CodeDom.Compiler.CompilerParameters();
            // The compiled assembly is kept in memory only, so it is rebuilt after each restart or
            // once the nut is dirtied.
            iparameters.GenerateInMemory = true;
            iparameters.GenerateExecutable = false;
            iparameters.ReferencedAssemblies.Add("System.dll");
            iparameters.ReferencedAssemblies.Add("System.Data.dll");
            iparameters.ReferencedAssemblies.Add("System.Drawing.dll");
            iparameters.ReferencedAssemblies.Add("System.Windows.Forms.dll");
            iparameters.ReferencedAssemblies.Add("System.Xml.dll");
            iparameters.ReferencedAssemblies.Add(execPath + "Alrivio.Data.dll");
            iparameters.ReferencedAssemblies.Add(execPath + "Alrivio.Util.dll");
            iparameters.ReferencedAssemblies.Add(execPath + "Alrivio.Forms.dll");
            if (this.nut.References != null)
                foreach (string s in this.nut.References)
                    iparameters.ReferencedAssemblies.Add(s);
            System.CodeDom.Compiler.CompilerResults icompiled = provider.CompileAssemblyFromSource(iparameters, this.nut.SourceCode);
            // Only the first error is reported; warnings, which Errors also holds, don't stop the
            // compile.
            foreach (System.CodeDom.Compiler.CompilerError error in icompiled.Errors)
                if (!error.IsWarning)
                    throw new Exception(error.ErrorText);
            if (icompiled.CompiledAssembly == null)
                throw new Exception("Compile failed");
            this.assembly = icompiled.CompiledAssembly;
        }
    }

    #endregion
}

/*
 * Compiles a C# expression at runtime into a generated class whose F method returns it, then runs
 * F on each Eval call. The generated class has typed helper methods that pass a string to its
 * Evaluate event; Init connects that event to evaluateNestedExpr, which builds and caches one Expr
 * per string and forwards its variable lookups to this object's EvalVariable event. Init must
 * succeed before Eval does anything; until then Eval returns null.
 */
using System;
using System.Collections;

using System.Reflection;
using System.Reflection.Emit;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace Alrivio.Util {
public class ExprCS {

    private object dynamicInstance;
    private MethodInfo dynamicMethodInfo;

    protected string originalExpr;

    protected Hashtable expressionCache;

    private static string binPath;
    /// <summary>
    /// Computed once per process: the app base directory with a trailing separator, or its bin
    /// subfolder when Alrivio.Util.dll sits there, so the referenced assemblies are found in either
    /// layout.
    /// </summary>
    private static void staticInit() {
        if (binPath == null) {
            binPath = AppDomain.CurrentDomain.BaseDirectory;
            if (!binPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) {
                binPath += System.IO.Path.DirectorySeparatorChar;
            }
            if (System.IO.File.Exists(System.IO.Path.Combine(binPath, "bin", "Alrivio.Util.dll"))) {
                binPath += "bin" + System.IO.Path.DirectorySeparatorChar;
            }
        }
    }

    /// <summary>
    /// The expression text replaces @@ as it is, so it must be a valid C# expression. Each typed
    /// helper returns 0, false, empty text or a blank date when the nested result has another type;
    /// for example, intex gets 0 from an Int32 5, because it checks only for Int64.
    /// </summary>
    private string sourceCode =
@"
using System; using System.Data; using System.Collections; using System.Text;
namespace Alrivio.Util {
class myclass {
public event ExprCS_ExprHandler Evaluate;
public object F(){return @@;}
private string stringex(string s) {object o = Evaluate(s); if (o == null) return string.Empty; return o.ToString();}
private Int64 intex(string s) {object o = Evaluate(s); if (o is Int64) return (Int64)o; return (Int64)0;}
private double doubleex(string s) {object o = Evaluate(s); if (o is double) return (double)o; return (double)0;}
private decimal decimalex(string s) {object o = Evaluate(s); if (o is decimal) return (decimal)o; return (decimal)0;}
private AxDate dateex(string s) {object o = Evaluate(s); if (o is AxDate) return (AxDate)o; return new AxDate();}
private DateTime datetimeex(string s) {object o = Evaluate(s); if (o is DateTime) return (DateTime)o; return new DateTime(0);}
private bool boolex(string s) {object o = Evaluate(s); if (o is bool) return (bool)o; return false;}
}}";



    public bool Init(string expr, out CompilerErrorCollection errors) {

        staticInit();
        originalExpr = expr;
        string code = sourceCode.Replace("@@", expr);

        CSharpCodeProvider csc = new CSharpCodeProvider();
        CompilerParameters cp = new CompilerParameters();

        cp.GenerateInMemory = true;
        cp.GenerateExecutable = false;
        cp.ReferencedAssemblies.Add("System.dll");
        cp.ReferencedAssemblies.Add("System.Data.dll");
        cp.ReferencedAssemblies.Add(binPath + "Alrivio.Data.dll");
        cp.ReferencedAssemblies.Add(binPath + "Alrivio.Util.dll");

        CompilerResults cr = csc.CompileAssemblyFromSource(cp, new string[] { code });
        errors = cr.Errors;
        // CompilerErrorCollection holds warnings as well as errors, so a warning alone also makes
        // Init return false.
        if (errors.Count > 0 || cr.CompiledAssembly == null) {
            return false;
        }

        Type type = cr.CompiledAssembly.GetType("Alrivio.Util.myclass");
        dynamicInstance = Activator.CreateInstance(type);
        EventInfo[] ei = type.GetEvents();
        // The generated class declares exactly one event, so ei[0] is Evaluate.
        ei[0].AddEventHandler(dynamicInstance, new ExprCS_ExprHandler(evaluateNestedExpr));
        dynamicMethodInfo = type.GetMethod("F");

        return true;
    }

    private object evaluateNestedExpr(string s) {
        Expr t = getReusableExpression(s);
        return t.Calc();
    }

    protected Expr getReusableExpression(string s) {
        if (expressionCache == null) {
            expressionCache = new Hashtable();
        }

        // The cache is keyed by the exact nested string, so each distinct string is parsed only
        // once per ExprCS.
        Expr ex = (Expr)expressionCache[s];
        if (ex == null) {
            ex = new Expr(s);
            // Binding EvalVariable.Invoke captures the handlers attached at this moment, so
            // handlers must be attached before the first nested evaluation, and later ones do not
            // reach Exprs already cached.
            ex.EvalVariable += new Expr_EvalIdentifierHandler(EvalVariable.Invoke);
            expressionCache[s] = ex;
        }

        return ex;
    }

    public object Eval() {
        if (dynamicMethodInfo == null) {
            return null;
        }
        try {
            object retval = dynamicMethodInfo.Invoke(dynamicInstance, new Object[0]);
            return retval;
        }
        catch (Exception ex) {
            // Reflection wraps an exception from the expression in a TargetInvocationException,
            // and rethrowing InnerException gives callers the expression's own exception.
            throw ex.InnerException;
        }
    }

    public string Text {
        get {
            return originalExpr;
        }
    }

    public event Expr_EvalIdentifierHandler EvalVariable;
}

}

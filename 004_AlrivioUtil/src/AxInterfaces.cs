/*
 * Declares the delegate that AxDataTable uses to resolve prefixed Expr variables, a string-handler
 * delegate, and interfaces for keyed objects and progress display.
 */
namespace Alrivio.Util
{
#pragma warning disable 1591
	
	public delegate object Expr_EvalIdentifierHandler (object sender, char prefix, string ident, object tag);
	public delegate object ExprCS_ExprHandler (string s);
	
	public interface IAxObject
	{
		int AxisKey {get; set;}
	}

	public interface IProgressVisualizer
	{
		void ShowProgress(double frac, string displayValue, string logText);
	}
#pragma warning restore 1591
 }

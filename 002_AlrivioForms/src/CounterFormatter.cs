/*
 * Resolves a counter, either by name or through a display type whose control string has a 'c'
 * clause headed "count", and produces its value. Instances come only from the two factory methods.
 * FormatNextValue reads the counter from its pond and keeps it in lastValue for the $value
 * variable. It then runs any expression returned with the counter and converts the result to the
 * requested type.
 */
using System;
using System.Text;

using Alrivio.Util;
using Alrivio.Data;
using Alrivio.Forms;

namespace Alrivio.Forms
{
	public class CounterFormatter
	{
		private AxPond counterPond;
		private string counterName;
		private long lastValue;

		/// <summary>
		/// Given a displaytype name, return a counter name.
		/// </summary>
		public static string DisplayTypeToCounterName(AxPond mainPond, string dtypeName, out AxPond counterPond)
		{
			// Assigned before any early return, so callers still receive mainPond when null comes
			// back.
			counterPond = mainPond;

			if (dtypeName == null)
				return null;

			SysDisplayType dtype = mainPond.DisplayTypes.Get(dtypeName);
			if (dtype == null)
				return null;

			ControlString ctrlStr = new ControlString(dtype.ControlString);

			ControlString.Clause clause = ctrlStr.Get('c');
			if (clause == null || clause.Head != "count" || clause.Tail.Length == 0)
				return null;

			// Splits into at most two parts, so later separators stay in the counter name. With no
			// separator there is no pond part, and null is returned.
			string[] pondTableName = clause.Tail[0].Split(AxUtil.SPLITBY_DOT, 2);
			if (pondTableName.Length < 2)
				return null;			

			counterPond = mainPond.GetLinkedPond(pondTableName[0]);
			return pondTableName[1];
		}

		public static CounterFormatter CreateFromCounter(AxPond pond, string counterName)
		{
			CounterFormatter res = new CounterFormatter();
			res.counterPond = pond;
			res.counterName = counterName;
			return res;
		}

		public static CounterFormatter CreateFromDisplayType(AxPond pond, string displayTypeName)
		{
			AxPond counterPond;
			string counterName = DisplayTypeToCounterName(pond, displayTypeName, out counterPond);
			if (counterName == null)
				return null;

			CounterFormatter res = new CounterFormatter();
			res.counterName = counterName;
			res.counterPond = counterPond;
			return res;
		}

		private CounterFormatter()
		{
		}

		/// <summary>
		/// Format the next value. 
		/// The counted value is stored and made available as $value for expressions.
		/// </summary>
		public object FormatNextValue(Type targetType)
		{
			lastValue = 0;
			string expression;
			object res = "";

			// Stored before evaluation because expr_EvalVariable reads lastValue.
			lastValue = counterPond.GetCounter(counterName, true, out expression);
			res = lastValue;

			if (expression != null && expression.Length > 0)
			{
				try
				{
					Expr expr = new Expr(expression);
					expr.EvalVariable += new Expr_EvalIdentifierHandler(expr_EvalVariable);
					res = expr.Calc();
				}
				catch (Exception e)
				{
					// Only the message is kept; the original exception is not attached as inner.
					throw new Exception("Failed to format counter value: " + e.Message);
				}
			}

			// The result is the raw long when there is no expression.
			return AxUtil.Convert(res, targetType);
		}

		private object expr_EvalVariable(object sender, char prefix, string ident, object tag)
		{
			if (prefix == '$')
			{
				if (ident == "value")
					return lastValue;
			}

			// Any other variable or prefix evaluates to an empty string.
			return "";
		}
	}
}

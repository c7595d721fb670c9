/*
 * Parses a text expression once, in the constructor, into a reverse-Polish token list, then
 * evaluates that list on demand with a small value stack. nextToken cuts the text into typed
 * tokens. parse orders them by operator precedence with an explicit operator stack, and calls
 * itself for each function argument, keeping each argument as its own token list on the function
 * token. eval2 walks the list, calling evalFunc for named functions, calcFormat for bracketed
 * format tokens, and compiled ExprCS instances for code between <% and %>. Variable values come
 * from the EvalVariable event, which also receives the Tag object. Parse and evaluation errors are
 * thrown as Exception, while Exception objects returned by variables or code travel through
 * operators as ordinary values.
 */
using System;
using System.Collections;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;


namespace Alrivio.Util
{
/// <summary>
///  expr	::= orterm
///  orterm	::= andterm OP_OR orterm | andterm
///  andterm ::= relterm OP_AND andterm | relterm
///  relterm ::= factor RELOP relterm | factor
///  factor  ::= term | ADDOP term
///  term	::= item TERMOP term | item
///  item ::= IDENT
///  item ::= INT
///  item ::= FLOAT
///  item ::= STRING
///  item ::= FUNC '(' exprlist ')'
///  item ::= FUNC
///  item ::= '(' expr ')'
///  item ::= '<%' csharp '%>'
/// </summary>
public class Expr {
  // the tokens

  [Flags()] protected enum TokenClass {
    /// <summary>
    /// Each class has its own bit, so a token type can be tested against a group by masking, as
    /// with tok_id_const and the arithmetic and comparison masks in eval2.
    /// </summary>
    eq = 1,
    lt = 1 << 1,
    gt = 1 << 2,
    le = 1 << 3,
    ge = 1 << 4,
    ne = 1 << 5,
    times = 1 << 6,
    plus = 1 << 7,
    minus = 1 << 8,
    div = 1 << 9,
    mod = 1 << 10,
    and = 1 << 25,
    or = 1 << 26,
    variable = 1 << 11,
    bool_ = 1 << 23,
    int_ = 1 << 13,
    float_ = 1 << 14,
    string_ = 1 << 15,
    func = 1 << 16,
    negative = 1 << 12,
    noop = 1 << 17,
    lparen = 1 << 18,
    rparen = 1 << 19,
    end = 1 << 20,
    comma = 1 << 21,
    format = 1 << 22,
    csharp = 1 << 24,
  };
  /// <summary>
  /// One entry of an RPN list. Tok holds the literal text, the upper-cased function name, or the
  /// variable name without its prefix character, which goes in Prefix. Args is set only on function
  /// tokens: one ArrayList of RPN tokens per argument.
  /// </summary>
  protected class ExprToken {
    public TokenClass TType;
    public string Tok;
    public char Prefix;
    public ArrayList Args;
    
    public ExprToken(TokenClass _ttype, string _tok, char _prefix) { 
      this.TType = _ttype; this.Tok = _tok; this.Prefix = _prefix;
    }
    public ExprToken(TokenClass _ttype, string _tok) { 
      this.TType = _ttype; this.Tok = _tok; this.Prefix = ' ';
    }
    public ExprToken(TokenClass _ttype) { 
      this.TType = _ttype; this.Tok = ""; this.Prefix = ' ';
    }
  }
  /// <summary>
  /// Wraps the text of a [...] token so eval2 can tell a format apart from an ordinary string when
  /// two values are joined by an implicit noop.
  /// </summary>
  protected class FormatString {
    public string Value;

    public FormatString(string s) {
      this.Value = s;
    }
  }
  /// <summary>
  /// Token classes that produce a value, not an operator. A token right after one of these, or
  /// after ')', makes a following '-' binary and allows an implicit noop.
  /// </summary>
  protected const Expr.TokenClass tok_id_const 
         =    Expr.TokenClass.variable | Expr.TokenClass.bool_ | Expr.TokenClass.int_ | Expr.TokenClass.float_ | Expr.TokenClass.string_ | 
                     Expr.TokenClass.func | Expr.TokenClass.format | Expr.TokenClass.csharp;
  protected const Expr.TokenClass tok_arithmetic4 = Expr.TokenClass.times | Expr.TokenClass.plus | Expr.TokenClass.minus | Expr.TokenClass.div;
  protected const Expr.TokenClass tok_inequality = Expr.TokenClass.eq | Expr.TokenClass.lt | Expr.TokenClass.gt | Expr.TokenClass.le | Expr.TokenClass.ge | Expr.TokenClass.ne;
  /// <summary>
  /// Characters that can start a value token. When one of them follows a value token, nextToken
  /// reports a noop (juxtaposition) without consuming anything.
  /// </summary>
  protected static readonly Regex regex_noop = new Regex("[A-Za-z0-9_\\.\\^\\$\\#\\@\\!\\&\"\\(\\[\\.]");
  protected static readonly Regex regex_ident = new Regex("[A-Za-z0-9_\\.\\^]");
  /// <summary>
  /// A variable starts with one of these characters, and the character is kept as ExprToken.Prefix.
  /// </summary>
  protected static readonly Regex regex_prefix = new Regex("[\\$\\#\\@\\!\\&]");
  protected const string chars_ident = @"A-Za-z0-9_\.\^";
  protected const string chars_prefix = "\\$\\#\\@\\!\\&";
  /// <summary>
  /// Caps the depth of both the operator stack in parse and the value stack in eval2, so going
  /// deeper throws "expression too complex".
  /// </summary>
  protected const int MAXOPSTACK = 10;

  protected enum exprType {Error = 0, Null = 1, Int = 2, Float = 3, Date = 4, String = 5, Format = 6};
  protected string original;
  /// <summary>
  /// nextToken consumes characters from the front of this buffer, and parse appends the closing ')'
  /// to it for the root expression.
  /// </summary>
  protected StringBuilder remaining;
  /// <summary>
  /// Asked for the value of each variable token with its prefix, name and Tag. With no subscriber
  /// every variable evaluates to 1.
  /// </summary>
  public event Expr_EvalIdentifierHandler EvalVariable;
  /// <summary>
  /// Compiled ExprCS instances keyed by their code text, created on first use of each distinct
  /// &lt;% %&gt; block.
  /// </summary>
  protected System.Collections.ArrayList exprCSCache;
  /// <summary>
  /// Filled once by the constructor's parse and read by Calc and GetVariables.
  /// </summary>
  protected System.Collections.ArrayList rpn = new ArrayList();
  /// <summary>
  /// Passed unchanged to EvalVariable on every variable lookup.
  /// </summary>
  public object Tag = null;
    
  
  /// <summary>
  /// Parsing happens here, so a malformed expression throws from the constructor instead of from
  /// Calc.
  /// </summary>
  public Expr(string s) {
    this.original = s;
    this.remaining = new StringBuilder(s);
    TokenClass term;
    parse(true, this.rpn, out term);
  }

  /// <summary>
  /// The regex is unanchored, so the result is true when at least one character of s is in the
  /// identifier set; empty or null gives false.
  /// </summary>
  public static bool IsValidIdentifier(string s) {
    if (s == null || s.Length <= 0) {
      return false;
    }
    return Expr.regex_ident.IsMatch(s);
  }


  /// <summary>
  /// Precedence a token has when it arrives. Higher binds tighter: comma 1, logical 3, comparisons
  /// 5, noop 7, + - 9, * / % 11, unary 13, values 15, '(' 17, ')' 0.
  /// </summary>
  protected static int inputPrecedence(TokenClass c) {
    if (c == TokenClass.comma) {
      return 1;
    } else if (c == TokenClass.and || c == TokenClass.or) {
      return 3;
    } else if (c == TokenClass.eq || c == TokenClass.lt || c == TokenClass.gt 
        || c == TokenClass.le || c == TokenClass.ge || c == TokenClass.ne) {
      return 5;
    } else if (c == TokenClass.noop) {
      // Implicit concatenation or formatting binds looser than arithmetic, so 1+2 [0.0] formats
      // the sum 3, not the 2.
      return 7;
    } else if (c == TokenClass.plus || c == TokenClass.minus) {
      return 9;
    } else if (c == TokenClass.times || c == TokenClass.div || c == TokenClass.mod) {
      return 11;
    } else if (c == TokenClass.negative) {
      // unary minus and logical not
      return 13;
    } else if (c == TokenClass.variable || c == TokenClass.int_ || c == TokenClass.float_ || c == TokenClass.string_ || c == TokenClass.bool_ 
               || c == TokenClass.func || c == TokenClass.format || c == TokenClass.csharp) {
      return 15;
    } else if (c == TokenClass.lparen) {
      return 17;
    } else if (c == TokenClass.rparen) {
      return 0;
    } else {
      // Reached for end and for any class not listed. parse handles end before it asks for a
      // precedence.
      throw new Exception("unknown operator precendence");
    }
  }
  /// <summary>
  /// Precedence of a token once it sits on the operator stack. The loop in parse pops while the
  /// stacked value is higher, and treats an equal value as a matching '('.
  /// </summary>
  protected static int stackPrecedence(TokenClass c) {
    if (c == Expr.TokenClass.lparen) {
      return 0;
    } else if (c == Expr.TokenClass.negative) {
      return 13;
    } else {
      // Adding one makes an incoming operator of equal rank pop the stacked one, which gives left
      // associativity: 1-2-3 becomes 1 2 minus 3 minus.
      return inputPrecedence(c) + 1;
    }
  }

  /// <summary>
  /// Returns false with the error message in tok. Returns true with tok empty for operators, noop
  /// and end, and with the token text for value tokens.
  /// </summary>
  private bool nextToken(out string tok, out TokenClass tokentype, bool prevtok_is_id_const) {
    tok = "";
    tokentype = Expr.TokenClass.noop;

    // Leading whitespace is dropped, so spaces never form tokens; juxtaposition is found by the
    // noop rule instead.
    while (this.remaining.Length > 0 && char.IsWhiteSpace(this.remaining[0])) {
      this.remaining.Remove(0, 1);
    }
    if (this.remaining.Length == 0) {
      tokentype = Expr.TokenClass.end;
      return true;
    }
    char c1 = this.remaining[0];

    // looking at multi character operators first
    string op = "";
    // Two-character operators are tried first so that "<=" is not read as '<' followed by '='.
    if (this.remaining.Length != 1) {
      op = c1 + this.remaining[1].ToString();
    } else {
      op = this.remaining[0].ToString();
    }

    bool done = true;
    if (op.Equals("<>")) {
      tokentype = TokenClass.ne;
    } else if (op.Equals(">=")) {
      tokentype = TokenClass.ge;
    } else if (op.Equals("<=")) {
      tokentype = TokenClass.le;
    } else if (op.Equals("&&")) {
      tokentype = TokenClass.and;
    } else if (op.Equals("||")) {
      tokentype = TokenClass.or;
    } else {
      done = false;
    }
    if (done) {
      // Only the two-character operators reach this point, so exactly two characters are consumed.
      this.remaining.Remove(0, 2);
      return true;
    }

    // Nothing is consumed here. The same character is read again on the next call, when the
    // previous token is a noop and so no longer a value.
    if (prevtok_is_id_const && regex_noop.IsMatch(c1.ToString())) {
      return true;
    }
            
    // at this point we are looking at the start of a token, all tokens 
    // are at least one character long

    // start of embedded c# code
    if ("<%".Equals(op)) {
      tokentype = TokenClass.csharp;
      // The code runs to the first "%>" in the remaining text, so the code itself cannot contain
      // that pair.
      int i = this.remaining.ToString().IndexOf("%>");
      if (i < 0) {
        tok = "missing %>";
        return false;
      }
      // Skips the two-character "<%" opener; for "<%x%>" i is 3, giving the one-character token
      // "x".
      tok = this.remaining.ToString(2, i - 2);
      this.remaining.Remove(0, i + 2);
      return true;
    }
    done = true;
    if (c1 == '=') {
      tokentype = TokenClass.eq;
    } else if (c1 == '<') {
      tokentype = TokenClass.lt;
    } else if (c1 == '>') {
      tokentype = TokenClass.gt;
    } else if (c1 == '*') {
      tokentype = TokenClass.times;
    } else if (c1 == '+') {
      tokentype = TokenClass.plus;
    } else if (c1 == '-') {
      tokentype = TokenClass.minus;
    } else if (c1 == '%') {
      tokentype = TokenClass.mod;
    } else if (c1 == '/') {
      tokentype = TokenClass.div;
    } else if (c1 == '(') {
      tokentype = TokenClass.lparen;
    } else if (c1 == ')') {
      tokentype = TokenClass.rparen;
    } else if (c1 == ',') {
      tokentype = TokenClass.comma;
    } else {
      done = false;
    }
    if (done) {
      this.remaining.Remove(0, 1);
      return true;
    }
    if (c1 == '[') {
      tokentype = TokenClass.format;
      // A format token runs to the first ']'; its text, without brackets, becomes a FormatString
      // during evaluation.
      int i = this.remaining.ToString().IndexOf(']');
      if (i == -1) {
        tok = "'[' without ']'";
        return false;
      }
      tok = this.remaining.ToString().Substring(1,i-1);
      this.remaining.Remove(0, i + 1);
      return true;
    }    

    // start of a string constant
    if (c1 == '\"') {
      // The opening quote is consumed next and is not part of the token text.
      tokentype = TokenClass.string_;
      // string constants may contain sets of '"', end of string is
      // a quote that is followed by a non quote
      this.remaining.Remove(0, 1);
      StringBuilder sb = new StringBuilder(50);
      while (true) {
        if (this.remaining.Length == 0) {
          tok = "unterminated string constant";
          return false;
        }
        if (this.remaining[0] == '\"') {
          // A doubled quote drops one quote and appends the other, so the input "say ""hi""" gives
          // the text say "hi".
          if (this.remaining.Length > 1 && this.remaining[1] == '\"') {
            this.remaining.Remove(0, 1);
          } else {
            this.remaining.Remove(0, 1);
            // Backslash escapes are turned into control characters only after the whole string is
            // collected.
            sb.Replace("\\r", "\r");
            sb.Replace("\\n", "\n");
            sb.Replace("\\t", "\t");
            tok = sb.ToString();
            return true;
          }
        }
        sb.Append(this.remaining[0]);
        this.remaining.Remove(0, 1);
      }
    }
      
    // numeric constant
    if (Char.IsNumber(c1) || c1 == '.') {
      // Digits and dots are consumed from the second character on; any dot found there makes the
      // token a float, so 12.5 is float_ and 125 is int_.
      int i = 1;
      bool is_float = false;
      while (true) {
        if (i >= this.remaining.Length) {
          break;
        }
        char c = this.remaining[i];
        if (c == '.') {
          is_float = true;
        
        } else if (! Char.IsNumber(c)) {
          break;
        }
        ++i;
      }
      if (is_float) {
        tokentype = TokenClass.float_;
      } else {
        tokentype = TokenClass.int_;
      }
      tok = this.remaining.ToString().Substring(0, i);
      this.remaining.Remove(0, i);
      return true;
    }
	  
    // An identifier starts with a prefix character or an identifier character and continues with
    // identifier characters only, so $a.b is one token but $a-b ends at '-'.
    bool is_prefix = regex_prefix.IsMatch(c1.ToString());
    if (is_prefix || regex_ident.IsMatch(c1.ToString())) {
      // operator / identifier
      int i = 1;
      while (true) {
        if (i >= this.remaining.Length) {
          break;
        }
        if (! regex_ident.IsMatch(this.remaining[i].ToString())) {
          break;
        }
        ++i;
      }
      tok = this.remaining.ToString().Substring(0, i);
      this.remaining.Remove(0, i);
      if (is_prefix) {
        // A lone prefix character such as "$" has no name after it.
        if (tok.Length == 1) {
          tok = "variable name missing";
          return false;
        }
        tokentype = TokenClass.variable;
        return true;
      }
      
      // Names are upper-cased, so true, True and TRUE all give a boolean token, and evalFunc
      // compares against upper-case names.
      string tok_upper = tok.ToUpper();
      if ("TRUE".Equals(tok_upper) || "FALSE".Equals(tok_upper)) {
        tokentype = TokenClass.bool_;
      } else {
        tokentype = TokenClass.func;
      }
      tok = tok_upper;
      return true;
    }
    // error
    tok = "invalid character or function: " + this.remaining;
    // The message, remaining text included, is cut to 50 characters.
    if (tok.Length > 50) {
      tok = tok.Substring(0, 50);
    }
    return false;
  }


  /// <summary>
  /// Builds RPN into rpnout with a shunting-yard loop. The root call ends at end of text; a
  /// non-root call parses one function argument and ends at its ')' or ','. terminaltok reports
  /// which token ended it, and the function loop uses that to decide whether to parse another
  /// argument.
  /// </summary>
  protected void parse(bool isRoot, System.Collections.ArrayList rpnout, out TokenClass terminaltok) {
    // we begin by pushing a left paren on the operator stack and 
    // then we process the string until we encounter the end of 
    // the string or find the right paren which matches the left 
    // paren we pushed

    TokenClass[] stack = new TokenClass[Expr.MAXOPSTACK];
    int scount = 0;
    if (isRoot) {
      // final right paren completes expr->item->'('expr')' recognition so
      // we construct the tree 
      this.remaining.Append(')');
    }
    // This '(' is closed by the ')' appended for the root, or by the argument list's own ')' in a
    // non-root call, which has already consumed the function's '('.
    pushP(stack, ref scount, TokenClass.lparen);
    TokenClass tok = TokenClass.end;
    do {
      string token;
      // True when the previous token was a value or ')'. It starts false, because end is not in
      // tok_id_const, so a leading '-' is unary.
      bool prevTok_is_op_or_start = (tok & tok_id_const) != 0  || tok == TokenClass.rparen;
      if (! this.nextToken(out token, out tok, prevTok_is_op_or_start)) {
        throw new Exception(token);
      }
      // Set before any break, so the caller always sees the token that ended this argument.
      terminaltok = tok;

      if (tok == TokenClass.end) {
        if (isRoot) {
          break;
        } else {
          throw new Exception("end of string encountered within function argument list");
        }
      }
      // A minus with no value before it, as in -3 or 2*-3, becomes the unary negative, which also
      // negates booleans.
      if (tok == TokenClass.minus && ! prevTok_is_op_or_start) {
        tok = TokenClass.negative;
      }

      bool found_match_left_paren = false;
      // Operators of higher stack precedence are moved to the output first. For 1+2*3 this gives 1
      // 2 3 times plus, because '*' (11) finds '+' at 10 and stays stacked above it.
      int op_precedence = inputPrecedence(tok);
      // pivot on all the operators onto the rpn stack unless nothing
      // more to pop off rpn stack
      while (scount > 0) {
        int topop = stackPrecedence(stack[scount-1]);
        // '(' on the stack has 0 and every incoming token has more, except ')' with 0, which makes
        // the equal case mean a matching parenthesis.
        if (topop < op_precedence) {
          break;
        } else if (topop == op_precedence) {
          popP(stack, ref scount);
          found_match_left_paren = true;
          break;
        } else {
          rpnout.Add(new ExprToken(popP(stack, ref scount)));
        }
      }

      // The ')' and its '(' are dropped and neither reaches the output.
      if (found_match_left_paren) {
        // we found the left paren we're searching for, one more right paren
        // will complete the parse(), so loop around again unless this is a 
        // function argument parse
        if (isRoot) {
          continue;
        } else if (scount == 0) {
          // In an argument parse, emptying the stack means the ')' closing the function's argument
          // list has been reached.
          break;
        } else {
          continue;
        }
      }

      // A comma at the argument's own level, with only the initial '(' left, ends this argument.
      // Operators above it were already flushed by the loop, since comma has precedence 1.
      if (tok == TokenClass.comma && ! isRoot && scount == 1) {
        // pop off the left paren
        popP(stack, ref scount);
        break;
      }

      // Value tokens go straight to the output, in input order.
      if ((tok & tok_id_const) != 0) {
        ExprToken t = new ExprToken(tok, token); 

        if (tok == TokenClass.variable) {
          // The prefix character is split off, so $abc is stored as Prefix '$' and Tok "abc".
          t.Prefix = token[0];
          t.Tok = token.Substring(1);
        }
        rpnout.Add(t);
        if (tok == TokenClass.func) {
          // handle a function, push the function arguments as noop "words" 
          // function argument list processing works more or less the same 
          // as operator precedence within an expression except we have no precedence rules
          TokenClass toktype;
          // A function name must be followed directly by '(', so a bare name such as NOW without
          // parentheses is rejected here.
          if (! nextToken(out token, out toktype, false)) {
            throw new Exception(token);
          }
          if (toktype != Expr.TokenClass.lparen) {
            throw new Exception("function name must be followed by parentheses");
          }
          // Each pass parses one argument into its own list, and the loop ends when an argument
          // ends with something other than a comma.
          while (true) {
            // function arg list
            if ( t.Args == null) {
              t.Args = new ArrayList();
            }
            ArrayList rpnout_arg = new ArrayList();
            t.Args.Add(rpnout_arg);
            // The recursive call shares this.remaining, so it consumes the argument text and its
            // ending ',' or ')'.
            this.parse(false, rpnout_arg, out toktype);
            if (toktype != Expr.TokenClass.comma) {
              break;
            }
          } 
          // a function called with empty parentheses has no arguments
          if (t.Args.Count == 1) {
            // F() yields one empty argument list; it is replaced by null, so evalFunc gets zero
            // arguments instead of an empty one.
            ArrayList argList = (ArrayList) t.Args[0];
            if (argList.Count == 0) {
              t.Args = null;
            }
          }
        }
      } else {
        // operator
        pushP(stack, ref scount, tok);
      }
      
      

    } while (true);

    // we get here every time parse() is called recursively
    if (scount != 0) {
      // Anything left on the stack at end of text means a '(' without its ')' or an operator
      // without its operands.
      if (stack[scount-1] == TokenClass.lparen) {
        throw new Exception("unbalanced parentheses");     
      } else {
        throw new Exception("dangling operator");
      }
    }
    return; 
  }

  /// <summary>
  /// The operator stack has a fixed size of MAXOPSTACK.
  /// </summary>
  protected void pushP(TokenClass[] stack, ref int scount, TokenClass c) {
    if (scount == Expr.MAXOPSTACK) {
      throw new Exception("expression too complex");
    } 
    stack[scount++] = c;
  }
  /// <summary>
  /// Popping an empty stack throws an error for unmatched parentheses.
  /// </summary>
  protected TokenClass popP(TokenClass[] stack, ref int scount) {
    if (scount == 0) {
      throw new Exception("unmatched parentheses");
    }
    return stack[--scount];
  }

  /// <summary>
  /// Re-evaluates the stored RPN on every call, so variable and function results such as NOW
  /// reflect the time of the call.
  /// </summary>
  public object Calc() {
    return this.eval2(this.rpn);
  }

  /// <summary>
  /// Groups variable names by prefix character, for example {'$': ["a","b"]} for $a+$b*$a... with
  /// duplicates kept, giving ["a","b","a"].
  /// </summary>
  public Dictionary<char,List<string>> GetVariables() {
    return this.getVariables(this.rpn);   
  }

  /// <summary>
  /// Walks one RPN list and recurses into function argument lists. Variable references inside &lt;%
  /// %&gt; code are found by a prefix-plus-identifier pattern over the code text.
  /// </summary>
  private Dictionary<char, List<string>> getVariables(ArrayList toklist) {
    Dictionary<char, List<string>> d = new Dictionary<char, List<string>>();
    foreach (Expr.ExprToken t in toklist) {
      if (t.TType == Expr.TokenClass.variable) {
        if (! d.ContainsKey(t.Prefix)) {
          d[t.Prefix] = new List<string>();
        }
        d[t.Prefix].Add(t.Tok);
      }
      if (t.TType == Expr.TokenClass.csharp) {
        // Builds a pattern of one prefix character followed by one or more identifier characters
        // from the same character sets used by the tokenizer.
        Regex r = new Regex(@"["+Expr.chars_prefix+"]" + "["+Expr.chars_ident+"]+");
        foreach (Match m in r.Matches(t.Tok)) {
          char prefix = t.Tok[m.Index];
          string s = t.Tok.Substring(m.Index+1, m.Length-1);
          if (! d.ContainsKey(prefix)) {
            d[prefix] = new List<string>();
          }
          d[prefix].Add(s);
        }
      }
      if (t.TType == Expr.TokenClass.func) {
        if (t.Args != null) {
          foreach (ArrayList argsExpr in t.Args) {
            // Names from nested arguments are merged with AddRange, so repeats across arguments
            // are kept too.
            Dictionary<char, List<string>> d2 = this.getVariables(argsExpr);
            foreach (char c in d2.Keys) {
              if (! d.ContainsKey(c)) {
                d[c] = new List<string>();
              }
              d[c].AddRange(d2[c]);
            }
          }
        }
      }
    }
    return d;
  }


  /// <summary>
  /// The value stack is limited to MAXOPSTACK entries, like the operator stack.
  /// </summary>
  protected void pushE(object[] stack, ref int scount, object v) {
    if (scount == Expr.MAXOPSTACK) {
      throw new Exception("expression too complex");
    } 
    stack[scount++] = v;
  }
  /// <summary>
  /// Fails when an operator finds too few operands.
  /// </summary>
  protected object popE(object[] stack, ref int scount) {
    if (scount == 0) {
      throw new Exception("invalid expression");
    }
    return stack[--scount];
  }

  /// <summary>
  /// Runs an RPN list on a value stack. Binary operators pop the right operand into val1 first,
  /// then the left into val2. An Exception operand is pushed back as the result instead of being
  /// thrown, so a failing variable turns the whole expression into that Exception value. Function
  /// arguments are evaluated by recursive calls to this method.
  /// </summary>
  protected object eval2(ArrayList tokens) {
    
    object[] stack = new object[Expr.MAXOPSTACK];
    int stacki = 0;

    for (int t = 0; t < tokens.Count; ++t) {
      ExprToken term = (ExprToken) tokens[t];

      // Implicit juxtaposition: joins two adjacent values.
      if (term.TType == TokenClass.noop) {
        object val1 = popE(stack, ref stacki);
        object val2 = popE(stack, ref stacki);

        if (val2 is Exception) {
          pushE(stack, ref stacki, val2);
        } else if (val1 is Exception) {
          pushE(stack, ref stacki, val1);
        } else if (val2 is FormatString) {
          pushE(stack, ref stacki, new FormatString(((FormatString) val2).Value + val1));
        } else if (val1 is FormatString) {
          // A value followed by a format, as in $x [0.00], formats the value through calcFormat.
          pushE(stack, ref stacki, calcFormat(val2, ((FormatString) val1).Value));
        } else {
          // Plain values are concatenated as text, so "a" 1 gives "a1".
          pushE(stack, ref stacki, val2.ToString() + val1.ToString());
        }
  
      } else if ((term.TType & (TokenClass.times | TokenClass.plus | TokenClass.minus | TokenClass.div)) != 0) {

        object val1 = popE(stack, ref stacki);
        object val2 = popE(stack, ref stacki);


        if (val2 is Exception) {
          pushE(stack, ref stacki, val2);
        } else if (val1 is Exception) {
          pushE(stack, ref stacki, val1);
        } else {
          // Operands are promoted to a common type in this order: date or double, then decimal,
          // then Int64. A date on the right is swapped to the left so that 3 + date behaves like
          // date + 3.
          if (val2 is DateTime || val2 is AxDate || val2 is double) {
            val1 = Convert.ToDouble(val1);
          } else if (val1 is DateTime || val1 is AxDate) {
            // standardize all values that are on the right side, put the dates on the left side
            double v = Convert.ToDouble(val2);
            // After the swap val2 holds the date and val1 the day count as a double, which the
            // date branches below expect.
            val2 = val1;
            val1 = v;
          } else if (val1 is double) {
            val2 = Convert.ToDouble(val2);
          } else if (val2 is decimal) {
            val1 = Convert.ToDecimal(val1);
          } else if (val1 is decimal) {
            val2 = Convert.ToDecimal(val2);
          } else if (val2 is Int64 || val1 is Int64 || val2 is Int32 || val1 is Int32) {
            // Int32 results from functions such as YEAR or LENGTH are widened here, so the integer
            // branches only see Int64.
            try {
              val2 = Convert.ToInt64(val2);
              val1 = Convert.ToInt64(val1);
            } catch {
              throw new Exception("Cannot add, subtract, multiply, or divide non-numeric operands");
            }
          }
          // Starts at 0, and stays 0 when no branch below matches the promoted types.
          object result = (object) 0;
          if (term.TType == TokenClass.plus) {
            // Adding a number to a date adds that many days; fractions are kept, so 0.5 adds
            // twelve hours to a DateTime.
            if (val2 is DateTime) {
              DateTime dt = (DateTime) val2;
              result = dt.AddDays(Convert.ToDouble(val1));
            } else if (val2 is AxDate) {
              AxDate d = (AxDate) val2;
              DateTime c = d.ToDateTime();
              result = new AxDate(c.AddDays(Convert.ToDouble(val1)));
            } else if (val2 is double) {
              result = (double) val2 + (double) val1;
            } else if (val2 is decimal) {
              result = (decimal) val2 + (decimal) val1;
            } else if (val2 is Int64) {
              result = (Int64) val2 + (Int64) val1;
            }
          } else if (term.TType == Expr.TokenClass.minus) {
            if (val2 is DateTime) {
              DateTime dt = (DateTime) val2;
              result = dt.AddDays(0.0 - Convert.ToDouble(val1));
            } else if (val2 is AxDate) {
              AxDate d = (AxDate) val2;
              DateTime c = d.ToDateTime();
              result = new AxDate(c.AddDays(0.0 - Convert.ToDouble(val1)));
            } else if (val2 is double) {
              result = (double) val2 - (double) val1;
            } else if (val2 is decimal) {
              result = (decimal) val2 - (decimal) val1;
            } else if (val2 is Int64) {
              result = (Int64) val2 - (Int64) val1;
            }
          } else if (term.TType == TokenClass.times) {
            if (val2 is DateTime || val2 is AxDate) {
              throw new Exception("Cannot multiply dates");
            } else if (val2 is double) {
              result = (double) val2 * (double) val1;
            } else if (val2 is decimal) {
              result = (decimal) val2 * (decimal) val1;
            } else if (val2 is Int64) {
              result = (Int64) val2 * (Int64) val1;
            }
          } else if (term.TType == TokenClass.div) {
            if (val2 is DateTime || val2 is AxDate) {
              throw new Exception("Cannot divide dates");
            } else if (val2 is double) {
              result = (double) val2 / (double) val1;
            } else if (val2 is decimal) {
              result = (decimal) val2 / (decimal) val1;
            } else if (val2 is Int64) {
              // Int64 division truncates, so 7 / 2 gives 3; one double operand, as in 7 / 2.0,
              // gives 3.5.
              result = (Int64) val2 / (Int64) val1;
            }
          }
          pushE(stack, ref stacki, result);
        }

      } else if (term.TType == TokenClass.mod) {

        object val1 = popE(stack, ref stacki);
        object val2 = popE(stack, ref stacki);

        // Modulus accepts only Int64 on both sides; values from Int32 sources are already widened
        // when they come from variables or code.
        if (val2 is Int64 && val1 is Int64) {
          pushE(stack, ref stacki, ((Int64) val2 % (Int64) val1));
        } else if (val2 is Exception) {
          pushE(stack, ref stacki, val2);
        } else if (val1 is Exception) {
          pushE(stack, ref stacki, val1);
        } else {
          throw new Exception("cannot modulus non-integer operands");
        }

      } else if (term.TType == TokenClass.negative) {


        // The unary operator has one operand. It negates numbers and inverts booleans, so -TRUE is
        // FALSE, and it passes Exception values through unchanged.
        object val = popE(stack, ref stacki);
        if (val is Int64) {
          val = -(Int64) val;
        } else if (val is double) {
          val = - (double) val;
        } else if (val is decimal) {
          val = - (decimal) val;
        } else if (val is Boolean) {
          val = ! (Boolean) val;
        } else if (! (val is Exception)) {
          throw new Exception("can only negate numeric and boolean operand");
        }
        pushE(stack, ref stacki, val);

      } else if (term.TType == TokenClass.and) {

        object val1 = popE(stack, ref stacki);
        object val2 = popE(stack, ref stacki);

        // Both operands are already evaluated, so there is no short-circuit; the operator only
        // combines two booleans.
        if (val2 is Boolean && val1 is Boolean) {
          pushE(stack, ref stacki, (Boolean) val2 && (Boolean) val1);
        } else if (val2 is Exception) {
          pushE(stack, ref stacki, val2);
        } else if (val1 is Exception) {
          pushE(stack, ref stacki, val1);
        } else {
          throw new Exception("AND operator (&&) requires boolean operands");
        }

      } else if (term.TType == TokenClass.or) {

        object val1 = popE(stack, ref stacki);
        object val2 = popE(stack, ref stacki);

        if (val2 is Boolean && val1 is Boolean) {
          pushE(stack, ref stacki, (Boolean) val2 || (Boolean) val1);
        } else if (val2 is Exception) {
          pushE(stack, ref stacki, val2);
        } else if (val1 is Exception) {
          pushE(stack, ref stacki, val1);
        } else {
          throw new Exception("OR operator (||) requires boolean operands");
        }

      } else if (term.TType == TokenClass.func) {
        // All arguments are evaluated before the function runs, so both branches of IIF and every
        // branch of CONVERT or DECODE are computed.
        ArrayList args = new ArrayList();
        // evaluate each argument
        if (term.Args != null && term.Args.Count > 0) {
          for (int i = 0; i < term.Args.Count; ++i) {
            // each function argument is a rpn token list
            ArrayList r = (ArrayList) term.Args[i];
            object o = eval2(r);
            args.Add(o);
          }
        }
        // evalFunc receives the upper-cased name and a list that is empty when the call had no
        // arguments.
        object result = this.evalFunc(term.Tok, args);
        pushE(stack, ref stacki, result);
        
      } else if (term.TType == TokenClass.format) {
        pushE(stack, ref stacki, new FormatString(term.Tok));

      } else if (term.TType == TokenClass.string_) {        
        pushE(stack, ref stacki, term.Tok);
        
      } else if (term.TType == TokenClass.int_) {

        // Integer literals are Int64; digits beyond Int64's range make Parse throw.
        pushE(stack, ref stacki, Int64.Parse(term.Tok));

      } else if (term.TType == TokenClass.float_) {

        // The invariant culture makes '.' the decimal separator regardless of the machine's
        // settings.
        pushE(stack, ref stacki, Double.Parse(term.Tok, System.Globalization.CultureInfo.InvariantCulture));

      } else if (term.TType == TokenClass.bool_) {

        // Tok was upper-cased by nextToken, so only "TRUE" needs checking.
        pushE(stack, ref stacki, ("TRUE".Equals(term.Tok) ? true : false));

      } else if (term.TType == TokenClass.variable) {

        // Default value when no handler is attached.
        object x = 1;
        if (this.EvalVariable != null) {
          x = this.EvalVariable(this, term.Prefix, term.Tok, this.Tag);
        }
        // Small integer types are widened first, so arithmetic and comparisons see Int64.
        if (x is Int16 || x is Int32 || x is byte) {
          x = Convert.ToInt64(x);
        }
        // Only these types may enter the stack from a variable; anything else, including null,
        // throws.
        if (x is string || x is int || x is Int64 || x is FormatString ||  x is double || x is decimal ||
            x is DateTime || x is AxDate || x is Boolean || x is byte[] || x is Exception) {
          pushE(stack, ref stacki, x);
        } else {
          throw new Exception("identifier evaluated to an unsupported data type");
        }

      } else if ((term.TType & (TokenClass.eq | TokenClass.lt | TokenClass.gt | TokenClass.le | TokenClass.ge | TokenClass.ne)) != 0) {

        object val1 = popE(stack, ref stacki);
        object val2 = popE(stack, ref stacki);

        if (val2 is Exception) {
          pushE(stack, ref stacki, val2);
        } else if (val1 is Exception) {
          pushE(stack, ref stacki, val1);
        } else {
        
          // Both operands must implement IComparable before any conversion is tried.
          if (! (val2 is IComparable) || ! (val1 is IComparable)) {
            throw new Exception("data type cannot be compared for equality/inequality");
          }
          // AxDate values are compared as DateTime, so an AxDate and a DateTime can be compared
          // with each other.
          if (val2 is AxDate) {
            AxDate d = (AxDate) val2;
            val2 = d.ToDateTime();
          }
          if (val1 is AxDate) {
            val1 = ((AxDate) val1).ToDateTime();
          }


          // Promotion for comparison: double first, then decimal, else Int64, unless both sides
          // are strings or both DateTime. So 1 = 1.0 compares 1.0 with 1.0 and is true, while "1"
          // = 1 converts "1" to Int64.
          if (val2 is double || val1 is double) {
            val2 = Convert.ToDouble(val2);
            val1 = Convert.ToDouble(val1);
          } else if (val2 is decimal || val1 is decimal) {
            val2 = Convert.ToDecimal(val2);
            val1 = Convert.ToDecimal(val1);
          } else if (! (val2 is string && val1 is string) && ! (val2 is DateTime && val1 is DateTime)) {
            val2 = Convert.ToInt64(val2);
            val1 = Convert.ToInt64(val1);
          }
          int i;
          try {
            // CompareTo's sign gives the ordering: negative for left smaller, zero for equal,
            // positive for left larger.
            i = ((IComparable) val2).CompareTo(val1);
          } catch {
            throw new Exception("Operands in equality/inequality are not comparable");
          }
          bool r = false;
          if (term.TType == TokenClass.eq) {
            r = (i == 0);
          } else if (term.TType == TokenClass.ne) {
            r = ! (i == 0);
          } else if (term.TType == TokenClass.gt) {
            r = (i > 0);
          } else if (term.TType == TokenClass.ge) {
            r = (i >= 0);
          } else if (term.TType == TokenClass.lt) {
            r = (i < 0);
          } else if (term.TType == TokenClass.le) {
            r = (i <= 0);
          }

          pushE(stack, ref stacki, r);
        }
      } else if (term.TType == TokenClass.csharp) {

        // Compiled code is cached per expression text, so repeated Calc calls reuse the compiled
        // instance.
        ExprCS exprCS = this.getReusableExprCS(term.Tok);
        object o = exprCS.Eval();
        // A null result from the code becomes an Exception value, which then travels through the
        // rest of the expression.
        if (o == null) {
          o = new Exception();
        }

        // As with variables, byte, Int16 and Int32 results are widened to Int64 before the type
        // check.
        if (o is byte || o is Int16 || o is Int32) {
          o =Convert.ToInt64(o);
        }
        if (o is string || o is Int64 || o is double || o is decimal || o is AxDate || o is DateTime || 
            o is Boolean || o is Exception) {
          pushE(stack, ref stacki, o);
        } else {
          throw new Exception("c# code returned result with an unsupported type");
        }

      } else {
        throw new Exception("cannot evaluate: unknown symbol");
      }    
    }
    // A valid expression leaves exactly one value; for example "1 2" with a noop leaves one, but a
    // stray operand does not.
    if (stacki != 1) {
      throw new Exception("bad expression");
    }
  
    return stack[0];
  }

  /// <summary>
  /// Implements the built-in functions by upper-case name. Each checks its argument count and
  /// throws on a mismatch, and an unknown name falls through to the final throw.
  /// </summary>
  protected object evalFunc(string funcName, ArrayList args) {
    
    if ("DATE".Equals(funcName)) {
      if ( args.Count != 3) {
        throw new Exception("date function requires arguments: year, month, day");
      }
      // Arguments are year, month and day; the year goes through Int16 and the month and day
      // through byte conversions, so out-of-range numbers throw from Convert.
      return new AxDate(Convert.ToInt16(args[0]), Convert.ToByte(args[1]), Convert.ToByte(args[2]));
    } 
    
    if ("DATETIME".Equals(funcName)) {
      if ( args.Count != 5) {
        throw new Exception("datetime function requires arguments: year, month, day, hour, minute");
      }
      // Seconds are always 0, so DATETIME(2000,1,2,3,4) is 03:04:00 on that day.
      return new DateTime(Convert.ToInt32(args[0]), Convert.ToInt32(args[1]), Convert.ToInt32(args[2])
                          ,Convert.ToInt32(args[3]), Convert.ToInt32(args[4]), 0); 
    }

    // YEAR, MONTH and DAY return Int32; eval2 widens it to Int64 only where an operator needs it.
    if ("YEAR".Equals(funcName)) {
      if (args.Count == 1) {
        if (args[0] is AxDate) {
          AxDate d = (AxDate) args[0];
          DateTime dt = d.ToDateTime();
          return dt.Year;
        }
        else if (args[0] is DateTime) {
          DateTime d = (DateTime) args[0];
          return d.Year;
        }
      }
      throw new Exception("year, month, and day functions require a date or datetime argument");
    }
    if ("MONTH".Equals(funcName)) {
      if (args.Count == 1) {
        if (args[0] is AxDate) {
          AxDate d = (AxDate) args[0];
          DateTime dt = d.ToDateTime();
          return dt.Month;
        }
        else if (args[0] is DateTime) {
          DateTime d = (DateTime) args[0];
          return d.Month;
        }
      }
      throw new Exception("year, month, and day functions require a date or datetime argument");
    }
    if ("DAY".Equals(funcName)) {
      if (args.Count == 1) {
        if (args[0] is AxDate) {
          AxDate d = (AxDate) args[0];
          DateTime dt = d.ToDateTime();
          return dt.Day;
        }
        else if (args[0] is DateTime) {
          DateTime d = (DateTime) args[0];
          return d.Day;
        }
      }
      throw new Exception("year, month, and day functions require a date or datetime argument");
    }
    
    if ("FLOOR".Equals(funcName)) {
      if ( args.Count != 1) {
        throw new Exception("wrong number of arguments to function");
      }
      // Floors toward negative infinity, then casts to Int64, so FLOOR(-1.5) gives -2.
      return (Int64) Math.Floor(Convert.ToDouble(args[0]));
    }
    
    if ("ROUND".Equals(funcName)) {
      if ( args.Count != 1) {
        throw new Exception("wrong number of arguments to function");
      }
      // Decimals stay decimal; other values go through double, and Math.Round's default rounds
      // halves to even, so ROUND(2.5) is 2 and ROUND(3.5) is 4.
      if (args[0] is decimal) {
        return Math.Round((decimal) args[0]);;
      }
      return (Int64) Math.Round(Convert.ToDouble(args[0]));
    }
    
    if ("IIF".Equals(funcName)) {
      if ( args.Count != 3) {
        throw new Exception("wrong number of arguments to function");
      }
      // The condition must already be a boolean; numbers are not treated as true or false.
      if (! (args[0] is Boolean)) {
        throw new Exception("iif function expects argument 1 to be boolean");
      }
      if ((Boolean) args[0]) {
        return args[1];
      } else {
        return args[2];
      } 
    }

    // convert(c,1,c,1) if (c) then 1 else if(c) then 1 else ""
    if ("CONVERT".Equals(funcName)) {
      // Takes condition/result pairs: CONVERT(c1,r1,c2,r2) returns r1 if c1 is true, else r2 if c2
      // is true, else an empty string.
      if (args.Count < 2 || args.Count % 2 != 0) {
        throw new Exception("wrong number of arguments to function");
      }
      for (int i = 0; i < args.Count; i += 2) {
        object o = args[i];
        if (! (o is Boolean)) {
          throw new Exception("Convert function requires boolean as arguments 1,3,5 etc");
        }
        if ((Boolean) o) {
          return args[i+1];
        }
      }
      return "";
    }
    // decode function is 
    // decode(a,cmp1,res1,cmp2,res2,etc.) if a == cmp1 then res1 else if a == cmp2 then res2, etc.
    if ("DECODE".Equals(funcName)) {
      // Needs an odd count of at least three: the value, then compare/result pairs.
      if (args.Count < 3 || args.Count % 2 != 1) 	{
        throw new Exception("wrong number of arguments to function");
      }
      object tocompare = args[0];
      for (int i = 1; i < args.Count; i += 2) {
        // Uses object Equals, which is type-sensitive, so Int64 1 does not match the double 1.0.
        if (tocompare.Equals(args[i])) {
          return args[i+1]; 
        }
      }
      return "";
    }


    if ("NOW".Equals(funcName)) {
      if (args.Count > 0) {
        throw new Exception("wrong number of arguments to function");
      }
      // Returns a DateTime marked as local time, including the time of day.
      return DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Local);

    }
    if ("TODAY".Equals(funcName)) {
      if (args.Count > 0) {
        throw new Exception("wrong number of arguments to function");
      }
      // TODAY returns an AxDate built from the date at midnight, unlike NOW, which returns a
      // DateTime.
      return new AxDate(DateTime.Today);
    }

    if (funcName == "MATCH") {
      if (args.Count != 2) {
        throw new Exception("wrong number of arguments to function");
      } 
      if (! (args[0] is string) || ! (args[1] is string)) {
        throw new Exception("function requires string type arguments");         
      }
      // The second argument is used as a regular expression pattern, and any match inside the
      // first argument counts.
      Regex r = new Regex((string) args[1]);
      return r.IsMatch((string) args[0]);
    }
    if (funcName == "MATCHF") {
      if (args.Count != 2) {
        throw new Exception("wrong number of arguments to function");
      } 
      if (! (args[0] is string) || ! (args[1] is string)) {
        throw new Exception("function requires string type arguments");         
      }
      // Splits the second argument into words on spaces and counts how many appear in the first
      // argument, ignoring case and treating each word literally.
      string[] sa = ((string) args[1]).Split(new char[] {' '}, System.StringSplitOptions.RemoveEmptyEntries);
      int count = 0;
      foreach (string s in sa) {
        Regex r = new Regex(".*"+Regex.Escape(s)+".*", RegexOptions.IgnoreCase);
        if (r.IsMatch((string) args[0])) {
          count++;
        }
      }
      // The count is returned negated: text "red car" with words "red blue" matches one word and
      // gives -1.
      return (Int64) (-count);
    }
    if (funcName == "LENGTH") {
      if (args.Count != 1) {
        throw new Exception("wrong number of arguments to function");
      }
      if (args[0] is string) {
        // String length counts characters and blob length counts bytes; both are returned as
        // Int32.
        return ((string) args[0]).Length;
      } else if (args[0] is byte[]) {
        return ((byte[]) args[0]).Length;
      }
      throw new Exception("Length function requires string or blob argument");
    }
    
   throw new Exception("unknown function");
  }

  /// <summary>
  /// Formats a value with a .NET format string. Booleans instead take "yes,no"-style text with
  /// exactly two comma-separated parts, so TRUE [Y,N] gives "Y"; any other part count falls back to
  /// the boolean's ToString.
  /// </summary>
  protected string calcFormat(object val, string fmt) {
    if (val is AxDate) {
      return ((AxDate) val).ToString(fmt);
    } else  if (val is DateTime) {
      return ((DateTime) val).ToString(fmt);
    } else if (val is double) {
      return ((double) val).ToString(fmt);
    } else if (val is decimal) {
      return ((decimal) val).ToString(fmt);
    } else if (val is Int64) {
      return ((Int64) val).ToString(fmt);
    } else if (val is Boolean) {
      string[] ary = fmt.Split(',');
      if (ary.Length != 2) { 
        return val.ToString();
      }
      if ((Boolean) val) {
        return ary[0];
      } else {
        return ary[1];
      }
    } else if (val is Exception) {
      // An Exception value is shown as "(Error)", not as its message.
      return "(Error)";
    } else {
      return val.ToString();
    }
  }

  /// <summary>
  /// Finds the ExprCS compiled for this exact code text, or creates, compiles and caches a new one.
  /// Compilation errors are joined into one thrown message, and a failing compile is not cached.
  /// </summary>
  private ExprCS getReusableExprCS(string s) {
    if (this.exprCSCache == null) {
      // note that we need to have multiple instances of ExprCS
      // because c# can use tags as an evalvariable forwarding mechanism,
      // and multiple tags can only be generated by multiple instances
      //
      // all the multiple instances of ExprCS cache their own separately compiled assembly

      this.exprCSCache = new System.Collections.ArrayList(1);
    }
    // look for the ExprCS with the string s, if it doesnt exist create it
    ExprCS exprCS = null;
    // Linear search by exact text, so code that differs only in whitespace is compiled separately.
    foreach (ExprCS e in this.exprCSCache) {
      if (e.Text.Equals(s)) {
        exprCS = e;
        break;
      }
    }
    if (exprCS == null) {
      // construct a new ExprCS and init/compile it 
      exprCS = new ExprCS();
      // Delegates are immutable, so this copies the handlers subscribed right now; handlers added
      // to EvalVariable later do not reach an instance already in the cache.
      exprCS.EvalVariable += this.EvalVariable;
      CompilerErrorCollection cec;
      exprCS.Init(s, out cec);
      // Every compiler error is included, each prefixed with ">>".
      if (cec.Count > 0) {
        StringBuilder sb = new StringBuilder("Compilation errors: ");
        foreach (CompilerError ce in cec) {
          sb.Append(">>" + ce.ErrorText);
        }
        throw new Exception(sb.ToString());
      }
      // Only a successfully compiled instance is added to the cache.
      this.exprCSCache.Add(exprCS);
    }
    return exprCS;
  }
}         
}         

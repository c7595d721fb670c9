/*
 * Fills a text template from the tables of an AxDataSet by repeating each "$loop name$ …
 * $endloop$" block once per row and replacing "#column#" markers with row values. CreateFromFile
 * reads the template and picks a builder for its format. Build splits the text into literal and
 * loop tokens, pairing each $endloop$ with the nearest $loop$ before it, so inner blocks become
 * nested loop tokens first. initData then binds each loop to its table, and each nested loop to a
 * relation from the enclosing table, and splits column markers into field tokens. processLoop then
 * writes the tokens row by row; the RTF subclass widens loop bounds to keep brace groups balanced,
 * and the XML subclass HTML-encodes field values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Web;
using System.IO;
using Alrivio.Util;
namespace Alrivio.Forms
{
    public class TextReportBuilder
    {
        #region Non-Static members

        protected string origDoc;
        protected string finalDoc;

        #endregion

        #region Constructor and destructor

        /// <summary>
        /// Reads the whole file, then chooses by the lowercased name: RtfReportBuilder only if the
        /// name ends in .rtf and the text starts with {\rtf, XmlReportBuilder for .htm, .html or
        /// .xml, and the plain builder otherwise, so a .rtf file without the RTF header is treated
        /// as plain text.
        /// </summary>
        static public TextReportBuilder CreateFromFile (string filename)
        {
            StreamReader sr = new StreamReader(filename);
            string fileContents = sr.ReadToEnd();
            sr.Close();
            filename = filename.ToLower();
            if (fileContents.StartsWith(@"{\rtf") && filename.EndsWith(".rtf"))
            {
                return new RtfReportBuilder(fileContents);
            }
            else if (filename.EndsWith(".htm") || filename.EndsWith(".html") || filename.EndsWith(".xml"))
            {
                return new XmlReportBuilder(fileContents);
            }

            return new TextReportBuilder(fileContents);
        }

        /// <summary>
        /// Keeps the template text; finalDoc stays null until Build runs, so Result returns null
        /// before that.
        /// </summary>
        protected TextReportBuilder(string fileContents)
        {
            origDoc = fileContents;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Each pass of the while loop removes one $endloop$ and its matching $loop$ and replaces
        /// the enclosed text with a single Loop token. The search looks only inside Literal tokens
        /// and takes the first $endloop$, so an inner block is wrapped before the block around it
        /// and later travels inside the outer loop's token list.
        /// </summary>
        public void Build (AxDataSet ds, IProgressVisualizer progress)
        {
            // The whole template starts as one literal token; later passes split it.
            List<Token> tokens = new List<Token>();
            Token tok = new Token();
            tok.Type = TokenType.Literal;
            tok.Text = origDoc;
            tokens.Add(tok);
            int endloopTok, endloopPos, beginloopTok, beginloopPos;
            string loopTableName;
            string residualTok;
            while (true) 
            {
                // Locate instance of $endloop$ first 
                int firstTok = -1;
                int firstPos = -1;
                // Takes the first literal token containing $endloop$ and cuts the directive out,
                // leaving firstPos where it stood, which is now the end of the loop body.
                for (endloopTok = 0; endloopTok < tokens.Count; endloopTok++)
                {
                    tok = (Token)tokens[endloopTok];
                    if (tok.Type != TokenType.Literal) continue;
                    firstPos = tok.Text.IndexOf("$endloop$");
                    if (firstPos >= 0)
                    {
                        firstTok = endloopTok;
                        tok.Text = tok.Text.Substring(0, firstPos) + tok.Text.Substring(firstPos + "$endloop$".Length);
                        break;
                    }
                }
                // No $endloop$ left means parsing is done.
                if (firstTok == -1) break;

                // Walk backwards through the tokens until we see a $loop$ directive
                beginloopTok = -1;
                beginloopPos = -1;
                loopTableName = "";
                // endloopTok is reused here as the index walking backwards from the token that
                // held $endloop$.
                for (endloopTok = firstTok; endloopTok >= 0; endloopTok--)
                {
                    tok = (Token)tokens[endloopTok];
                    if (tok.Type != TokenType.Literal) continue;
                    // In the $endloop$ token, only a $loop directive before the end position
                    // counts, and LastIndexOf with a start index searches backwards from there;
                    // when firstPos equals the text length, the plain LastIndexOf does the same
                    // search.
                    if (endloopTok == firstTok && firstPos < tok.Text.Length )
                    {
                        beginloopPos = tok.Text.LastIndexOf("$loop ", firstPos);
                    }
                    else
                    {
                        beginloopPos = tok.Text.LastIndexOf("$loop ");
                    }
                    if (beginloopPos >= 0)
                    {
                        // The table name runs to the next '$', so "$loop Orders $" gives "Orders"
                        // after Trim; a "$loop " with no later '$' in the token is passed over and
                        // the walk goes on to earlier tokens.
                        int colonPos = tok.Text.IndexOf('$', beginloopPos+1);
                        if (colonPos > 0)
                        {
                            beginloopTok = endloopTok;
                            loopTableName = tok.Text.Substring(beginloopPos + "$loop ".Length, colonPos - beginloopPos - "$loop ".Length).Trim();
                            tok.Text = tok.Text.Substring(0, beginloopPos) + tok.Text.Substring(colonPos + 1);
                            if (endloopTok != firstTok) break;
                            // With both directives in one token, cutting "$loop T$" shifts the end
                            // position left by its length: with '$loop' at 10 and '$' at 17,
                            // firstPos drops by 17 - 10 + 1 = 8.
                            firstPos -= (colonPos - beginloopPos) + 1;
                            break;
                        }
                    }
                }
                // An $endloop$ with no $loop before it stops parsing; its directive has already
                // been cut from the text.
                if (beginloopTok == -1) break;


                // The hook may move both positions or edit tokens; false stops parsing, so
                // directives not yet handled stay in the output as plain text.
                if ( !adjustLoopPosition(tokens, beginloopTok, ref beginloopPos, firstTok, ref firstPos)) break;

                // Extract the text between the begin and end tokens,
                // and those text are no longer meaningful as a plain text
                // So, make compound token, and reinsert them as a token

                LoopSpec loopSpec = new LoopSpec();
                loopSpec.TableName = loopTableName;

                Token loopTok = new Token();
                loopTok.Type = TokenType.Loop;
                loopTok.LoopSpec = loopSpec;

                residualTok = null;
                // Same-token case: the text before the body stays in place, the body becomes the
                // loop's only literal, and the text after follows the new loop token.
                if (beginloopTok == firstTok)
                {
                    // the begin loop and the end loop directives are in
                    // the same block

                    string s = tokens[beginloopTok].Text;
                    tokens[beginloopTok].Text = s.Substring(0, beginloopPos);

                    string sEnd = s.Substring(firstPos);

                    Token tmp = new Token();
                    tmp.Type = TokenType.Literal;
                    tmp.Text = s.Substring(beginloopPos, firstPos - beginloopPos);
                    loopSpec.Tokens.Add(tmp);

                    tokens.Insert(beginloopTok + 1, loopTok);

                    Token tmp2 = new Token();
                    tmp2.Type = TokenType.Literal;
                    tmp2.Text = sEnd;
                    tokens.Insert(beginloopTok + 2, tmp2);
                }
                else
                {
                    // the begin loop and the end loop directives 
                    // are in different blocks.
                    // there may or may not be other tokens in those loop

                    int startIdx, endIdx;
                    // beginloopPos 0 means the whole begin token is body and is moved in; at or
                    // past its end the body starts at the next token; otherwise the token's tail
                    // becomes the loop's first literal and its head stays outside.
                    if (beginloopPos == 0)
                    {
                        startIdx = beginloopTok;
                    }
                    else if (beginloopPos >= tokens[beginloopTok].Text.Length)
                    {
                        startIdx = beginloopTok + 1;
                    }
                    else
                    {
                        startIdx = beginloopTok + 1;
                        Token tmp = new Token();
                        tmp.Type = TokenType.Literal;
                        tmp.Text = tokens[beginloopTok].Text.Substring(beginloopPos);
                        tokens[beginloopTok].Text = tokens[beginloopTok].Text.Substring(0, beginloopPos);
                        loopSpec.Tokens.Add(tmp);
                    }

                    // Mirror case for the end: at 0 nothing of the end token is inside; at or past
                    // its end the whole token is inside; otherwise its head is held in residualTok
                    // and its tail stays outside.
                    if (firstPos == 0)
                    {
                        endIdx = firstTok;
                    }
                    else if (firstPos >= tokens[firstTok].Text.Length)
                    {
                        endIdx = firstTok + 1;
                    }
                    else
                    {
                        endIdx = firstTok;
                        residualTok = tokens[firstTok].Text.Substring(0,firstPos);
                        tokens[firstTok].Text = tokens[firstTok].Text.Substring(firstPos);
                    }

                    // Place all the enclosed tokens into this new construct
                    for (int i = startIdx; i < endIdx; i++)
                    {
                        loopSpec.Tokens.Add(tokens[i]);
                    }
                    tokens.RemoveRange(startIdx, endIdx - startIdx);
                    tokens.Insert(startIdx, loopTok);
                }
                // The head of the end token goes last, so the body keeps its original text order.
                if (residualTok != null)
                {
                    Token tmp = new Token();
                    tmp.Type = TokenType.Literal;
                    tmp.Text = residualTok;
                    loopSpec.Tokens.Add(tmp);
                }
            }
            // Only top-level loops are bound here, with no parent table; initData recurses into
            // nested ones. Binding must finish before rendering, since processLoop uses the Table,
            // Relation and field tokens that initData sets.
            foreach (Token tok1 in tokens)
            {
                if (tok1.Type == TokenType.Loop)
                {
                    initData(tok1.LoopSpec, ds, null);
                }
            }
            StringBuilder sb = new StringBuilder();
            foreach (Token tok1 in tokens)
            {
                if (tok1.Type == TokenType.Literal)
                {
                    sb.Append(tok1.Text);
                }
                else if (tok1.Type == TokenType.Loop)
                {
                    // Only top-level loops receive progress; nested loops are rendered without it.
                    processLoop(tok1.LoopSpec, ds, null, progress, sb);
                }
            }
            finalDoc = sb.ToString();
        }

        public string Result
        {
            get { return finalDoc; }
        }

        /// <summary>
        /// Writes Result through a StreamWriter opened on the path, which replaces any existing
        /// content.
        /// </summary>
        public void SaveAs(string filename)
        {
            StreamWriter sw = new StreamWriter(filename);
            sw.Write(Result);
            sw.Close();
        }

        #endregion

        #region Protected/private methods

        /// <summary>
        /// Called once per directive pair, after both directives are cut, with the body's start and
        /// end positions in their tokens; the base builder accepts them unchanged.
        /// </summary>
        protected virtual bool adjustLoopPosition(List<Token> tokens,
            // speciefi position of $loop$ token
            int beginloopTok, ref int beginloopPos, 
            // specifies the position of $endloop$ token
            int endloopTok, ref int endloopPos)
        {
            return true;
        }

        /// <summary>
        /// Throws if the table name is not in the data set. A nested loop takes the last child
        /// relation of parentTable whose child table is this loop's table; if none matches,
        /// Relation stays null and processLoop emits every current row of the table for each parent
        /// row.
        /// </summary>
        protected void initData(LoopSpec loop, AxDataSet ds, AxDataTable parentTable)
        {
            loop.Table = (AxDataTable)ds.Tables[loop.TableName];

            if (loop.Table == null)
            {
                throw new Exception("Cannot find table " + loop.TableName);
            }
            if (parentTable != null)
            {
                foreach (DataRelation rel in parentTable.ChildRelations)
                {
                    if (object.ReferenceEquals(rel.ChildTable, loop.Table))
                        loop.Relation = rel;
                }
            }
            // Locate fields
            for (int i=0; i<loop.Tokens.Count; i++)
            {
                if (loop.Tokens[i].Type != TokenType.Literal) continue;

                int fromPos = 0;
                int p1 = -1, p2 = -1;
                DataColumn c = null;
                string t = loop.Tokens[i].Text;
                while (fromPos < t.Length)
                {
                    p1 = t.IndexOf('#', fromPos);
                    p2 = t.IndexOf('#', p1 + 1);
                    if (p1 < 0 || p2 < 0) break;
                    string colName = t.Substring(p1 + 1, p2 - p1 - 1).Trim();
                    c = loop.Table.Columns[colName];
                    if (c != null) break;
                    // After a pair that names no column, the search restarts at its closing '#',
                    // so that '#' can open the next pair: in "#x#Name#", "x" fails and "#Name#" is
                    // tried next. Unmatched text, including its '#' signs, stays literal.
                    fromPos = p2;
                }
                if (c != null)
                {
                    // now, split the token into three
                    string first = t.Substring(0, p1);
                    string third = t.Substring(p2 + 1);

                    loop.Tokens[i].Text = first;

                    Token t1 = new Token();
                    t1.Type = TokenType.Field;
                    t1.Column = c;
                    t1.Text = c.ColumnName;
                    loop.Tokens.Insert(i + 1, t1);

                    Token t2 = new Token();
                    t2.Type = TokenType.Literal;
                    t2.Text = third;
                    loop.Tokens.Insert(i + 2, t2);
                }
            }



            // Remove empty tokens
            for (int i=loop.Tokens.Count-1; i>=0; i--)
            {
                Token t = loop.Tokens[i];
                if (t.Type == TokenType.Literal && t.Text.Length == 0)
                {
                    loop.Tokens.RemoveAt(i);
                }
            }

            // Locate nested loops, and initialize them
            foreach (Token t in loop.Tokens)
            {
                if (t.Type == TokenType.Loop)
                {
                    initData(t.LoopSpec, ds, loop.Table);
                }
            }
        }

        /// <summary>
        /// Without a relation, takes the table's current rows in DefaultSortOrder; with one, clears
        /// ValueFilters and asks for the rows related to parentRow, trusting the count returned
        /// rather than the array length. Each row writes the loop's tokens in order and recurses
        /// with itself as parent row for nested loops.
        /// </summary>
        protected void processLoop(LoopSpec loop, AxDataSet ds, DataRow parentRow, IProgressVisualizer progress, StringBuilder output)
        {
            DataRow[] rows;
            int rowCount;
            if (loop.Relation == null)
            {
                rows = loop.Table.Select(null, 
                    loop.Table.DefaultSortOrder, DataViewRowState.CurrentRows);

                rowCount = rows.Length;
            }
            else
            {
                loop.Table.ValueFilters = null;
                rows = loop.Table.SelectUsingValueFilters(
                    parentRow, loop.Relation, out rowCount);
            }
            for (int i=0; i<rowCount; i++)
            {
                DataRow row = rows[i];
                if (progress != null)
                {
                    // Reports at rows 1, 51, 101 and so on, as a fraction of rowCount; row 51 of
                    // 200 reports 0.255.
                    if ((i % 50) == 1)
                    {
                        progress.ShowProgress(((double)i) / rowCount, loop.TableName, null);
                    }
                }

                foreach (Token t in loop.Tokens)
                {
                    if (t.Type == TokenType.Literal)
                    {
                        output.Append(t.Text);
                    }
                    else if (t.Type == TokenType.Field)
                    {
                        output.Append(rowColumnText(t.Column, row));
                    }
                    else if (t.Type == TokenType.Loop)
                    {
                        processLoop(t.LoopSpec, ds, row, null, output);
                    }
                }
            }
        }

        /// <summary>
        /// Text written for one field value; subclasses override it to escape values for their
        /// format.
        /// </summary>
        protected virtual string rowColumnText(DataColumn col, DataRow row)
        {
            return row[col].ToString();
        }
        #endregion

        #region Protected types

        /// <summary>
        /// TableName comes from the directive; Table and Relation are filled by initData; Tokens
        /// holds the loop body in output order.
        /// </summary>
        protected class LoopSpec
        {
            public string TableName;
            public AxDataTable Table;
            public DataRelation Relation;
            public List<Token> Tokens = new List<Token>();
        }

        /// <summary>
        /// Literal tokens use Text, Field tokens use Column (Text holds its name), and Loop tokens
        /// use LoopSpec.
        /// </summary>
        protected class Token
        {
            public TokenType Type;
            public string Text;
            public LoopSpec LoopSpec;
            public DataColumn Column;
        }

        protected enum TokenType { Literal, Loop, Field };
        #endregion
    }

    /// <summary>
    /// Keeps RTF brace groups intact when a loop body is repeated.
    /// </summary>
    public class RtfReportBuilder : TextReportBuilder
    {

        #region Constructor
        public RtfReportBuilder(string fileContents)
            : base(fileContents)
        {
        }
        #endregion

        #region Protected methods


        /// <summary>
        /// Throws unless the tokens strictly between the two directive tokens hold as many
        /// unescaped '{' as '}'. Then counts the body's unmatched braces: unclosedClose is '{'
        /// opened but not closed in the body, and unclosedOpen is '}' that close groups opened
        /// before it.
        /// </summary>
        protected override bool adjustLoopPosition(List<Token> tokens, int beginloopTok, ref int beginloopPos, int endloopTok, ref int endloopPos)
        {
            int beginloopOpen = 0;
            int beginloopClose = 0;

            // Check the free-floating brackset in between


            for (int i=beginloopTok+1; i<endloopTok; i++)
            {
                if (tokens[i].Type != TokenType.Literal)
                    continue;

                beginloopOpen += countBrackets(tokens[i].Text, '{');
                beginloopClose += countBrackets(tokens[i].Text, '}');
            }
            if (beginloopOpen != beginloopClose)
            {
                throw new Exception("Internal error H284");
            }

            // Check the begin loop directive
            int unclosedOpen=0, unclosedClose=0;
            string beginloop = tokens[beginloopTok].Text;
            string endloop = tokens[endloopTok].Text;

            if (endloopTok == beginloopTok)
            {
                string t = endloop.Substring(beginloopPos, endloopPos - beginloopPos);
                countUnclosedBrackets(t, out unclosedOpen, out unclosedClose);
            }
            else
            {
                string beginloopFrag = beginloop.Substring(beginloopPos);
                string endloopFrag = endloop.Substring(0, endloopPos);
                string t = beginloopFrag + endloopFrag;
                countUnclosedBrackets(t, out unclosedOpen, out unclosedClose);
            }
            // For n unclosed groups, inserts n '}' followed by n '{' at the end position; for n =
            // 2 that is "}}{{". Moving endloopPos by n puts the closers inside the body and the
            // reopeners after it, so each repetition closes its groups and the text after the loop
            // still finds them open.
            if (unclosedClose > 0)
            {
                string missing = "";
                for (int i = 0; i < unclosedClose; i++)
                    missing = @"}" + missing + "{";
                endloop = endloop.Substring(0, endloopPos) + missing + endloop.Substring(endloopPos);
                tokens[endloopTok].Text = endloop;
                endloopPos += unclosedClose;
                unclosedClose = 0;
            }

            // Moves the body start backwards in the begin token until the '{' matching each stray
            // '}' is included, counting further braces met on the way. A character preceded by a
            // backslash is skipped together with it. Reaching the token start returns false, which
            // ends parsing in Build.
            while (unclosedOpen > 0)
            {
                // If anything unbalanced is found, then we need to expand the beginloop token..
                if (--beginloopPos <= 0) return false;

                if (beginloop[beginloopPos - 1] == '\\')
                {
                    beginloopPos--;
                    continue;
                }

                else if (beginloop[beginloopPos] == '}')
                {
                    unclosedOpen++;
                    continue;
                }
                else if (beginloop[beginloopPos] == '{')
                {
                    unclosedOpen--;
                    continue;
                }
            }
            return true;
        }

        /// <summary>
        /// Skips the character after each backslash, so escaped \{, \} and \\ are not counted.
        /// </summary>
        private int countBrackets (string s, char bracket)
        {
            int n = 0;
            for (int i=0; i<s.Length; i++)
            {
                if (s[i] == '\\' && i < s.Length - 1)
                    i++;
                else if (s[i] == bracket)
                    n++;
            }
            return n;
        }

        /// <summary>
        /// Scans left to right with the same escape rule: each '{' raises numToAppend, and a '}'
        /// cancels an open one or, if none is open, raises numToPrepend; "}a{{b}" gives prepend 1
        /// and append 1.
        /// </summary>
        private void countUnclosedBrackets(string s, out int numToPrepend, out int numToAppend)
        {
            numToPrepend = numToAppend = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i < s.Length - 1)
                    i++;
                else if (s[i] == '{')
                {
                    numToAppend++;
                }
                else if (s[i] == '}')
                {
                    if (numToAppend > 0)
                        numToAppend--;
                    else
                        numToPrepend++;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Field values are HTML-encoded, so characters such as &lt; and &amp; in data are written as
    /// entities; template text is emitted unchanged.
    /// </summary>
    public class XmlReportBuilder : TextReportBuilder
    {
        #region Constructor

        public XmlReportBuilder(string fileContents)
            : base(fileContents)
        {
        }

        protected override string rowColumnText(DataColumn col, DataRow row)
        {
            return HttpUtility.HtmlEncode(row[col].ToString());
        }

        #endregion
    }
}

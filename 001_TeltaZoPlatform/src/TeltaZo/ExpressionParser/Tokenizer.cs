namespace TeltaZo.ExpressionParser
{
    using System;
    using System.Collections.Generic;
    using Platform;
    using SubdivisionLibrary;
    using IwGeometry;
    using System.Globalization;

    /// <summary>
    /// Helper class for Expressions that is used to parse user input
    /// into Tokens so various Parser Nodes can be created.
    /// </summary>
    public class Tokenizer
    {
        private int m_currentTokenIndex = 0;
        private int m_maxTokenIndex = 0;
        private String m_currentTokenValue = String.Empty;
        private String[] m_splitBuffer;
        private IwUnits m_docUnits;
        private int m_sigFigs;
        private bool m_wasParsed = false;
        private double m_evalValue = 0.0;
        private double m_evalValueNoUnits = 0.0;
        private bool m_executionError = false;

        /// <summary>
        /// Gets/Sets the current token being processed when the expression is being parsed or evaluated.
        /// </summary>
        public Token CurrentToken { get; private set; }

        /// <summary>
        /// Gets/Sets the index of the next Token that will be processed when the expression is being
        /// parsed or evaluated.
        /// </summary>
        public int LookAheadIndex { get; private set; }

        // Expressions can have different types of Tokens depending on where they are being used
        // (i.e. Bounding Box, Draft Angles, Face Properties, etc.)
        /// <summary>
        /// Gets/Sets the acceptable Tokens that this Tokenizer will try to process for parsing or evaluating
        /// the current expression.
        /// </summary>
        /// <remarks>
        /// The default is to use any Token supported by this Tokenizer.
        /// </remarks>
        public Token AcceptedTokens = Token.Angstrom | Token.Centimeter | Token.Feet | Token.Inches | Token.Meter
            | Token.Uin | Token.Micron | Token.Mils | Token.Millimeter | Token.Nanometer | Token.Angle | Token.Percent
            | Token.Sin | Token.Cos | Token.Tan | Token.Sec | Token.CoSec | Token.CoTan | Token.ArcSin | Token.ArcCos
            | Token.Atn | Token.ArcSec | Token.ArcCoTan | Token.Abs | Token.Exp | Token.Log | Token.Sqr | Token.Int | Token.Sgn;

        private string m_buffer = "";
        // Indices of the buffer that may produce errors
        public IwTArray<int> ErrorIndices = new IwTArray<int>();
        public Dictionary<int, Token> ParenIndices = new Dictionary<int, Token>();
        // Full character ranges for the various tokens that comprise the entire buffer
        // (i.e. no whitespaces)
        public IwTArray<IwExtent1d> TokenRanges = new IwTArray<IwExtent1d>();
        private ParserExpression m_expression = new ParserExpression();
        private bool m_rangesNeedUpdate = true;
        private bool m_evalWithUnits = true;

        /// <summary>
        /// Creates an instance of the Tokenizer class.
        /// </summary>
        public Tokenizer()
        {
            m_buffer = "";
            CurrentToken = Token.End;
        }

        /// <summary>
        /// Initializes the Tokenizer with the contents of the user entry buffer from the UI code.
        /// </summary>
        public void LoadBuffer(string buffer)
        {
            // The significant figures reported by the context are replaced with 15, so every unit
            // conversion below uses 15 regardless of the document setting.
            GlobalFramework.UICallback.GetContextUnits(ref m_docUnits, ref m_sigFigs);
            m_sigFigs = 15;
            // Lower-casing makes unit and function names case-insensitive, so "MM" and "Sin" match
            // the same tables as "mm" and "sin".
            m_buffer = buffer.ToLower();
            // Both indices start at -1 so the first MoveToNextToken call advances to index 0.
            m_maxTokenIndex = -1;
            m_currentTokenIndex = -1;
            ErrorIndices.ReSet();
            ParenIndices.Clear();
            m_wasParsed = false;
            m_rangesNeedUpdate = true;
            // An empty buffer leaves CurrentToken at End and m_wasParsed false, so
            // EvaluateExpression reports an error for it.
            CurrentToken = Token.End;

            if (buffer.Length > 0)
            {
                SplitBuffer();

                if (m_splitBuffer.Length > 0)
                {
                    // The first token is classified before parsing so the root node can read
                    // CurrentToken without calling MoveToNextToken first.
                    CurrentToken = GetTokenType(m_splitBuffer[0]);

                    // A fresh expression is built on each load so nodes from the previous input
                    // are never reused.
                    m_expression = new ParserExpression();
                    m_expression.Parse(this, true);
                    m_wasParsed = true; // there's still information even if we couldn't fully parse
                }
            }
        }

        /// <summary>
        /// Using the root ExpressionNode, the actual expression will be evaluated.
        /// </summary>
        public double EvaluateExpression(out bool executionError, bool onlyEvalWithoutUnits = false)
        {
            // Without a successful parse there is no tree to walk; the caller gets an error flag
            // and -1.0.
            if (m_wasParsed)
            {
                // Cleared before evaluation because nodes may call FlagExecutionError while
                // evaluating, and that flag must belong to this run only.
                m_executionError = false;
                try
                {
                    // The with-units pass runs first; the unitless pass always runs after it, so
                    // m_evalWithUnits is false when this method returns.
                    if (!onlyEvalWithoutUnits)
                    {
                        m_evalWithUnits = true;
                        m_evalValue = m_expression.Evaluate(this);
                    }
                    m_evalWithUnits = false;
                    m_evalValueNoUnits = m_expression.Evaluate(this);

                    if (onlyEvalWithoutUnits)
                    {
                        // When only the unitless pass is requested, both stored results hold the
                        // same value.
                        m_evalValue = m_evalValueNoUnits;
                    }
                }
                catch (Exception)
                {
                    // Any exception thrown while evaluating turns into an error flag; m_evalValue
                    // then keeps whatever was stored last, possibly from an earlier call.
                    m_executionError = true;
                }

                executionError = m_executionError;
                return m_evalValue;
            }

            executionError = true;
            return -1.0;
        }

        /// <summary>
        /// Returns the value that was last evaluated by the EvalDialog.
        /// </summary>
        public double GetLastEvaluatedValue()
        {
            return m_evalValue;
        }

        /// <summary>
        /// Returns the value that was last evaluated by the EvalDialog without the units.
        /// </summary>
        public double GetLastEvaluatedValueWithoutUnits()
        {
            return m_evalValueNoUnits;
        }

        /// <summary>
        /// Returns the string for the units that are in the document (i.e. inches, meters, etc.).
        /// </summary>
        public string GetExpressionUnits()
        {
            // The leading space lets the label be appended directly after a number.
            string result = " " + Platform.Global.GetUnitLabel(m_docUnits);

            return result;
        }

        /// <summary>
        /// In order to represent the buffer as a series of Tokens, all the blank spaces need to be removed.
        /// </summary>
        private void SplitBuffer()
        {
            // Splitting on spaces only means tabs and other whitespace go through the character
            // loop and become single-character tokens.
            String[] splitBuffer = m_buffer.Split(' ');
            int bufferLength = splitBuffer.Length;
            // This array is replaced below whenever any token is found, so its length does not
            // match the token count.
            m_splitBuffer = new string[bufferLength];
            IwTArray<String> charBuffer = new IwTArray<String>();
            for (int i = 0; i < bufferLength; i++)
            {
                String substring = splitBuffer[i];
                String numBuffer = String.Empty;
                String numString = String.Empty;
                // need to peel out each character of the string that doesn't have a whitespace
                for (int j = 0; j < substring.Length; j++)
                {
                    char currentChar = substring[j];

                    // for numbers
                    if (Char.IsDigit(currentChar) || currentChar == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0])
                    {
                        // A digit ends a pending word, so "5mm" splits into "5" and "mm", and
                        // "sin30" into "sin" and "30".
                        if (numBuffer != String.Empty)
                        {
                            charBuffer.Add(numBuffer);
                            numBuffer = String.Empty;
                        }

                        numString += currentChar.ToString();
                        continue;
                    }
                    else
                    {
                        if (numString != String.Empty)
                        {
                            charBuffer.Add(numString);
                            numString = String.Empty;
                        }
                    }

                    // for letters
                    if (Char.IsLetter(currentChar))
                    {
                        numBuffer += currentChar.ToString();
                    }
                    else
                    {
                        if (numBuffer != String.Empty)
                        {
                            charBuffer.Add(numBuffer);
                            numBuffer = String.Empty;
                        }

                        // for operators
                        charBuffer.Add(currentChar.ToString());
                    }
                }

                // Flushes a number or word still pending at the end of a space-separated piece, so
                // the next piece always starts a new token.
                if (numString != String.Empty)
                {
                    charBuffer.Add(numString);
                }

                if (numBuffer != String.Empty)
                {
                    charBuffer.Add(numBuffer);
                }
            }

            if (charBuffer.Size > 0)
            {
                // When charBuffer is empty, m_splitBuffer keeps the empty strings from the Split
                // call; MoveToNextToken and LookAhead skip empty entries.
                m_splitBuffer = charBuffer.CreateArrayCopy();
            }

            // An empty buffer gives -1, so the first advance returns End.
            m_maxTokenIndex = charBuffer.Size - 1;
        }

        /// <summary>
        /// Maps each token back to its character span in m_buffer so the UI can highlight the text
        /// in error. Runs only once per loaded buffer.
        /// </summary>
        private void UpdateTokenIndices()
        {
            if (m_rangesNeedUpdate)
            {
                TokenRanges.Clear();
                int splitBuffLength = m_splitBuffer.Length;
                int min = 0;
                int max = 0;
                String buff = m_buffer;
                // find full character ranges for all the tokens in the full buffer
                for (int i = 0; i < splitBuffLength; i++)
                {
                    String token = m_splitBuffer[i];

                    // Each search starts just past the end of the previous token, so repeated
                    // tokens map to their own spans. For "2 + 2": "2" gets [0,1], "+" gets [2,3],
                    // and the second "2" gets [4,5].
                    min = max + buff.IndexOf(token);
                    max = min + token.Length;
                    buff = m_buffer.Substring(max);

                    TokenRanges.Add(new IwExtent1d(min, max));
                }

                m_rangesNeedUpdate = false;
            }
        }

        /// <summary>
        /// Retrieves the next Token in the processed input buffer.
        /// </summary>
        /// <returns>
        /// The type of the next Token.
        /// </returns>
        public Token MoveToNextToken()
        {
            m_currentTokenValue = String.Empty;
            while (m_currentTokenValue == String.Empty)
            {
                // Empty entries are skipped here, so only non-empty strings are ever classified.
                ++m_currentTokenIndex;
                if (m_currentTokenIndex > m_maxTokenIndex)
                {
                    CurrentToken = Token.End;
                    return CurrentToken;
                }

                m_currentTokenValue = m_splitBuffer[m_currentTokenIndex];
            }
            
            CurrentToken = GetTokenType(m_currentTokenValue);
            return CurrentToken;
        }

        /// <summary>
        /// Looks ahead at the next Token available. This doesn't alter what the CurrentToken or the
        /// CurrentIndex values are. It just peeks at what the next token would be.
        /// </summary>
        /// <returns>
        /// A value representing the type of the next Token.
        /// </returns>
        public Token LookAhead()
        {
            String nextToken = String.Empty;
            // The lookahead starts from the current index and never changes it, so repeated calls
            // return the same token.
            LookAheadIndex = m_currentTokenIndex;
            while (nextToken == String.Empty)
            {
                ++LookAheadIndex;
                if (LookAheadIndex > m_maxTokenIndex)
                {
                    return Token.End;
                }

                nextToken = m_splitBuffer[LookAheadIndex];
            }

            return GetTokenType(nextToken);
        }

        /// <summary>
        /// Attempts to parse the token string as a double value.
        /// </summary>
        /// <returns>
        /// If successful, returns the double value of the token. If the value wasn't able
        /// to be parsed, it return zero.
        /// </returns>
        public double GetDoubleVal()
        {
            double val = 0.0;
            // The parse uses the current culture, matching the separator check in SplitBuffer. A
            // failed parse gives 0.0.
            Double.TryParse(m_currentTokenValue, out val);

            return val;
        }

        /// <summary>
        /// Call this method if the current token isn't valid for the given parse node.
        /// </summary>
        public void FlagParseError(int index = -1)
        {
            UpdateTokenIndices();
            if (index < 0)
            {
                // The index is clamped to 0 so an error flagged before the first advance marks the
                // first token.
                index = Math.Max(0, m_currentTokenIndex);
            }

            ErrorIndices.Add(index);
        }

        /// <summary>
        /// Called from within a ExpressionNode to flag the next token in the buffer as an error.
        /// </summary>
        public void FlagNextTokenParseError()
        {
            // UpdateTokenIndices is not called here, so TokenRanges is only ready if another flag
            // method has already run for this buffer.
            int index = Math.Max(0, m_currentTokenIndex + 1);
            ErrorIndices.Add(index);
        }

        /// <summary>
        /// Called from within a ExpressionNode to flag the next character in the buffer as an error.
        /// </summary>
        public void FlagNextCharacterParseError(int index = -1)
        {
            UpdateTokenIndices();
            if (index < 0)
            {
                index = Math.Max(0, m_currentTokenIndex);
            }

            // A one-character range is added right after the last token's range so the UI can mark
            // a position where text is missing, such as an absent closing paren. TokenRanges must
            // not be empty when this runs.
            IwExtent1d currRange = TokenRanges.GetLast();
            IwExtent1d newRange = new IwExtent1d(currRange.Max, currRange.Max + 1);
            TokenRanges.Add(newRange);
            // The flagged index is one past the given token, which lines up with the newly added
            // range only when the given token is the last one.
            ErrorIndices.Add(index + 1);
        }

        /// <summary>
        /// Called from within a ExpressionNode to flag all remaining tokens from the current index as an error.
        /// </summary>
        public void FlagRemainingParseError()
        {
            UpdateTokenIndices();
            int index = Math.Max(0, m_currentTokenIndex);
            int splitLength = m_splitBuffer.Length;
            // Every token from the current one to the end is flagged, including the current token
            // itself.
            for (int i = index; i < splitLength; i++)
            {
                ErrorIndices.Add(i);
            }
        }

        /// <summary>
        /// Flags the expression as being un-evaluateable.
        /// </summary>
        public void FlagExecutionError()
        {
            m_executionError = true;
        }

        /// <summary>
        /// Records where a paren would have to be inserted. A later call for the same index
        /// replaces the earlier paren.
        /// </summary>
        public void FlagParenInsertion(Token paren, int index = -1)
        {
            UpdateTokenIndices();
            if (index < 0)
            {
                index = Math.Max(0, m_currentTokenIndex);
            }

            if (!ParenIndices.ContainsKey(index))
            {
                ParenIndices.Add(index, paren);
            }
            else
            {
                ParenIndices[index] = paren;
            }
        }

        /// <summary>
        /// Checks the Tokenizer that it doesn't contain errors and is evaluatable.
        /// </summary>
        /// <returns>
        /// If the expression doesn't contain any errors that can cause it to be un-evaluatable,
        /// true is returned. However, this doesn't mean that IsValidExpression will return true
        /// because some evaluations are still currently flagged to be able to be evaluated. As
        /// an example, consider the case where we have something like /0 in the km units (i.e.,
        /// 5km/0). In this case, we can't evaluate the expression because it will result in a
        /// division by zero error. However, it's something that will most like be evaluatable
        /// as soon as the user corrects the error. As a result, we continue to allow the user
        /// to evaluate the expression so as not to annoy the user by having to enter the entire
        /// expression just to correct the 0 value at the end. Also, if we disallow the evaluation,
        /// the expression will not be added to the text box. Another example to think about is
        /// a situation where the user has an empty set of parens. The same philosophy has been
        /// applied here as well since the user can always come back and fix it later on.
        /// </returns>
        public bool IsValidExpression()
        {
            // Only parse errors count here; execution errors such as division by zero do not make
            // the expression invalid.
            return (ErrorIndices.Size == 0);
        }

        /// <summary>
        /// Returns the indicies of the tokens within the current parsed expression that are considered
        /// to be error tokens.
        /// </summary>
        /// <returns>
        /// An array of integers representing the indices of the Tokens that are considered to be in error.
        /// </returns>
        public IwTArray<int> GetErrorIndices()
        {
            return ErrorIndices;
        }

        /// <summary>
        /// Temporary method that does a simple String comparison on the match of the input token in
        /// order to determine what type of token it is.
        /// </summary>
        private Token GetTokenType(String token)
        {
            // Single operator characters are checked first; anything not an operator, number, unit
            // or function becomes Error.
            if (token == "(")
            {
                return Token.LeftParen;
            }

            if (token == ")")
            {
                return Token.RightParen;
            }

            if (token == "+")
            {
                return Token.Plus;
            }

            if (token == "-")
            {
                return Token.Minus;
            }

            if (token == "/")
            {
                return Token.Divide;
            }

            if (token == "*")
            {
                return Token.Multiply;
            }

            Token retVal = GetNumberToken(token);
            if (retVal != Token.Unknown)
            {
                return retVal;
            }

            // Unit and function names are only recognized when at least one flag of that group is
            // in AcceptedTokens.
            if ((AcceptedTokens & Token.Units) != 0)
            {
                retVal = GetUnitToken(token);

                if (retVal != Token.Unknown)
                {
                    return retVal;
                }
            }

            if ((AcceptedTokens & Token.Functions) != 0)
            {
                retVal = GetFunctionToken(token);
                if (retVal != Token.Unknown)
                {
                    return retVal;
                }
            }

            return Token.Error;
        }
        /// <summary>
        /// We need to check the first and second characters of the token when checking for whether
        /// it's a number or not. If the first character is a . then we need to look ahead at the
        /// second character to see if it is a number in order to decide whether this is a number
        /// or not.
        /// </summary>
        /// <param name="token">
        /// The token string being processed.
        /// </param>
        /// <returns>
        /// Returns Token.Number or Token.Unknown.
        /// </returns>
        private Token GetNumberToken(String token)
        {
            if (token.Length > 0)
            {
                // A token that starts with a digit is always a number, because SplitBuffer keeps
                // digits and letters in separate tokens.
                if (Char.IsDigit(token[0]))
                {
                    return Token.Number;
                }
                else if ((token[0] == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]) && (token.Length > 1))
                {
                    if (Char.IsDigit(token[1]))
                    {
                        return Token.Number;
                    }
                }
            }

            return Token.Unknown;
        }

        /// <summary>
        /// Compares the input token with the available units that are supported.
        /// </summary>
        /// <returns>
        /// A Token representing the recognized unit; otherwise, Token.Unknown.
        /// </returns>
        private Token GetUnitToken(String token)
        {
            if (token == "m")
            {
                return Token.Meter;
            }

            if (token == "mm")
            {
                return Token.Millimeter;
            }

            if (token == "cm")
            {
                return Token.Centimeter;
            }

            // A lone "a" is read as angstrom.
            if (token == "a")
            {
                return Token.Angstrom;
            }

            if (token == "ft")
            {
                return Token.Feet;
            }

            if (token == "in")
            {
                return Token.Inches;
            }

            if (token == "uin")
            {
                return Token.Uin;
            }

            if (token == "um")
            {
                return Token.Micron;
            }

            if (token == "mil")
            {
                return Token.Mils;
            }

            if (token == "nm")
            {
                return Token.Nanometer;
            }

            if (token == "%")
            {
                return Token.Percent;
            }

            if (token == "°")
            {
                return Token.Angle;
            }

            return Token.Unknown;
        }

        /// <summary>
        /// Compares the input token with the available supported functions.
        /// </summary>
        /// <returns>
        /// A Token representing the recognized function token; otherwise, Token.Unknown.
        /// </returns>
        private Token GetFunctionToken(String token)
        {
            if (token == "sin")
            {
                return Token.Sin;
            }

            if (token == "cos")
            {
                return Token.Cos;
            }

            if (token == "tan")
            {
                return Token.Tan;
            }

            if (token == "sec")
            {
                return Token.Sec;
            }

            if (token == "cosec")
            {
                return Token.CoSec;
            }

            if (token == "cotan")
            {
                return Token.CoTan;
            }

            if (token == "arcsin")
            {
                return Token.ArcSin;
            }

            if (token == "arccos")
            {
                return Token.ArcCos;
            }

            if (token == "atn")
            {
                return Token.Atn;
            }

            if (token == "arcsec")
            {
                return Token.ArcSec;
            }

            if (token == "arccotan")
            {
                return Token.ArcCoTan;
            }

            if (token == "abs")
            {
                return Token.Abs;
            }

            if (token == "exp")
            {
                return Token.Exp;
            }

            if (token == "log")
            {
                return Token.Log;
            }

            if (token == "sqr")
            {
                return Token.Sqr;
            }

            if (token == "int")
            {
                return Token.Int;
            }

            if (token == "sgn")
            {
                return Token.Sgn;
            }

            return Token.Unknown;
        }

        /// <summary>
        /// Converts the provided value to the units in the document instead of the other units that
        /// the value is being represented in.
        /// </summary>
        public double ConvertToDocumentUnits(double val, Token currentUnit)
        {
            // In the unitless pass, values stay as typed and no conversion is done.
            if (!m_evalWithUnits)
            {
                return val;
            }

            IwUnits unit;
            switch (currentUnit)
            {
                case Token.Angstrom:
                    unit = IwUnits.iw_ANGSTROM;
                    break;
                case Token.Centimeter:
                    unit = IwUnits.iw_CENTIMETER;
                    break;
                case Token.Millimeter:
                    unit = IwUnits.iw_MILLIMETER;
                    break;
                case Token.Feet:
                    unit = IwUnits.iw_FOOT;
                    break;
                case Token.Inches:
                    unit = IwUnits.iw_INCH;
                    break;
                case Token.Meter:
                    unit = IwUnits.iw_METER;
                    break;
                case Token.Micron:
                    unit = IwUnits.iw_MICRON;
                    break;
                case Token.Mils:
                    unit = IwUnits.iw_MIL;
                    break;
                case Token.Nanometer:
                    unit = IwUnits.iw_NANOMETER;
                    break;
                case Token.Uin:
                    unit = IwUnits.iw_MICROINCH;
                    break;
                // Percent, angle and any other token are returned unchanged.
                default:
                    return val;
            }

            // Every conversion goes through meters. For example, 1 in gives 0.0254 m, which is
            // 25.4 in a millimeter document.
            double meterVal = Platform.Global.ConvertToMeters(val, unit, m_sigFigs);
            double docVal = Platform.Global.ConvertFromMeters(meterVal, m_docUnits, m_sigFigs);

            return docVal;
        }

        /// <summary>
        /// Given an input function, val is passed to that function and then return back to the user.
        /// </summary>
        /// <returns>
        /// The value after the function has been executed on it; otherwise, val if a function isn't supported.
        /// </returns>
        public double ExecuteFunction(double val, Token function)
        {
            double radianVal;
            switch (function)
            {
                // Regular Trig Functions
                case Token.Sin:
                    // Trigonometric functions take their argument in degrees, so sin(30) gives
                    // 0.5.
                    radianVal = IwMath.DegreesToRadians(val);
                    return Math.Sin(radianVal);

                case Token.Cos:
                    radianVal = IwMath.DegreesToRadians(val);
                    return Math.Cos(radianVal);

                case Token.Tan:
                    radianVal = IwMath.DegreesToRadians(val);
                    return Math.Tan(radianVal);

                case Token.Sec:
                    {
                        radianVal = IwMath.DegreesToRadians(val);
                        double cos = Math.Cos(radianVal);
                        if (IwMath.IsZero(cos))
                        {
                            // The error is flagged but the division still runs, giving infinity or
                            // a very large value, and the result is still returned.
                            FlagExecutionError();
                        }
                        return 1.0 / cos;
                    }

                case Token.CoSec:
                    {
                        radianVal = IwMath.DegreesToRadians(val);
                        double sin = Math.Sin(radianVal);
                        if (IwMath.IsZero(sin))
                        {
                            FlagExecutionError();
                        }
                        return 1.0 / sin;
                    }

                case Token.CoTan:
                    {
                        radianVal = IwMath.DegreesToRadians(val);
                        double tan = Math.Tan(radianVal);
                        if (IwMath.IsZero(tan))
                        {
                            FlagExecutionError();
                        }
                        return 1 / tan;
                    }

                // Inverse Trig Functions
                case Token.ArcSin:
                    // The inverse functions take a plain ratio as input and return their result
                    // in degrees.
                    return IwMath.RadiansToDegrees(IwMath.ArcSine(val));

                case Token.ArcCos:
                    return IwMath.RadiansToDegrees(IwMath.ArcCosine(val));

                case Token.Atn:
                    return IwMath.RadiansToDegrees(Math.Atan(val));

                case Token.ArcSec:
                    if (IwMath.IsZero(val))
                    {
                        FlagExecutionError();
                    }
                    return IwMath.RadiansToDegrees(IwMath.ArcCosine(1.0 / val));

                case Token.ArcCoTan:
                {
                    // Two times atan(1) equals pi/2, so this computes arccot(x) as pi/2 - atan(x).
                    double lhs = 2.0 * Math.Atan(1.0); // should be equal to PI/2
                    double rhs = Math.Atan(val);
                    double answer = lhs - rhs;

                    return IwMath.RadiansToDegrees(answer);
                }

                // misc functions
                case Token.Abs:
                    return Math.Abs(val);

                case Token.Exp:
                    return Math.Exp(val);

                case Token.Log:
                    return Math.Log(val);

                case Token.Sqr:
                    return Math.Sqrt(val);

                case Token.Int:
                    // Casting to int truncates toward zero, so int(-2.7) gives -2.
                    return (int)val;

                case Token.Sgn:
                    {
                        if (val < 0.0)
                        {
                            return -1.0;
                        }
                        else if (val > 0.0)
                        {
                            return 1.0;
                        }

                        // A zero argument returns 0 and also marks the expression as
                        // unevaluatable.
                        FlagExecutionError();
                        return 0.0;
                    }
            }

            return val;
        }
    }
}

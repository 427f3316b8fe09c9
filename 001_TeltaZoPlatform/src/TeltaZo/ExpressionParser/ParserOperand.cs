namespace TeltaZo.ExpressionParser
{
    /// <summary>
    /// An operand of an expression: a number, a parenthesized expression or a function call,
    /// optionally negated and followed by a unit.
    /// </summary>
    internal class ParserOperand : ParserNode
    {
        private ParserExpression m_expression;
        private double m_number;
        private bool m_negate;
        private Token m_lookAheadUnit = Token.Unknown;
        private Token m_function = Token.Unknown;

        /// <summary>
        /// Parses the operand from the tokenizer.
        /// </summary>
        /// <param name="tokenizer">The tokenizer.</param>
        /// <param name="isParentNode">if set to <c>true</c> [is parent node].</param>
        public override void Parse(Tokenizer tokenizer, bool isParentNode = false)
        {
            Token lookAhead = tokenizer.LookAhead();
            // A minus already consumed by the caller marks the operand as negated.
            if (tokenizer.CurrentToken == Token.Minus)
            {
                m_negate = true;
            }

            if (lookAhead == Token.Number)
            {
                tokenizer.MoveToNextToken();
                m_number = tokenizer.GetDoubleVal();
            }
            else if (lookAhead != Token.Minus)
            {
                if (lookAhead == Token.LeftParen)
                {
                    ParseParenthesis(tokenizer, lookAhead);
                }
                else if ((lookAhead & Token.Functions) != 0)
                {
                    // A function name must be followed by a parenthesized argument; otherwise a
                    // parse error is flagged.
                    m_function = tokenizer.MoveToNextToken();
                    ParseParenthesis(tokenizer, tokenizer.LookAhead());
                }
                else
                {
                    // A -1 error position is used when the offending token has no separate index.
                    tokenizer.FlagParseError(-1);
                }
            }

            lookAhead = tokenizer.LookAhead();
            if ((lookAhead & Token.Units) != 0)
            {
                m_lookAheadUnit = tokenizer.MoveToNextToken();
            }
        }

        /// <summary>
        /// Parses an expression enclosed in parentheses.
        /// </summary>
        /// <param name="tokenizer">The tokenizer.</param>
        /// <param name="lookAhead">The look ahead token.</param>
        private void ParseParenthesis(Tokenizer tokenizer, Token lookAhead)
        {
            // The index of the opening parenthesis is kept so an unmatched bracket is reported
            // where it opened.
            int openIndex = tokenizer.LookAheadIndex;
            if (lookAhead != Token.LeftParen)
            {
                tokenizer.FlagParseError(-1);
                return;
            }

            tokenizer.MoveToNextToken();
            m_expression = new ParserExpression();
            m_expression.Parse(tokenizer, false);
            // After the inner expression, the next token must be the closing parenthesis.
            tokenizer.MoveToNextToken();
            if (tokenizer.CurrentToken != Token.RightParen)
            {
                tokenizer.FlagParseError(openIndex);
            }
        }

        /// <summary>
        /// Evaluates the operand.
        /// </summary>
        /// <param name="tokenizer">The tokenizer.</param>
        /// <returns>The value of the operand.</returns>
        public override double Evaluate(Tokenizer tokenizer)
        {
            // Order matters: negation, then unit conversion, then the function, so "-sin(30)deg"
            // converts before the function runs.
            double value = (m_expression != null) ? m_expression.Evaluate(tokenizer) : m_number;

            if (m_negate)
            {
                value = -value;
            }

            if (m_lookAheadUnit != Token.Unknown)
            {
                value = tokenizer.ConvertToDocumentUnits(value, m_lookAheadUnit);
            }

            if (m_function != Token.Unknown)
            {
                value = tokenizer.ExecuteFunction(value, m_function);
            }

            return value;
        }
    }
}

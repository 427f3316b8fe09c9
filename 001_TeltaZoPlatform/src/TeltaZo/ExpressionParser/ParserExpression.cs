/*
 * Parses and evaluates a chain of additions and subtractions. Each node parses one factor and, if
 * a plus or minus follows, consumes that token and parses the rest of the chain as a nested
 * expression. Only the top node, called with isParentNode true, checks that the tokenizer has
 * reached the end.
 */
namespace TeltaZo.ExpressionParser
{
    class ParserExpression : ParserNode
    {
        #region fields
        ParserFactor m_factor;
        ParserExpression m_expression;

        Token m_lookAheadOp;
        #endregion

        #region implementation
        public override void Parse(Tokenizer tokenizer, bool isParentNode = false)
        {
            m_factor = new ParserFactor();
            m_factor.Parse(tokenizer, false);

            Token token = tokenizer.LookAhead();
            if (token == Token.Plus || token == Token.Minus)
            {
                m_lookAheadOp = tokenizer.MoveToNextToken();

                m_expression = new ParserExpression();
                m_expression.Parse(tokenizer, false);
            }
            else if( token == Token.Error )
            {
                // An Error token after a factor is reported as a parse error on the next token.
                tokenizer.FlagNextTokenParseError();
            }

            if (isParentNode && tokenizer.LookAhead() != Token.End)
            {
                tokenizer.FlagRemainingParseError();
            }
        }

        public override double Evaluate(Tokenizer tokenizer)
        {
            double val = m_factor.Evaluate(tokenizer);
            ParserExpression node = this;
            // The chain is walked iteratively, summing each nested node's factor rather than
            // calling its Evaluate; the loop stops at the first node with no plus or minus
            // recorded.
            while (node.m_lookAheadOp == Token.Plus || node.m_lookAheadOp == Token.Minus)
            {
                double next = node.m_expression.m_factor.Evaluate(tokenizer);
                // The operand after a minus is already negated (ParserOperand), so both add.
                val += next;
                node = node.m_expression;
            }
            return val;
        }

        #endregion
    }
}

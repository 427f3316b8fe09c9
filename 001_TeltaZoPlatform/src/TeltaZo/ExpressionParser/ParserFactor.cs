/*
 * Parses and evaluates a chain of operands joined by * and /. Parse reads one operand and, when
 * the next token is one of those operators, stores it and parses the rest of the chain as a nested
 * ParserFactor. Evaluate walks that nested chain in a loop.
 */
using TeltaZo.IwGeometry;

namespace TeltaZo.ExpressionParser
{
    class ParserFactor : ParserNode
    {
        ParserOperand m_op;
        ParserFactor m_factor;

        Token m_lookAheadOp;

        public override void Parse(Tokenizer tokenizer, bool isParentNode = false)
        {
            m_op = new ParserOperand();
            m_op.Parse(tokenizer);

            Token lookAhead = tokenizer.LookAhead();
            if (lookAhead == Token.Divide || lookAhead == Token.Multiply)
            {
                // The rest of the chain is parsed as a nested factor, and Evaluate walks it left to
                // right, so a / b / c is worked out as (a / b) / c: 8 / 4 / 2 gives 1.
                m_factor = new ParserFactor();
                m_lookAheadOp = tokenizer.MoveToNextToken();
                m_factor.Parse(tokenizer);
            }
        }

        public override double Evaluate(Tokenizer tokenizer)
        {
            double retVal = m_op.Evaluate(tokenizer);
            ParserFactor node = this;
            // The loop evaluates only each nested factor's operand; a zero divisor flags an
            // execution error, but the division still runs and gives infinity or NaN.
            while (node.m_lookAheadOp == Token.Divide || node.m_lookAheadOp == Token.Multiply)
            {
                if (node.m_lookAheadOp == Token.Divide)
                {
                    double exponent = node.m_factor.m_op.Evaluate(tokenizer);
                    if (IwMath.IsZero(exponent))
                        tokenizer.FlagExecutionError();
                    retVal = retVal / exponent;
                }
                else
                {
                    retVal = retVal * node.m_factor.m_op.Evaluate(tokenizer);
                }
                node = node.m_factor;
            }
            return retVal;
        }
    }
}

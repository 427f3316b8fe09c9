// J68: the expression parser that turns typed values into numbers.
using TeltaZo.ExpressionParser;
using Xunit;

namespace TeltaZo.Platform.Tests
{
    public class ExpressionParserTests
    {
        private static Tokenizer Load(string text)
        {
            var tokenizer = new Tokenizer();
            tokenizer.LoadBuffer(text);
            return tokenizer;
        }

        [Theory]
        [InlineData("2+3*4", 14)]      // * binds before +
        [InlineData("8 - 3 - 2", 3)]   // subtraction chain
        [InlineData("-5+1", -4)]       // leading minus
        [InlineData("(2+3)*4", 20)]    // parentheses
        [InlineData("8/4/2", 1)]       // the factor chain is worked out left to right
        [InlineData("sin(30)", 0.5)]   // functions take degrees
        [InlineData("arcsin(0.5)", 30)] // inverse functions give degrees
        [InlineData("sqr(16)", 4)]     // sqr is the square root
        [InlineData("int(-2.7)", -2)]  // int truncates toward zero
        public void EvaluatesArithmeticAndFunctions(string text, double expected)
        {
            double value = Load(text).EvaluateExpression(out bool error);
            Assert.False(error);
            Scene.Near(expected, value, 1e-12);
        }

        [Theory]
        [InlineData("2+")]
        [InlineData("(2+3")]
        [InlineData("2 # 3")]
        [InlineData("sin 30")]
        public void MalformedInputIsFlaggedAsInvalid(string text)
        {
            Tokenizer tokenizer = Load(text);
            Assert.False(tokenizer.IsValidExpression());
            Assert.NotEmpty(tokenizer.GetErrorIndices());
        }

        [Theory]
        [InlineData("5/0")]
        [InlineData("sgn(0)")]
        [InlineData("sec(90)")]
        public void UnevaluatableInputStaysValidButReportsAnError(string text)
        {
            Tokenizer tokenizer = Load(text);
            tokenizer.EvaluateExpression(out bool error);
            Assert.True(tokenizer.IsValidExpression());
            Assert.True(error);
        }

        [Fact]
        public void EmptyInputIsAnError()
        {
            double value = Load("").EvaluateExpression(out bool error);
            Assert.True(error);
            Assert.Equal(-1.0, value);
        }
    }
}

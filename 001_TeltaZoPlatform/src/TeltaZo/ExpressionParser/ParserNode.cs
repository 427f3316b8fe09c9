namespace TeltaZo.ExpressionParser
{
    using Platform;

    /// <summary>
    /// ParserNodes are structures that contain child sub-expressions and operations.
    /// This is base class for all the various Nodes being implemented in the
    /// ExpressionParser namespace.
    /// </summary>
    abstract class ParserNode
    {
        /// <summary>
        /// Called when the rules represented by the derived classes are being parsed.
        /// </summary>
        /// <param name="tokenizer">
        /// The Tokenizer instance containing the user input being parsed.
        /// </param>
        /// <param name="isParentNode">
        /// Indicates if this node is considered to be the parent of the graph. This is used to check whether
        /// this node is actually part of the parent or not so it doesn't incorrectly advance the Token being
        /// processed, thereby, making it so the evaluation of the user input buffer is lost.
        /// </param>
        public abstract void Parse(Tokenizer tokenizer, bool isParentNode = false);
        
        /// <summary>
        /// Called when the parameterized derived classes are being evaluated.
        /// </summary>
        /// <returns>
        /// Returns the value of the evalutation as a double.
        /// </returns>
        public abstract double Evaluate(Tokenizer tokenizer);

        /// <summary>
        /// Initializes a new instance of the ParserNode class.
        /// </summary>
        protected ParserNode()
        {
        }
    }
}

namespace ThermoFisher.CommonCore.Regression
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Exception raised for calibration analysis errors.
    /// </summary>
    [Serializable]
    public class AnalysisException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisException"/> class. 
        /// </summary>
        public AnalysisException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisException"/> class. 
        /// </summary>
        /// <param name="message">Text of the InnerException</param>
        public AnalysisException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisException"/> class. 
        /// </summary>
        /// <param name="message">Text of the InnerException</param>
        /// <param name="inner">An inner exception that caused this error during analysis.</param>
        public AnalysisException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisException"/> class with serialized
        /// data. 
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object
        /// data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information
        /// about the source or destination.</param>
        protected AnalysisException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

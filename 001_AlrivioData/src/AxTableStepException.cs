/*
 * Exception for a failed processing step that carries the reporting AxTableStep in Step alongside
 * its message, so handlers can tell which step failed.
 */
using System;
using System.Linq;
using Alrivio.Util;

namespace Alrivio.Data
{
    //=== AxTableStepException: exception resulting from processing step errors
    public class AxTableStepException : Exception
    {
        public AxTableStep Step;
        public AxTableStepException(AxTableStep caller, string message)
            : base(message)
        {
            this.Step = caller;
        }
    }
}

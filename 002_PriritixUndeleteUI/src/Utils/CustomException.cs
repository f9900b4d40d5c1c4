//------------------------------------------------------------------------------
// CustomException provides a custom exception object from which to extend.
//------------------------------------------------------------------------------

using System;

namespace Priritix.Undelete.UI.Utils
{
   
    public class CustomException: System.Exception
    {
        /// <summary>
        /// Only constructor, so subclasses must pass both; ex is kept as InnerException.
        /// </summary>
        public CustomException(string message, Exception ex) : base(message, ex)
        {
        }
    }

}

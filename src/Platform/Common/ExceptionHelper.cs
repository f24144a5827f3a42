using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace IS.DaldeNia.Platform.Common
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// The messages of the exception and of all its inner exceptions.
        /// </summary>
        public static string GetFullMessage(Exception ex)
        {
            var message = ex.Message;
            for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
                message += " " + inner.Message;
            return message;
        }

        /// <summary>
        /// The name of the method that calls it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentMethodName()
        {
            var method = new StackTrace().GetFrame(1).GetMethod();
            return method.DeclaringType.Name + "." + method.Name;
        }
    }
}

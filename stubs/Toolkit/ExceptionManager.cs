// Stand-in for the Torrimex toolkit's exception management: publishes an exception by writing it
// to standard error.
using System;

namespace Torrimex.Toolkit.ExceptionManagement
{
    public static class ExceptionManager
    {
        public static void Publish(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }
}

using System;
using System.IO;

namespace ConnectionStringSaver
{
    /// <summary>
    /// Writes the connection string (second argument) into the file named by the first, with the
    /// rights the manager lacks; exits 0 only when it was written.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: ConnectionStringSaver <file> <connection string>");
                return 2;
            }

            try
            {
                File.WriteAllText(args[0], args[1]);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}

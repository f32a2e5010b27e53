// Stands in for the Python caller, which is not on these machines: it loads the library, passes
// its own arguments to Bin2Table.GetResults and writes each CSV it gets back to standard output.
using System;

namespace SelviVex.Tools.DataToPython.Example
{
    class Program
    {
        static void Main(string[] args)
        {
            foreach (string csv in new Bin2Table().GetResults(args))
            {
                Console.Write(csv);
            }
        }
    }
}

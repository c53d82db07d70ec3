using System;
using galsadex.localdb;

// Usage: mono Example.exe SHOPID FOLDER DATABASE
// Exports the six tables of FOLDER + DATABASE to FOLDER + SHOPID + ".xmldb" (FOLDER ends with '/').
class Program
{
    static void Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("Usage: Example.exe SHOPID FOLDER DATABASE");
            return;
        }

        using (querytables Export = new querytables())
        {
            Export.m_shopid = args[0];
            Export.m_exepath = args[1];
            Export.m_mdbname = args[2];
            Export.getTables(true);
        }
    }
}

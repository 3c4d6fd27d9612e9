/*
 * Command-line sample that points KBeNives at the app server given as host and port, logs in as
 * the given user, and prints the login result, the returned data, the error text and the server's
 * date.
 */
using KBeNivesBD;
using System;

namespace Example
{
    public static class Program
    {
        // mono Example.exe HOST PORT USER
        public static void Main(string[] args)
        {
            using (KBeNives kbe = new KBeNives())
            {
                object dataOut;
                string txtError;

                kbe.Set_Appserver(args[0], args[1]);
                int retorno = kbe.ProgramLogin(new object[] { args[2] }, out dataOut, out txtError);
                Console.WriteLine("ProgramLogin: " + retorno);
                // When dataOut holds an array, its items are printed joined by commas; any other
                // value is printed as is.
                Console.WriteLine("Data out: " + (dataOut is object[] ? string.Join(", ", (object[])dataOut) : dataOut));
                Console.WriteLine("Error: " + txtError);
                Console.WriteLine("BuscarFechaServidor: " + kbe.BuscarFechaServidor());
            }
        }
    }
}

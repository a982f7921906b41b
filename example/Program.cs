/*
 * Points KSoMasim at the server named by the first two arguments and logs in with the last two.
 * Only when ProgramLogin returns 0 does it print the server date and provider names, then it
 * disposes the client.
 */
using System;
using KSoMasimBD;

namespace Example
{
    /// <summary>
    /// Uses KSoMasim as a COM client does. Arguments: host port user password.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            KSoMasim client = new KSoMasim();
            client.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // The credentials go as a two-item array, user first and password second. Fewer than
            // four arguments throw IndexOutOfRangeException.
            int result = client.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + error);
            if (result == 0)
            {
                Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
                Console.WriteLine("AS_GetProviderNames: " + client.AS_GetProviderNames());
            }
            client.Dispose();
        }
    }
}

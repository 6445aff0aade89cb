// Does the part of the Delphi host that creates KNmUbifiBD.KNmUbifi through COM:
// KNmUbifiExample server service user password sql
using System;
using KNmUbifiBD;

namespace KNmUbifiExample
{
    class Program
    {
        static int Main(string[] args)
        {
            KNmUbifi ubifi = new KNmUbifi();
            ubifi.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            // 1 is a refused login, with the reason in error.
            if (ubifi.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.Error.WriteLine(error);
                return 1;
            }
            int resultado = ubifi.EjecutarSQL(new object[] { args[4] }, out datos, out error);
            // Only a 0 result puts the output first in datos; otherwise error holds the message.
            Console.WriteLine(resultado + " " + (resultado == 0 ? ((object[])datos)[0] : error));
            Console.WriteLine(ubifi.BuscarFechaServidor());
            ubifi.Dispose();
            return 0;
        }
    }
}

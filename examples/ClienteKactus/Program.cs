/*
 * Drives KSoActiv as the Delphi client would. It points KSoActiv at a server and logs in, and it
 * stops unless the login code is 0. It then writes two rows to the EMPLEADOS provider, reads all
 * rows back, and prints the server date.
 */
using System;
using KSoActivBD;
using Midas;

namespace ClienteKactus
{
    // Hace la parte del cliente Delphi: crea KSoActiv y lo llama como su servidor de aplicaciones.
    // Uso: ClienteKactus.exe servidor:puerto servicio usuario
    class Program
    {
        static void Main(string[] args)
        {
            using (KSoActiv kactus = new KSoActiv())
            {
                // One object serves both roles: the Kactus calls go through IKSoActiv and the
                // MIDAS provider calls go through IAppServer.
                IKSoActiv servidor = kactus;
                IAppServer appServer = kactus;
                // Set_Appserver must come before any other call. args needs at least three
                // entries, as in "localhost:8001 KSoActivWCF USUARIO", or indexing throws.
                servidor.Set_Appserver(args[0], args[1]);

                object _dataOut;
                string _error;
                int _codigo = servidor.ProgramLogin(new object[] { args[2], "" }, out _dataOut, out _error);
                Console.WriteLine("ProgramLogin: " + _codigo + " " + _error);
                if (_codigo != 0)
                    return;

                // A delta is an array of rows, and each row is itself an object[] of column
                // values.
                object _delta = new object[] { new object[] { 1, "ANA" }, new object[] { 2, "LUIS" } };
                object _ownerData = null;
                int _errores;
                appServer.AS_ApplyUpdates("EMPLEADOS", _delta, 0, out _errores, ref _ownerData);

                object _params = DBNull.Value;
                int _recsOut;
                // A Count of -1 asks for every row; the stub server returns the whole list for -1.
                // The result and each row are cast back to object[] for printing.
                object[] _filas = (object[])appServer.AS_GetRecords("EMPLEADOS", -1, out _recsOut, 0, null, ref _params, ref _ownerData);
                foreach (object[] fila in _filas)
                    Console.WriteLine(string.Join(" | ", fila));

                Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
            }
        }
    }
}

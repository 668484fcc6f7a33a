// The caller's part, as the Delphi client does it through COM: Example.exe host:port service user password "SQL"
using System;

static class Program
{
    /// <summary>
    /// The exit code is 0 when both the login and the SQL call return 0. Otherwise the server's
    /// error text is printed and the code is 1.
    /// </summary>
    static int Main(string[] args)
    {
        var server = new KNmNcricBD.KNmNcric();
        // The address must be set before ProgramLogin. args[0] is host:port and args[1] is the
        // service name.
        server.Set_Appserver(args[0], args[1]);
        // These are held as object because AS_GetRecords takes them by ref. Either may come back
        // replaced.
        object datos, owner = "", parametros = DBNull.Value;
        string error;
        // The login array holds the user, the password and two empty slots. A nonzero result means
        // failure, and error then carries the server's text.
        if (server.ProgramLogin(new object[] { args[2], args[3], "", "" }, out datos, out error) != 0)
        {
            Console.WriteLine(error);
            return 1;
        }
        Console.WriteLine("Fecha del servidor: " + server.BuscarFechaServidor());
        int registros;
        Console.WriteLine("AS_GetRecords: " + server.AS_GetRecords("dspConsulta", -1, out registros, 0, "", ref parametros, ref owner));
        if (server.EjecutarSQL(new object[] { args[4] }, out datos, out error) != 0)
        {
            Console.WriteLine(error);
            return 1;
        }
        // A null datos prints as an empty list instead of throwing.
        Console.WriteLine("EjecutarSQL: " + string.Join(", ", (object[])datos ?? new object[0]));
        server.Dispose();
        return 0;
    }
}

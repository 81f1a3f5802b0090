// The host's part, as the desktop client plays it through COM: creates KNmAgruc, points it at the
// server, logs in and calls each member once.
// Usage: mono Example.exe valueA valueB user password
using System;
using KNmAgrucBD;

class Program
{
    /// <summary>
    /// Prints one result per line: an object array shows its elements joined by " | ", so { 1,
    /// "Ana" } prints "nombre: 1 | Ana". Anything else goes through Convert.ToString, with its
    /// newlines turned into ", " so that a multi-line answer stays on one line.
    /// </summary>
    static void Mostrar(string nombre, object valor)
    {
        object[] arreglo = valor as object[];
        Console.WriteLine(nombre + ": " + (arreglo != null ? string.Join(" | ", arreglo) : Convert.ToString(valor).Replace("\n", ", ")));
    }

    static int Main(string[] args)
    {
        KNmAgruc agruc = new KNmAgruc();
        // Needs four arguments: the first two go to Set_Appserver and the last two are the login.
        // With fewer arguments, the indexing throws IndexOutOfRangeException before any call is
        // made.
        agruc.Set_Appserver(args[0], args[1]);
        object salida;
        string error;
        // 1 means the login failed; error holds the reason, which is printed before exiting with
        // code 1.
        if (agruc.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error) == 1)
        {
            Console.WriteLine("ProgramLogin: " + error);
            return 1;
        }
        Mostrar("ProgramLogin", salida);

        agruc.AsignaEmpresa(new object[] { "EMP01" });
        Mostrar("AsignaEmpresa", "EMP01");
        Mostrar("BuscarFechaServidor", agruc.BuscarFechaServidor());

        Mostrar("EjecutarSQL create", agruc.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS CLIENTES (CODIGO INTEGER, NOMBRE TEXT)" }, out salida, out error));
        // The values after the SQL text pair with @p1, @p2, ... in order, here 1, "Ana", 2 and
        // "Luis".
        Mostrar("EjecutarSQL insert", agruc.EjecutarSQL(new object[] { "INSERT INTO CLIENTES VALUES (@p1, @p2), (@p3, @p4)", 1, "Ana", 2, "Luis" }, out salida, out error));
        Mostrar("EjecutarSQL select", agruc.EjecutarSQL(new object[] { "SELECT CODIGO, NOMBRE FROM CLIENTES" }, out salida, out error));
        // salida holds every row in one flat array, column after column, so on a fresh database
        // this prints 1 | Ana | 2 | Luis.
        Mostrar("EjecutarSQL filas", salida);

        Mostrar("AS_GetProviderNames", agruc.AS_GetProviderNames());
        int errores, filas;
        object owner = null, parametros = DBNull.Value;
        Mostrar("AS_ApplyUpdates", agruc.AS_ApplyUpdates("CLIENTES", "<DATAPACKET><ROWDATA><ROW CODIGO=\"3\" NOMBRE=\"Eva\"/><ROW CODIGO=\"4\" NOMBRE=\"Juan\"/></ROWDATA></DATAPACKET>", -1, out errores, ref owner));
        Mostrar("AS_ApplyUpdates errores", errores);
        Mostrar("AS_GetRecords", agruc.AS_GetRecords("CLIENTES", -1, out filas, 0, null, ref parametros, ref owner));
        Mostrar("AS_GetRecords filas", filas);
        Mostrar("AS_GetParams", agruc.AS_GetParams("CLIENTES", ref owner));
        Mostrar("AS_RowRequest", agruc.AS_RowRequest("CLIENTES", 3, 0, ref owner));
        Mostrar("AS_DataRequest", agruc.AS_DataRequest("CLIENTES", new object[] { "a", "b" }));
        parametros = 4;
        // The single value 4 fills @p1. On a fresh database rows 1 to 4 exist at this point (two
        // from the INSERT, two from the data packet), so the count printed next is 3.
        agruc.AS_Execute("CLIENTES", "DELETE FROM CLIENTES WHERE CODIGO = @p1", ref parametros, ref owner);
        agruc.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM CLIENTES" }, out salida, out error);
        Mostrar("AS_Execute, filas que quedan", salida);

        Mostrar("Generic", agruc.Generic(new object[] { "x", 1 }, out salida));
        Mostrar("Generic salida", salida);
        Mostrar("GenerarRMT", agruc.GenerarRMT(new object[] { "a", "b", "c" }));
        agruc.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB" }, "/p", "A", args[2], out salida);
        Mostrar("BuscarPathProgramaArreglo", salida);
        agruc.ActualizarSalidas("NOMINA");
        agruc.EjecutarSQL(new object[] { "SELECT * FROM SALIDAS WHERE CODPROG = @p1", "NOMINA" }, out salida, out error);
        Mostrar("ActualizarSalidas", salida);

        agruc.Dispose();
        Console.WriteLine("Dispose: hecho");
        return 0;
    }
}

/*
 * Runs each test against a new in-process host on port 8529 and a new KNmAgruc aimed at it, both
 * built per test instance and torn down in Dispose. The server's SQLite connection is static and
 * opened only by the first Hospedar, so the in-memory database outlives every host and test. That
 * is why each test creates its table under its own name, T1 to T7. Most tests log in through
 * Entrar and read results through Sql, while Reiniciar restarts the server mid-test to exercise
 * reconnection.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmAgrucBD;
using Xunit;

// Drives KNmAgruc as a host does, against the stand-in server hosted in this process. One class,
// so its tests run one at a time and never two hosts share the port.
public class KNmAgrucTests : IDisposable
{
    private const int Puerto = 8529;
    private const string Inactivo = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    private ServiceHost host = AppServer.Servicio.Hospedar(Puerto, null);
    private KNmAgruc agruc = new KNmAgruc();
    private object salida;
    private string error;
    private object owner;

    public KNmAgrucTests()
    {
        agruc.Set_Appserver("localhost:" + Puerto, "KNmAgrucWCF");
    }

    public void Dispose()
    {
        // Dispose_cierra_el_canal has already disposed agruc, so for that test this is a second
        // Dispose, which must not throw.
        agruc.Dispose();
        host.Close();
    }

    private void Entrar()
    {
        Assert.Equal(0, agruc.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
    }

    /// <summary>
    /// Closing the host drops the server's per-session state, including the logged-in user, while
    /// the static database and its tables stay; the new host listens on the same port.
    /// </summary>
    private void Reiniciar()
    {
        host.Close();
        host = AppServer.Servicio.Hospedar(Puerto, null);
    }

    private object[] Sql(params object[] datos)
    {
        // -1 is what EjecutarSQL gives for an SQL error; rows come back flattened, row after row
        // and column after column.
        Assert.NotEqual(-1, agruc.EjecutarSQL(datos, out salida, out error));
        return (object[])salida;
    }

    [Fact]
    public void ProgramLogin_devuelve_el_usuario_o_el_texto_del_error()
    {
        Assert.Equal(1, agruc.ProgramLogin(new object[] { "ana", "" }, out salida, out error));
        Assert.Equal("Falta la clave", error);
        Entrar();
        Assert.Equal(new object[] { "ana" }, salida);
    }

    [Fact]
    public void Generic_devuelve_lo_enviado_y_manda_vacio_por_DBNull()
    {
        Entrar();
        Assert.Equal(2, agruc.Generic(new object[] { "x", 5 }, out salida));
        Assert.Equal(new object[] { "x", 5 }, salida);
        // DBNull.Value in place of the array is expected to arrive as one empty string, hence a
        // count of 1.
        Assert.Equal(1, agruc.Generic(DBNull.Value, out salida));
        Assert.Equal(new object[] { "" }, salida);
    }

    [Fact]
    public void BuscarFechaServidor_devuelve_la_hora_del_servidor()
    {
        Entrar();
        Assert.InRange(agruc.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas_guarda_usuario_y_empresa_asignada()
    {
        Entrar();
        agruc.AsignaEmpresa(new object[] { "EMP7" });
        agruc.ActualizarSalidas("PRG7");
        Assert.Equal(new object[] { "ana", "EMP7" }, Sql("SELECT USUARIO, EMPRESA FROM SALIDAS WHERE CODPROG = @p1", "PRG7"));
    }

    [Fact]
    public void BuscarPathProgramaArreglo_y_GenerarRMT_responden_por_cada_programa()
    {
        Entrar();
        agruc.BuscarPathProgramaArreglo(new object[] { "NOMINA" }, "-x", "A", "ana", out salida);
        // Only the end is checked because the start is the server assembly's folder; the '/' is
        // the separator Path.Combine uses on Unix-like systems.
        Assert.EndsWith("/NOMINA.exe -x", (string)((object[])salida)[0]);
        Assert.Equal(3, agruc.GenerarRMT(new object[] { "a", "b", "c" }));
    }

    [Fact]
    public void EjecutarSQL_usa_parametros_y_devuelve_el_error_de_SQL()
    {
        Entrar();
        Sql("CREATE TABLE T1 (A INTEGER, B TEXT)");
        Assert.Equal(1, agruc.EjecutarSQL(new object[] { "INSERT INTO T1 VALUES (@p1, @p2)", 1, "uno" }, out salida, out error));
        // SQLite hands INTEGER values back as long, so the expected value must be 1L; an int 1
        // would not be equal.
        Assert.Equal(new object[] { 1L, "uno" }, Sql("SELECT A, B FROM T1 WHERE B = @p1", "uno"));
        Assert.Equal(-1, agruc.EjecutarSQL(new object[] { "SELECT * FROM NO_EXISTE" }, out salida, out error));
        Assert.Contains("NO_EXISTE", error);
    }

    [Fact]
    public void AS_GetRecords_lee_la_tabla_sin_CommandText_y_envuelve_un_parametro_suelto()
    {
        Entrar();
        Sql("CREATE TABLE T2 (A INTEGER)");
        Sql("INSERT INTO T2 VALUES (1), (2), (3)");
        int filas;
        object parametros = DBNull.Value;
        // Count 2 stops after two of the three rows. The server reads the whole table only when
        // CommandText is an empty string, so the null passed here must reach it as one.
        string paquete = (string)agruc.AS_GetRecords("T2", 2, out filas, 0, null, ref parametros, ref owner);
        Assert.Equal(2, filas);
        Assert.Equal("<DATAPACKET><METADATA><FIELDS><FIELD attrname=\"A\" /></FIELDS></METADATA><ROWDATA><ROW A=\"1\" /><ROW A=\"2\" /></ROWDATA></DATAPACKET>", paquete);
        Assert.Equal("", parametros);
        parametros = 3;
        // The single value 3 is expected to go out as a one-element array, so it binds to @p1 and
        // only the row with A = 3 comes back.
        Assert.Contains("<ROWDATA><ROW A=\"3\" /></ROWDATA>", (string)agruc.AS_GetRecords("T2", -1, out filas, 0, "SELECT * FROM T2 WHERE A = @p1", ref parametros, ref owner));
        Assert.Equal("", parametros);
    }

    [Fact]
    public void AS_ApplyUpdates_inserta_el_paquete_y_devuelve_DBNull_sin_errores()
    {
        Entrar();
        Sql("CREATE TABLE T3 (A INTEGER, B TEXT)");
        int errores, filas;
        // The server returns null when no row failed; on this side that is expected as
        // DBNull.Value.
        Assert.Equal(DBNull.Value, agruc.AS_ApplyUpdates("T3", "<DATAPACKET><ROWDATA><ROW A=\"1\" B=\"x\"/><ROW A=\"2\" B=\"y\"/></ROWDATA></DATAPACKET>", -1, out errores, ref owner));
        Assert.Equal(0, errores);
        object parametros = DBNull.Value;
        Assert.Contains("<ROW A=\"1\" B=\"x\" /><ROW A=\"2\" B=\"y\" />", (string)agruc.AS_GetRecords("T3", -1, out filas, 0, null, ref parametros, ref owner));
        // Column C does not exist in T3, so the insert fails; with MaxErrors 0 the server stops at
        // the first error and returns its message as a string.
        Assert.IsType<string>(agruc.AS_ApplyUpdates("T3", "<DATAPACKET><ROWDATA><ROW C=\"1\"/></ROWDATA></DATAPACKET>", 0, out errores, ref owner));
        Assert.Equal(1, errores);
    }

    [Fact]
    public void AS_GetProviderNames_y_AS_GetParams_listan_tablas_y_columnas()
    {
        Entrar();
        Sql("CREATE TABLE T4 (A INTEGER, B TEXT)");
        Assert.Contains("T4", ((string)agruc.AS_GetProviderNames()).Split('\n'));
        Assert.Equal("A\nB", agruc.AS_GetParams("T4", ref owner));
    }

    [Fact]
    public void AS_RowRequest_devuelve_las_filas_de_la_primera_columna()
    {
        Entrar();
        Sql("CREATE TABLE T5 (A INTEGER, B TEXT)");
        Sql("INSERT INTO T5 VALUES (1, 'x'), (2, 'y')");
        Assert.Contains("<ROWDATA><ROW A=\"2\" B=\"y\" /></ROWDATA>", (string)agruc.AS_RowRequest("T5", 2, 0, ref owner));
    }

    [Fact]
    public void AS_DataRequest_une_los_datos_y_no_envuelve_un_valor_suelto()
    {
        Entrar();
        Assert.Equal("a\tb", agruc.AS_DataRequest("T", new object[] { "a", "b" }));
        Assert.Equal("", agruc.AS_DataRequest("T", DBNull.Value));
        // Unlike Params in AS_GetRecords, a loose value here is not wrapped into an array, so a
        // plain string is expected to fail with InvalidCastException.
        Assert.Throws<InvalidCastException>(() => agruc.AS_DataRequest("T", "a"));
    }

    [Fact]
    public void AS_Execute_ejecuta_con_el_parametro()
    {
        Entrar();
        Sql("CREATE TABLE T6 (A INTEGER)");
        object parametros = 9;
        agruc.AS_Execute("T6", "INSERT INTO T6 VALUES (@p1)", ref parametros, ref owner);
        Assert.Equal(new object[] { 9L }, Sql("SELECT A FROM T6"));
    }

    [Fact]
    public void Dispose_cierra_el_canal()
    {
        Entrar();
        agruc.Dispose();
        Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => agruc.GenerarRMT(new object[0])).Message);
    }

    [Fact]
    public void Los_errores_llegan_como_COMException()
    {
        // Without a login the server faults with this text, which is expected unchanged as the
        // COMException message.
        Assert.Equal("Sesion no iniciada", Assert.Throws<COMException>(() => agruc.GenerarRMT(new object[0])).Message);
        Assert.Throws<COMException>(() => new KNmAgruc().BuscarFechaServidor());
    }

    [Fact]
    public void Tras_reiniciar_el_servidor_reconecta_donde_el_codigo_lo_dice()
    {
        Entrar();
        Sql("CREATE TABLE T7 (A INTEGER)");
        // A timeout reconnects but replays neither the statement nor the delta, which the server may have applied.
        Reiniciar();
        // Here the type name and the text are separated by two spaces, while the AS_ApplyUpdates
        // and Generic cases expect none, so each assertion matches its own message exactly.
        Assert.Equal("System.TimeoutException  " + Inactivo, Assert.Throws<COMException>(() => agruc.EjecutarSQL(new object[] { "INSERT INTO T7 VALUES (1)" }, out salida, out error)).Message);
        Reiniciar();
        int errores, filas;
        Assert.Equal("System.TimeoutException" + Inactivo, Assert.Throws<COMException>(() => agruc.AS_ApplyUpdates("T7", "<DATAPACKET><ROWDATA><ROW A=\"2\"/></ROWDATA></DATAPACKET>", -1, out errores, ref owner)).Message);
        // This runs without a new Entrar, and a new server session accepts calls only after a
        // login, so the failed calls above must have left the client logged in again.
        Assert.Equal(new object[] { 0L }, Sql("SELECT COUNT(*) FROM T7"));
        Reiniciar();
        object parametros = DBNull.Value;
        Assert.Contains("attrname=\"A\"", (string)agruc.AS_GetRecords("T7", -1, out filas, 0, null, ref parametros, ref owner));
        Reiniciar();
        COMException e = Assert.Throws<COMException>(() => agruc.Generic(new object[0], out salida));
        Assert.Equal("System.TimeoutException" + Inactivo, e.Message);
    }

    [Fact]
    public void La_reconexion_con_un_login_fallido_devuelve_su_error()
    {
        Assert.Equal(1, agruc.ProgramLogin(new object[] { "", "clave" }, out salida, out error));
        Reiniciar();
        // The reconnect repeats the last login, which had an empty user, so that login's error
        // text becomes the COMException message.
        Assert.Equal("Falta el usuario", Assert.Throws<COMException>(() => agruc.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error)).Message);
    }
}

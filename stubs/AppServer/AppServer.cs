// Stand-in for the application server that KNmAgruc calls, a whole business back end that can't
// be had here. It serves IAppServerWcf over net.tcp with one SQLite database shared by all
// sessions, and answers each operation from its input and that database.
// Start: mono AppServer.exe [port] [database file]   (defaults: 8523, a database in memory)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using Mono.Data.Sqlite;
using KNmAgrucBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IAppServerWcf
    {
        private static SqliteConnection Bd;
        private string usuario;
        private string empresa;

        public static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            Hospedar(puerto, args.Length > 1 ? args[1] : null);
            Console.WriteLine("AppServer escuchando en net.tcp://localhost:" + puerto + "/KNmAgrucWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the database the first time (in memory when no file is given) and a host on the port.
        /// </summary>
        public static ServiceHost Hospedar(int puerto, string archivo)
        {
            if (Bd == null)
            {
                Bd = new SqliteConnection("Data Source=" + (archivo ?? ":memory:"));
                Bd.Open();
            }
            ServiceHost host = new ServiceHost(typeof(Servicio));
            host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/KNmAgrucWCF");
            host.Open();
            return host;
        }

        /// <summary>
        /// Runs sql with the values bound as @p1, @p2, ... and hands the reader to leer.
        /// </summary>
        private static T Ejecutar<T>(string sql, IList<object> valores, Func<SqliteDataReader, T> leer)
        {
            lock (Bd)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, Bd))
                {
                    for (int i = 0; valores != null && i < valores.Count; i++)
                    {
                        cmd.Parameters.AddWithValue("@p" + (i + 1), valores[i]);
                    }
                    using (SqliteDataReader r = cmd.ExecuteReader())
                    {
                        return leer(r);
                    }
                }
            }
        }

        private static string Tabla(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        private static string Columnas(string tabla)
        {
            return Ejecutar("PRAGMA table_info(" + Tabla(tabla) + ")", null, r => Lineas(r, 1));
        }

        private static string Lineas(SqliteDataReader r, int columna)
        {
            List<string> lineas = new List<string>();
            while (r.Read())
            {
                lineas.Add(r.GetString(columna));
            }
            return string.Join("\n", lineas);
        }

        /// <summary>
        /// Writes up to count rows of the reader (all when count is below 0) as an XML data packet.
        /// </summary>
        private static string Paquete(SqliteDataReader r, int count, out int filas)
        {
            XElement campos = new XElement("FIELDS");
            XElement datos = new XElement("ROWDATA");
            for (int i = 0; i < r.FieldCount; i++)
            {
                campos.Add(new XElement("FIELD", new XAttribute("attrname", r.GetName(i))));
            }
            for (filas = 0; (count < 0 || filas < count) && r.Read(); filas++)
            {
                XElement fila = new XElement("ROW");
                for (int i = 0; i < r.FieldCount; i++)
                {
                    if (!r.IsDBNull(i))
                    {
                        fila.Add(new XAttribute(r.GetName(i), Convert.ToString(r.GetValue(i), System.Globalization.CultureInfo.InvariantCulture)));
                    }
                }
                datos.Add(fila);
            }
            return new XElement("DATAPACKET", new XElement("METADATA", campos), datos).ToString(SaveOptions.DisableFormatting);
        }

        private void Sesion()
        {
            if (usuario == null)
            {
                throw new FaultException("Sesion no iniciada");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string password = pDataIN != null && pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            pDataOUT = new object[0];
            pStError = user == "" ? "Falta el usuario" : password == "" ? "Falta la clave" : null;
            if (pStError != null)
            {
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            List<object> valores = new List<object>();
            pStError = null;
            try
            {
                return Ejecutar((string)pDataIN[0], pDataIN.Skip(1).ToList(), r =>
                {
                    int filas = 0;
                    for (; r.Read(); filas++)
                    {
                        for (int i = 0; i < r.FieldCount; i++)
                        {
                            valores.Add(r.GetValue(i));
                        }
                    }
                    return r.FieldCount > 0 ? filas : r.RecordsAffected;
                });
            }
            catch (SqliteException e)
            {
                valores.Clear();
                pStError = e.Message;
                return -1;
            }
            finally
            {
                pDataOUT = valores.ToArray();
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            int filas = 0;
            string paquete = Ejecutar(CommandText == "" ? "SELECT * FROM " + Tabla(ProviderName) : CommandText, Params, r => Paquete(r, Count, out filas));
            RecsOut = filas;
            return paquete;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            List<string> errores = new List<string>();
            foreach (XElement fila in XElement.Parse((string)Delta).Descendants("ROW"))
            {
                List<XAttribute> campos = fila.Attributes().ToList();
                string sql = "INSERT INTO " + Tabla(ProviderName) + " (" + string.Join(", ", campos.Select(c => Tabla(c.Name.LocalName)))
                    + ") VALUES (" + string.Join(", ", campos.Select((c, i) => "@p" + (i + 1))) + ")";
                try
                {
                    Ejecutar(sql, campos.Select(c => (object)c.Value).ToList(), r => 0);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                    if (MaxErrors >= 0 && errores.Count >= MaxErrors)
                    {
                        break;
                    }
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return string.Join("\t", Data);
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return Ejecutar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null, r => Lineas(r, 0));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            string primera = Columnas(ProviderName).Split('\n')[0];
            int filas;
            return Ejecutar("SELECT * FROM " + Tabla(ProviderName) + " WHERE " + Tabla(primera) + " = @p1", new[] { Row }, r => Paquete(r, -1, out filas));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Ejecutar(CommandText, new[] { Params }, r => 0);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Ejecutar("CREATE TABLE IF NOT EXISTS SALIDAS (CODPROG TEXT, USUARIO TEXT, EMPRESA TEXT, FECHA TEXT)", null, r => 0);
            Ejecutar("INSERT INTO SALIDAS VALUES (@p1, @p2, @p3, @p4)", new object[] { pStCodProg, usuario, empresa, DateTime.Now.ToString("s") }, r => 0);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            string carpeta = Path.GetDirectoryName(typeof(Servicio).Assembly.Location);
            pDataOUT = pArrPrograma.Select(p => (object)(Path.Combine(carpeta, p + ".exe") + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }
    }
}

// Stand-in for the HR system's application server behind IKNmUbifiWCF, which can't be had here:
// it keeps its data in one in-memory SQLite database for the life of the process and answers each
// call from its input. Rows travel as the XML of a DataSet; any non-empty user may log in.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmUbifiBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmUbifiWCF
{
    /// <summary>
    /// Start hosts this class on a net.tcp endpoint with transport security, and Main runs it until
    /// Enter is pressed, or forever when standard input is closed. Every instance shares the static
    /// SQLite connection, and Rows serializes access to it with a lock. The fields usuario and
    /// empresa are set by ProgramLogin and AsignaEmpresa. Every operation except ProgramLogin and
    /// BuscarFechaServidor calls Check first, which faults until a login has happened on that
    /// instance.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class Service : IKNmUbifiWCF
    {
        private static readonly SqliteConnection Db = Open();
        private string usuario;
        private string empresa;

        private static SqliteConnection Open()
        {
            SqliteConnection db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            new SqliteCommand("create table salidas(programa, usuario, empresa, fecha); create table programas(codigo, ruta)", db).ExecuteNonQuery();
            return db;
        }

        public static ServiceHost Start(string address)
        {
            ServiceHost host = new ServiceHost(typeof(Service));
            host.AddServiceEndpoint(typeof(IKNmUbifiWCF), new NetTcpBinding(SecurityMode.Transport), address);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Start("net.tcp://localhost:" + (args.Length > 0 ? args[0] : "8523") + "/KNmUbifiWCF");
            Console.WriteLine("KNmUbifiWCF escuchando en " + host.Description.Endpoints[0].Address + "; Enter para terminar");
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            host.Close();
        }

        // Runs sql with values bound in order to its ? placeholders; count limits the rows (-1: all).
        private static DataSet Rows(string sql, int count, params object[] values)
        {
            DataSet data = new DataSet();
            SqliteCommand cmd = new SqliteCommand(sql, Db);
            foreach (object value in values)
                cmd.Parameters.Add(new SqliteParameter { Value = value });
            lock (Db)
                new SqliteDataAdapter(cmd).Fill(data, 0, Math.Max(count, 0), "Table");
            return data;
        }

        private void Check()
        {
            if (usuario == null)
                throw new FaultException("La sesión no ha iniciado: llame primero a ProgramLogin");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = Convert.ToString(pDataIN[0]);
            if (user == "")
            {
                pDataOUT = new object[0];
                pStError = "Debe indicar el usuario";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Check();
            pStError = "";
            try
            {
                pDataOUT = new object[] { Rows((string)pDataIN[0], -1).GetXml() };
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Check();
            DataSet data = Rows(CommandText == "" ? "select * from " + ProviderName : CommandText, Count, Params);
            RecsOut = data.Tables.Count > 0 ? data.Tables[0].Rows.Count : 0;
            return data.GetXml();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Check();
            Rows(CommandText, -1);
        }

        public object AS_GetProviderNames()
        {
            Check();
            return Rows("select name from sqlite_master where type = 'table' order by name", -1).GetXml();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Check();
            return Rows("pragma table_info(" + ProviderName + ")", -1).GetXml();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Check();
            object column = Rows("pragma table_info(" + ProviderName + ")", -1).Tables[0].Rows[0]["name"];
            return Rows("select * from " + ProviderName + " where " + column + " = ?", -1, Row).GetXml();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Check();
            return ProviderName + ": " + string.Join(", ", Data);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Check();
            DataSet delta = new DataSet();
            delta.ReadXml(new StringReader((string)Delta));
            List<string> failed = new List<string>();
            foreach (DataTable table in delta.Tables)
            {
                IEnumerable<string> columns = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName);
                string insert = "insert into " + ProviderName + " (" + string.Join(", ", columns) + ") values (" + string.Join(", ", columns.Select(c => "?")) + ")";
                foreach (DataRow row in table.Rows)
                {
                    try
                    {
                        Rows(insert, -1, row.ItemArray);
                    }
                    catch (SqliteException e)
                    {
                        failed.Add(string.Join(", ", row.ItemArray) + ": " + e.Message);
                    }
                }
            }
            ErrorCount = failed.Count;
            return failed.Count == 0 ? null : string.Join("\n", failed);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Check();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Check();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Check();
            Rows("insert into salidas values (?, ?, ?, ?)", -1, pStCodProg, usuario, empresa, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Check();
            pDataOUT = pArrPrograma.Select(codigo => Rows("select ruta from programas where codigo = ?", -1, codigo).Tables[0].Rows.Cast<DataRow>().Select(r => r[0]).FirstOrDefault() ?? "").ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Check();
            return pDataIN.Length;
        }
    }
}

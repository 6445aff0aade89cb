/*
 * Each test runs the KNmUbifi client against Service hosted in this process on port 8524. xUnit
 * builds a new class instance for each test, so every test opens the host in its field
 * initializer, points the client at it in the constructor, and closes both in Dispose. Most tests
 * call Login first, because every server operation except login and the date faults without a
 * session. The SQLite database is static in Service and lives for the whole test run, so each test
 * creates its own tables or uses its own program codes.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmUbifiBD.Tests
{
    // Drives KNmUbifi the way a Delphi client does, against the stand-in server hosted in-process.
    public class KNmUbifiTests : IDisposable
    {
        /// <summary>
        /// The constructor passes the same host:port and service name as two separate arguments, so
        /// the port must change in both places.
        /// </summary>
        private const string Address = "net.tcp://localhost:8524/KNmUbifiWCF";
        /// <summary>
        /// This field is not readonly because LostConnection_IsReportedAndTheNextCallLogsInAgain
        /// swaps in a restarted host on the same address.
        /// </summary>
        private ServiceHost host = KNmUbifiWCF.Service.Start(Address);
        private readonly KNmUbifi ubifi = new KNmUbifi();

        public KNmUbifiTests()
        {
            ubifi.Set_Appserver("localhost:8524", "KNmUbifiWCF");
        }

        public void Dispose()
        {
            ubifi.Dispose();
            host.Close();
        }

        private int Login(string user, out object data, out string error)
        {
            // The server checks only that the user is not empty, so this password is never
            // checked.
            return ubifi.ProgramLogin(new object[] { user, "secreto" }, out data, out error);
        }

        private string Sql(string sql)
        {
            object data;
            string error;
            // A call that succeeds returns 0 and puts the DataSet XML in the first item of the out
            // array.
            Assert.Equal(0, ubifi.EjecutarSQL(new object[] { sql }, out data, out error));
            return (string)((object[])data)[0];
        }

        private void Login()
        {
            object data;
            string error;
            Assert.Equal(0, Login("ana", out data, out error));
        }

        [Fact]
        public void ProgramLogin_LetsAUserInAndRefusesAnEmptyOne()
        {
            object data;
            string error;
            Assert.Equal(0, Login("ana", out data, out error));
            Assert.Equal(new object[] { "ana" }, (object[])data);
            Assert.Equal(1, Login("", out data, out error));
            Assert.Equal("Debe indicar el usuario", error);
        }

        [Fact]
        public void EjecutarSQL_GivesTheRowsOrTheError()
        {
            Login();
            Sql("create table monedas(codigo, nombre)");
            Sql("insert into monedas values ('COP', 'peso')");
            Assert.Contains("<nombre>peso</nombre>", Sql("select * from monedas"));

            object data;
            string error;
            Assert.Equal(1, ubifi.EjecutarSQL(new object[] { "select * from ninguna" }, out data, out error));
            // The server passes SQLite's exception message through unchanged as pStError.
            Assert.Contains("no such table: ninguna", error);
        }

        [Fact]
        public void BuscarFechaServidor_GivesTheServerDate()
        {
            // The server and the test share a clock, so a one-minute window on either side of now
            // is enough.
            Assert.InRange(ubifi.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Providers_AreReadThroughTheAppServerCalls()
        {
            Login();
            Sql("create table empleados(id integer, nombre text)");
            Sql("insert into empleados values (1, 'ana'), (2, 'luis')");
            object owner = null;
            Assert.Contains("<name>empleados</name>", (string)ubifi.AS_GetProviderNames());
            Assert.Contains("<name>nombre</name>", (string)ubifi.AS_GetParams("empleados", ref owner));

            int recs;
            object prm = DBNull.Value;
            // The count -1 becomes 0 in the server's Rows through Math.Max, and DataAdapter.Fill
            // treats a maxRecords of 0 as no limit, so both rows come back and recs is 2.
            Assert.Contains("<nombre>luis</nombre>", (string)ubifi.AS_GetRecords("empleados", -1, out recs, 0, null, ref prm, ref owner));
            Assert.Equal(2, recs);
            // A single value 2 binds to the one ? placeholder, so only luis matches and recs is 1.
            prm = 2;
            string rows = (string)ubifi.AS_GetRecords("empleados", -1, out recs, 0, "select nombre from empleados where id = ?", ref prm, ref owner);
            Assert.Equal(1, recs);
            Assert.DoesNotContain("ana", rows);
            Assert.Equal("", prm);

            // AS_RowRequest filters on the first column that table_info lists, here id, so the Row
            // value 1 selects only ana.
            Assert.DoesNotContain("luis", (string)ubifi.AS_RowRequest("empleados", 1, 0, ref owner));
            // Data given as DBNull joins to nothing, so only the provider name and its separator
            // remain.
            Assert.Equal("empleados: ", ubifi.AS_DataRequest("empleados", DBNull.Value));
        }

        [Fact]
        public void Providers_AreWrittenThroughExecuteAndApplyUpdates()
        {
            Login();
            object owner = null, prm = null;
            // The server ignores ProviderName in AS_Execute and just runs CommandText.
            ubifi.AS_Execute("cargos", "create table cargos(codigo integer primary key, nombre)", ref prm, ref owner);
            ubifi.AS_Execute("cargos", "insert into cargos values (1, 'jefe')", ref prm, ref owner);

            int errors;
            string delta = "<NewDataSet><Table><codigo>2</codigo><nombre>auxiliar</nombre></Table></NewDataSet>";
            // When no row fails, the server returns null, and the test expects the client to hand
            // that back as DBNull.Value.
            Assert.Equal(DBNull.Value, ubifi.AS_ApplyUpdates("cargos", delta, -1, out errors, ref owner));
            Assert.Equal(0, errors);
            delta = "<NewDataSet><Table><codigo>1</codigo><nombre>otro</nombre></Table></NewDataSet>";
            // codigo 1 already exists as the primary key, so this insert fails. The failure text
            // holds the row's values, including otro, and ErrorCount counts one failed row.
            Assert.Contains("otro", (string)ubifi.AS_ApplyUpdates("cargos", delta, -1, out errors, ref owner));
            Assert.Equal(1, errors);

            // The first delta's row was committed, even though the second delta failed.
            Assert.Contains("<nombre>auxiliar</nombre>", Sql("select * from cargos"));
        }

        [Fact]
        public void Generic_HandsTheItemsBack()
        {
            Login();
            object data;
            Assert.Equal(2, ubifi.Generic(new object[] { "a", 1 }, out data));
            Assert.Equal(new object[] { "a", 1 }, (object[])data);
            // DBNull passed as the items comes back as one empty string, so the server counts 1
            // item.
            Assert.Equal(1, ubifi.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, (object[])data);
        }

        [Fact]
        public void ActualizarSalidas_RecordsTheProgramUserAndCompany()
        {
            Login();
            ubifi.AsignaEmpresa(new object[] { "acme" });
            ubifi.ActualizarSalidas("NM001");
            string rows = Sql("select usuario, empresa from salidas where programa = 'NM001'");
            // The salidas row takes usuario from the login on this session and empresa from
            // AsignaEmpresa.
            Assert.Contains("<usuario>ana</usuario>", rows);
            Assert.Contains("<empresa>acme</empresa>", rows);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesEachProgramsPath()
        {
            Login();
            Sql("insert into programas values ('NM002', '/kactus/nm002.exe')");
            object paths;
            ubifi.BuscarPathProgramaArreglo(new object[] { "NM002", "XX" }, "", "", "ana", out paths);
            // XX has no row in programas, so FirstOrDefault gives null, and ?? turns it into an
            // empty string.
            Assert.Equal(new object[] { "/kactus/nm002.exe", "" }, (object[])paths);
        }

        [Fact]
        public void GenerarRMT_GivesTheServerResult()
        {
            Login();
            Assert.Equal(3, ubifi.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void ServerFault_ReachesTheCallerAsCOMException()
        {
            object data;
            string error;
            // No login happened on this test's client, so Check raises a FaultException that names
            // ProgramLogin, and the client rethrows it as a COMException with that text.
            COMException e = Assert.Throws<COMException>(() => ubifi.EjecutarSQL(new object[] { "select 1" }, out data, out error));
            Assert.Contains("ProgramLogin", e.Message);
        }

        [Fact]
        public void LostConnection_IsReportedAndTheNextCallLogsInAgain()
        {
            Login();
            host.Close();
            // A new host starts with a fresh Service instance whose usuario is null. The second
            // Sql can only pass if the client logged in again after the first call failed.
            host = KNmUbifiWCF.Service.Start(Address);
            Assert.Throws<COMException>(() => Sql("select 5 as cinco"));
            Assert.Contains("<cinco>5</cinco>", Sql("select 5 as cinco"));

            host.Close();
            host = KNmUbifiWCF.Service.Start(Address);
            COMException e = Assert.Throws<COMException>(() => ubifi.BuscarFechaServidor());
            // With the second restart, the client's failure on the broken channel gives the same
            // inactivity message that a timeout gives.
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
        }

        // Runs call with the channel's one-minute timeout cut to a second, so that it times out while the server still works.
        private void TimeOut(Action call)
        {
            ((IContextChannel)typeof(KNmUbifi).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ubifi)).OperationTimeout = TimeSpan.FromSeconds(1);
            COMException e = Assert.Throws<COMException>(() => call());
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
        }

        [Fact]
        public void Timeout_AfterTheServerWrote_IsReportedAndNotSentAgain()
        {
            Login();
            Sql("create table lenta(x)");
            // The trigger runs a recursive count of ten million rows on every insert into lenta,
            // so each insert outlasts the one-second timeout that TimeOut sets.
            Sql("create trigger demora after insert on lenta begin select count(*) from (with recursive c(n) as (select 1 union all select n + 1 from c where n < 10000000) select n from c); end");
            object data, owner = null;
            string error;
            int errors;
            TimeOut(() => ubifi.EjecutarSQL(new object[] { "insert into lenta values (1)" }, out data, out error));
            TimeOut(() => ubifi.AS_ApplyUpdates("lenta", "<NewDataSet><Table><x>2</x></Table></NewDataSet>", -1, out errors, ref owner));
            // Both timed-out inserts still finish on the server. A count of exactly 2 shows that
            // the client did not send either write a second time.
            Assert.Contains("<n>2</n>", Sql("select count(*) as n from lenta"));
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            Login();
            ubifi.Dispose();
            // The fixture's Dispose later calls ubifi.Dispose a second time on this already
            // disposed client.
            Assert.Throws<COMException>(() => ubifi.BuscarFechaServidor());
        }
    }
}

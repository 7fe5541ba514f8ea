/*
 * Tests KNmActpa against a KNmActpaWCF host that runs in this process on a free loopback port. The
 * host logs each call through Console, and the constructor redirects Console into ServerLog. Tests
 * read that log to check what reached the server. They also delay one logged operation to force a
 * client timeout. RestartServer reopens the host on the same port, which drops the server's
 * session state, so tests can check how the client reconnects.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KNmActpaBD;
using Xunit;

public class KNmActpaTests : IDisposable
{
    /// <summary>
    /// The port is kept so that RestartServer reopens the host where the client, configured once in
    /// the constructor, still points.
    /// </summary>
    private readonly int port;
    private ServiceHost host;
    private readonly KNmActpa kactus = new KNmActpa();
    private readonly ServerLog serverLog = new ServerLog();

    // Registro del servidor que, para la operacion indicada, tarda en contestar una vez.
    private class ServerLog : StringWriter
    {
        /// <summary>
        /// This is the operation name whose next log line is delayed 2 seconds. It is cleared on
        /// the first match, so only one call is slowed.
        /// </summary>
        public string Slow;

        public override void WriteLine(string value)
        {
            // The trailing space matches the operation name exactly. The server always writes the
            // name and a space, even when a call has no inputs.
            if (Slow != null && value.StartsWith(Slow + " "))
            {
                Slow = null;
                Thread.Sleep(2000);
            }
            base.WriteLine(value);
        }
    }

    public KNmActpaTests()
    {
        // Binding to port 0 lets the system pick a free port. The listener is stopped so the
        // service host can take that port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // TextWriter.Synchronized is used because WCF delivers server calls, and so their log
        // writes, on other threads.
        Console.SetOut(TextWriter.Synchronized(serverLog));
        host = KNmActpaWCF.KNmActpaWCF.Open(port);
        kactus.Set_Appserver("localhost", port.ToString());
    }

    public void Dispose()
    {
        kactus.Dispose();
        // Abort tears the host down at once, without waiting for open sessions to close.
        host.Abort();
    }

    private int Login(string user, out object dataOut, out string error)
    {
        return kactus.ProgramLogin(new object[] { user }, out dataOut, out error);
    }

    private void Login(string user)
    {
        object dataOut;
        string error;
        Assert.Equal(0, Login(user, out dataOut, out error));
    }

    private void RestartServer()
    {
        // Per-session fields such as user, company and process are lost with the old host. The
        // static provider records stay in this process.
        host.Abort();
        host = KNmActpaWCF.KNmActpaWCF.Open(port);
    }

    private void TimeOutNextCall(string operation)
    {
        serverLog.Slow = operation;
        // This reads KNmActpa's private field com by reflection and treats it as the WCF channel.
        // A 1-second timeout, shorter than the 2-second delay, makes that call fail on the client.
        object channel = typeof(KNmActpa).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kactus);
        ((IContextChannel)channel).OperationTimeout = TimeSpan.FromSeconds(1);
    }

    private static string Text(object packet)
    {
        return Encoding.UTF8.GetString((byte[])packet);
    }

    [Fact]
    public void ProgramLoginAnswersAcceptedAndRefused()
    {
        object dataOut;
        string error;
        Assert.Equal(0, Login("ana", out dataOut, out error));
        Assert.Equal(new object[] { "ana" }, (object[])dataOut);

        Assert.Equal(1, Login("", out dataOut, out error));
        Assert.Equal("Se requiere un usuario", error);
    }

    [Fact]
    public void ProviderRecordsAreAppliedListedAndReadBack()
    {
        int errorCount, recsOut;
        object ownerData = "";
        // The server answers null, and the client is expected to turn it into DBNull.Value.
        Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("clientes", Encoding.UTF8.GetBytes("1;Ana\n2;Luis"), 0, out errorCount, ref ownerData));
        Assert.Equal(0, errorCount);
        Assert.Contains("clientes", Text(kactus.AS_GetProviderNames()).Split('\n'));

        object parameters = DBNull.Value;
        // Count -1 reads every record. The test expects the DBNull passed in Params to come back
        // as an empty string.
        Assert.Equal("1;Ana\n2;Luis", Text(kactus.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData)));
        Assert.Equal(2, recsOut);
        Assert.Equal("", parameters);

        parameters = "filtro";
        Assert.Equal("1;Ana", Text(kactus.AS_GetRecords("clientes", 1, out recsOut, 0, "", ref parameters, ref ownerData)));
        Assert.Equal(1, recsOut);
        Assert.Equal("", parameters);
        // The log line shows the count 1, the empty command text between two separators, and
        // "filtro" wrapped in a one-item array.
        Assert.Contains("AS_GetRecords clientes | 1 |  | [filtro]", serverLog.ToString());

        // Row 1 is a zero-based index, so it selects the second record.
        Assert.Equal("2;Luis", Text(kactus.AS_RowRequest("clientes", 1, 0, ref ownerData)));

        Login("ana");
        TimeOutNextCall("AS_ApplyUpdates");
        Assert.Throws<COMException>(() => kactus.AS_ApplyUpdates("clientes", Encoding.UTF8.GetBytes("3;Eva"), 0, out errorCount, ref ownerData));
    }

    [Fact]
    public void ExecuteKeepsParamsThatGetParamsReads()
    {
        int errorCount;
        object ownerData = "";
        kactus.AS_ApplyUpdates("cargos", Encoding.UTF8.GetBytes("A\nB\nC"), 0, out errorCount, ref ownerData);

        object parameters = "nivel=2";
        kactus.AS_Execute("cargos", "UPDATE", ref parameters, ref ownerData);
        // Through OwnerData, AS_Execute returns how many records the provider holds: 3 for A, B
        // and C.
        Assert.Equal(3, ownerData);
        Assert.Equal("nivel=2", kactus.AS_GetParams("cargos", ref ownerData));
    }

    [Fact]
    public void DataRequestAndGenericWrapDBNullAsOneEmptyItem()
    {
        // DBNull is expected to reach the server as one item that converts to an empty string, so
        // the packet is empty text.
        Assert.Equal("", Text(kactus.AS_DataRequest("p", DBNull.Value)));
        Assert.Equal("a\nb", Text(kactus.AS_DataRequest("p", new object[] { "a", "b" })));

        Login("ana");
        kactus.AsignaEmpresa(new object[] { "E01" });
        object dataOut;
        // Generic returns the item count, 1. Its output is the session's user and company followed
        // by that single empty item.
        Assert.Equal(1, kactus.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "ana", "E01", "" }, (object[])dataOut);
    }

    [Fact]
    public void ServerCallsAnswerFromTheirInput()
    {
        Login("ana");
        // The server runs in this process, so its date must be within a minute of local time.
        Assert.True(Math.Abs((kactus.BuscarFechaServidor() - DateTime.Now).TotalMinutes) < 1);

        kactus.ActualizarSalidas("NOM01");
        Assert.Contains("ActualizarSalidas NOM01 | ana", serverLog.ToString());

        object dataOut;
        kactus.BuscarPathProgramaArreglo(new object[] { "NOM01" }, "-x", "A", "ana", out dataOut);
        // Only the end is checked, because the path starts with the server's base directory.
        Assert.EndsWith("NOM01.exe -x", (string)((object[])dataOut)[0]);

        Assert.Equal(2, kactus.GenerarRMT(new object[] { "2026", "12" }));
    }

    [Fact]
    public void EjecutarSQLAnswersOrReportsError()
    {
        Login("ana");
        object dataOut;
        string error;
        Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "SELECT 1", "ana" }, (object[])dataOut);

        Assert.Equal(1, kactus.EjecutarSQL(new object[] { "" }, out dataOut, out error));
        Assert.Equal("No hay sentencia SQL", error);

        TimeOutNextCall("EjecutarSQL");
        Assert.Throws<COMException>(() => kactus.EjecutarSQL(new object[] { "INSERT 1" }, out dataOut, out error));
    }

    [Fact]
    public void ProgresoFollowsProcesar()
    {
        object dataOut;
        string error;
        // A session that has not run Procesar has no process, so Progreso gives 0. After Procesar
        // with three items it gives 100 and reports 3.
        Assert.Equal(0, kactus.Progreso(new object[] { "" }, out dataOut, out error));
        Assert.Equal(0, kactus.Procesar(new object[] { "a", "b", "c" }, out dataOut, out error));
        Assert.Equal(100, kactus.Progreso(new object[] { "" }, out dataOut, out error));
        Assert.Equal(new object[] { 3 }, (object[])dataOut);
    }

    [Fact]
    public void LostSessionIsOpenedAgainWithTheSameLogin()
    {
        Login("ana");
        RestartServer();
        object dataOut;
        string error;
        // Progreso gives 0 because the new session has no process. EjecutarSQL echoing "ana" shows
        // the client logged in again with the user it used before.
        Assert.Equal(0, kactus.Progreso(new object[] { "" }, out dataOut, out error));
        Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 2" }, out dataOut, out error));
        Assert.Equal(new object[] { "SELECT 2", "ana" }, (object[])dataOut);
    }

    [Fact]
    public void RefusedLoginAfterLostSessionIsCOMException()
    {
        object dataOut;
        string error;
        // The refused empty login is what the client repeats after the restart. The refusal text
        // is expected back as a COMException message.
        Login("", out dataOut, out error);
        RestartServer();
        COMException e = Assert.Throws<COMException>(() => kactus.Progreso(new object[] { "" }, out dataOut, out error));
        Assert.Equal("Se requiere un usuario", e.Message);
    }

    [Fact]
    public void ServerFaultIsCOMExceptionWithItsMessage()
    {
        int recsOut;
        object parameters = DBNull.Value, ownerData = "";
        COMException e = Assert.Throws<COMException>(() => kactus.AS_GetRecords("nada", -1, out recsOut, 0, "", ref parameters, ref ownerData));
        // Contains is used because the fault text may be wrapped in a longer message.
        Assert.Contains("Proveedor desconocido: nada", e.Message);
    }

    [Fact]
    public void DisposeClosesTheConnection()
    {
        Login("ana");
        kactus.Dispose();
        // After Dispose, any server call is expected to fail as a COMException.
        Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
    }
}
